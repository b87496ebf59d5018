/*
 * Holds the static catalogue of wearable items. The static constructor loads a JSON text resource
 * once, and ParseJSON replaces the list with one WearableItemData for each array entry. The data
 * class converts to and from JSON and uses defaults for missing keys. Callers can list items of
 * one type, find where a type first appears in the list, or serialise the whole list back with
 * GetJSON.
 */
using UnityEngine;
using System.Collections.Generic;

public class WearableItemData
{
	public eWearableItemType m_Type;
	public string		m_Texture = "null";
	public int			m_BadgesRequired;
	public int			m_DayCharmsRequired;
	public bool			m_bAnimateHat;
	public bool 		m_bBlackMosBG;
	public string		m_FXType = "null";
	
	public WearableItemData ()
	{
		m_Type = eWearableItemType.Accessories;
		m_Texture = "null";
		m_BadgesRequired = 0;
		m_DayCharmsRequired = 0;
		m_bAnimateHat = false;
		m_bBlackMosBG = false;
		m_FXType = "null";
	}
	
	public void WriteToConsole()
	{
	}
	
	public static implicit operator JSON(WearableItemData Value)
	{
		JSON result = new JSON();
		result["Type"] = Value.m_Type;
		result["Texture"] = Value.m_Texture;
		result["BadgesRequired"] = Value.m_BadgesRequired;
		result["DayCharmsRequired"] = Value.m_DayCharmsRequired;
		result["bAnimateHat"] = Value.m_bAnimateHat;
		result["bBlackMosBG"] = Value.m_bBlackMosBG;
		result["FXType"] = Value.m_FXType;
		return result;
	}
	
	/// <summary>
	/// The type is matched case-insensitively; an unknown or missing type logs a warning and falls
	/// back to Accessories. Any other key that is absent leaves the constructor default in place.
	/// </summary>
	public static explicit operator WearableItemData(JSON Value)
	{
		WearableItemData result = new WearableItemData();
		
		try
		{	// Try to parse the string. Defaults to Accessories if type not recognised.
			result.m_Type = (eWearableItemType)System.Enum.Parse(typeof(eWearableItemType), Value.ToString("Type"), true);
		}catch
		{
			Helpers.Log("Warning: Wearable item data type not recognised: " + Value.ToString("Type") );
			result.m_Type = eWearableItemType.Accessories;
		}
		if( Value["Texture"] != null )				result.m_Texture = Value.ToString("Texture");
		if( Value["BadgesRequired"] != null )		result.m_BadgesRequired = Value.ToInt("BadgesRequired");
		if( Value["DayCharmsRequired"] != null )	result.m_DayCharmsRequired = Value.ToInt("DayCharmsRequired");
		if( Value["bAnimateHat"] != null )			result.m_bAnimateHat = Value.ToBoolean("bAnimateHat");
		if( Value["bBlackMosBG"] != null )			result.m_bBlackMosBG = Value.ToBoolean("bBlackMosBG");
		if( Value["FXType"] != null )				result.m_FXType = Value.ToString("FXType");
		
		return result;
	}
	
	
}

public class WearableItemManager
{
	private static List<WearableItemData> m_WearableItemDataList;
	private static bool m_bInitialised;
	
	/// <summary>
	/// Runs before the class is first used, so the catalogue loads without an explicit call;
	/// calling the empty Touch is enough to trigger it.
	/// </summary>
	static WearableItemManager ()
	{
		m_WearableItemDataList = new List<WearableItemData>();
		
		m_bInitialised = false;
		Init();
	}
	
	public static void Reset ()
	{
		m_WearableItemDataList.Clear();
	}
	
	public static List<WearableItemData> GetAvailableItems( eWearableItemType Type )
	{
		List<WearableItemData> ReturnList = new List<WearableItemData>();
		foreach(WearableItemData Item in m_WearableItemDataList)
		{
			if( Item.m_Type == Type )
			{
				ReturnList.Add( Item );
			}
		}
		return ReturnList;
	}
	
	/// <summary>
	/// Returns the list position of the first item of the given type. With types A, A, B it returns
	/// 2 for B. A type with no items also returns 0, and the result marks the start of a block only
	/// if items of one type are stored together.
	/// </summary>
	public static int GetTypeOffset( eWearableItemType Type )
	{
		int iIndex = 0;
		foreach(WearableItemData Item in m_WearableItemDataList)
		{
			if( Item.m_Type == Type )
			{
				return iIndex;
			}
			iIndex++;
		}
		
		return 0;
	}
	
	/// <summary>
	/// Returns the manager's own list, not a copy, so changes the caller makes alter the catalogue.
	/// </summary>
	public static List<WearableItemData> GetAllItems()
	{
		return m_WearableItemDataList;
	}
	
	/// <summary>
	/// The flag stops repeat calls from loading again.
	/// </summary>
	private static void Init()
	{
		if( m_bInitialised )
			return;
		
		m_bInitialised = true;
		
		Reset();
		LoadData( "WearableItemManager" );
	}
	
	/// <summary>
	/// Reloads from the same resource; ParseJSON clears the list first, so items are replaced
	/// rather than duplicated.
	/// </summary>
	public static bool LoadData()
	{
		return LoadData("WearableItemManager");
	}
	
	public static void Touch() { /* do nothing */ }
	
	/// <summary>
	/// The resource path is Shared/Mos/ followed by the name.
	/// </summary>
	private static bool LoadData(string FileName)
	{
		TextAsset t = (TextAsset)Resources.Load("Shared/Mos/"+FileName, typeof(TextAsset));
		Helpers.Log("Loading wearable item data");
		ParseJSON(t.text);
		
		return true;
	}
	
	
	
	/// <summary>
	/// Writes to Helpers.GetFileFolderPath() plus the name and .txt, in the format GetJSON
	/// produces.
	/// </summary>
	private static bool SaveData(string FileName)
	{
		string sFilePath = Helpers.GetFileFolderPath();
		sFilePath += FileName;
		sFilePath += ".txt";

		Helpers.Log("Saving wearable item data: "+FileName);
		SaveJSON(sFilePath);

		return true;
	}


	
	private static void LoadJSON(string Filename)
	{
		System.IO.StreamReader file = new System.IO.StreamReader(Filename);
		string Input = file.ReadToEnd();
		ParseJSON(Input);
	
		file.Close();
 	}
	
	private static void SaveJSON( string Filename )
	{
		string Output = GetJSON();
		
		System.IO.StreamWriter file = System.IO.File.CreateText(Filename);
		file.Write(Output);
		file.Close();
	}
	
	/// <summary>
	/// The output has one key, WearableItemDataList, holding an array of per-item objects, the same
	/// shape ParseJSON reads.
	/// </summary>
	public static string GetJSON()
	{
		JSON json = new JSON();
		
		List<JSON> List = new List<JSON>();
		
		foreach(WearableItemData Item in m_WearableItemDataList)
		{
			JSON JSONItem = (JSON)Item;
			List.Add(JSONItem);
		}
		
		json["WearableItemDataList"] = List;
		
		return json.serialized;
	}

	private static void ParseJSON(string InputText)
	{
		JSON json = new JSON();
		json.serialized = InputText;
	
		m_WearableItemDataList.Clear();

		// Without that key the list stays empty.
		if( json.ContainsJSON("WearableItemDataList") )
		{
			JSON[] List = json.ToArray<JSON>("WearableItemDataList");
				
			for (int loop = 0; loop < List.Length; loop += 1)
			{
                WearableItemData Item = (WearableItemData)List[loop];

                m_WearableItemDataList.Add(Item);
			}
		}
	}
}
