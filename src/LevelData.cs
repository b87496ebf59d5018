/*
 * Holds level data in generic form: named objects with a type, a position, a size, a bin index and
 * string attributes, grouped by name, plus a plain list of scene objects. Typed getters parse the
 * stored strings and return the caller's default when the key is absent, and typed setters write
 * strings that the matching getter reads back.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

// Generics used for level data format - conversions to specific game data types will be serialised out
public class LevelComponentGroup
{
	public List<GameObject> m_ObjectList = new List<GameObject>();
}

public class LevelComponentObject
{
	public string m_Name;
	public string m_Type;
	public int m_X;
	public int m_Y;
	public int m_Width;
	public int m_Height;
	public int m_BinIndex;
	
	/// <summary>
	/// Keys compare case-insensitively under the invariant culture, so "Speed" and "speed" are one
	/// attribute and a later Set overwrites the earlier value.
	/// </summary>
	public Dictionary<string, string> m_Attributes = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
	
	public string GetAttributeString(string Name, string Default)
	{
		string outval;
		if(m_Attributes.TryGetValue(Name, out outval))
			return outval;
		
		return Default;
	}
	
	public float GetAttributeFloat(string Name, float Default)
	{
		string outval;
		if(m_Attributes.TryGetValue(Name, out outval))
		{
			// Starts at Default, so text that fails to parse reports the error and then returns
			// Default instead of throwing.
			float x = Default;
			try
			{
				// Parsed with the invariant culture, so the decimal separator does not depend on the device
				// locale. SetAttributeFloat writes with the same culture.
				x = Convert.ToSingle(outval, CultureInfo.InvariantCulture);				
			}
			catch
			{
				Helpers.LogError("Attribute '" + Name + "' is not a float numeric value! - Object: " + m_Name);
				Helpers.AddError("Attribute '" + Name + "' is not a float numeric value! - Object: " + m_Name);
			}
			
			return x;
		}
		
		return Default;
	}
	
	
	public int GetAttributeInt(string Name, int Default)
	{
		string outval;
		if(m_Attributes.TryGetValue(Name, out outval))
		{
			int x = Default;
			try
			{
				// Convert.ToInt32 rejects text such as "2.5" or "3000000000", which lands in the
				// catch and returns Default.
				x = Convert.ToInt32(outval);				
			}
			catch
			{
				Helpers.LogError("Attribute '" + Name + "' is not a int numeric value! - Object: " + m_Name);
				Helpers.AddError("Attribute '" + Name + "' is not a int numeric value! - Object: " + m_Name);
			}
			
			return x;
		}
		
		return Default;
	}
	
	
	public bool GetAttributeBool(string Name, bool Default)
	{
		string outval;
		if(m_Attributes.TryGetValue(Name, out outval))
		{
			bool x = Default;
			try
			{
				// Convert.ToBoolean accepts "true" or "false" in any letter case, with surrounding
				// spaces; "1" or "yes" fail and return Default.
				x = Convert.ToBoolean(outval);				
			}
			catch
			{
				Helpers.LogError("Attribute '" + Name + "' is not a boolean value! - Object: " + m_Name);
				Helpers.AddError("Attribute '" + Name + "' is not a boolean value! - Object: " + m_Name);
			}
			
			return x;
		}
		
		return Default;
	}
	
	public void SetAttributeString(string Name, string Value)
	{
		m_Attributes[Name] = Value;
	}
	
	public void SetAttributeFloat(string Name, float Value)
	{
		// Stores 1.5f as "1.5", keeping '.' as the separator that GetAttributeFloat expects.
		m_Attributes[Name] = Value.ToString(CultureInfo.InvariantCulture);
	}
	
	public void SetAttributeBool(string Name, bool Value)
	{
		// Writes "True" or "False", which GetAttributeBool parses back.
		m_Attributes[Name] = Value.ToString();
	}
	
	public void SetAttributeInt(string Name, int Value)
	{
		m_Attributes[Name] = Value.ToString();
	}
}



public class LevelComponentObjectGroup
{
	public string m_Name;
	public List<LevelComponentObject> m_ObjectList = new List<LevelComponentObject>();
}
