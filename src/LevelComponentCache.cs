using System.Collections.Generic;
using UnityEngine;

//================================================================================
// Name: LevelComponentCache
// Desc: Loads each TMX map (Resources/Maps/<name>) once and shares the parsed
//       LevelComponent between everything that uses it
//================================================================================
public static class LevelComponentCache
{
	private static Dictionary<string, LevelComponent> m_Components = new Dictionary<string, LevelComponent>();

	//============================================================================
	/// <summary>Gets the shared component for a map name, loading it on first use</summary>
	//============================================================================
	public static LevelComponent Get(string Name, bool bReserved0 = false, bool bReserved1 = false)
	{
		LevelComponent Component;
		if (m_Components.TryGetValue(Name, out Component))
		{
			return Component;
		}

		TextAsset Data = Resources.Load("Maps/" + Name, typeof(TextAsset)) as TextAsset;
		if (Data == null)
		{
			Helpers.LogError("Level component not found: Maps/" + Name);
			Helpers.AddError("Level component not found: Maps/" + Name);
			return null;
		}

		Component = new LevelComponent(Name, Data.text);
		m_Components.Add(Name, Component);
		return Component;
	}

	//============================================================================
	/// <summary>Forgets every loaded component</summary>
	//============================================================================
	public static void Reset()
	{
		m_Components.Clear();
	}
}
