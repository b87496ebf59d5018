/*
 * Holds a static list of day-charm records read from a JSON text resource and answers lookups by
 * day, or by area and stage. The static constructor runs Init, which clears the list and loads the
 * resource, so callers only need to reference the class (Touch exists for that) before querying.
 * ParseJSON replaces the list from the "DayCharmDataList" array, and GetJSON writes the list back
 * under the same key for SaveData.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

public class DayCharmManager
{
  /// <summary>
  /// Shared by every static method; Reset empties it and ParseJSON rebuilds it.
  /// </summary>
  static private List<DayCharmItemData> m_DayCharmItemDataList;
  /// <summary>
  /// Guards Init so its load runs at most once.
  /// </summary>
  static private bool m_bInitialised;

  static DayCharmManager()
  {
    m_DayCharmItemDataList = new List<DayCharmItemData>();
    m_bInitialised = false;
    Init();
  }


  static public void Reset()
  {
    m_DayCharmItemDataList.Clear();
  }

  /// <summary>
  /// Linear scan that returns the first record whose day matches, or null when none does; with
  /// duplicate days, the earlier entry in the data wins.
  /// </summary>
  static public DayCharmItemData GetDayCharmInfo(int Day)
  {
    foreach(DayCharmItemData CharmItemData in m_DayCharmItemDataList)
    {
      if (CharmItemData.m_Day == Day)
      {
        return CharmItemData;
      }
    }

    return null;
  }

  /// <summary>
  /// Returns the day of the first record matching both area and stage, with -1 meaning no match;
  /// for example, if no record has area 2 and stage 5, the result is -1.
  /// </summary>
  static public int GetDayCharmDay(int Area, int Stage)
  {
    foreach(DayCharmItemData CharmItemData in m_DayCharmItemDataList)
    {
      if (CharmItemData.m_Area == Area)
      {
        if (CharmItemData.m_Stage == Stage)
        {
          return CharmItemData.m_Day;          
        }        
      }
    }

    return -1;
  }


  static void Init()
  {
    if (!m_bInitialised)
    {
      m_bInitialised = true;
      Reset();
      LoadData("DayCharmManager");
    }
  }

  /// <summary>
  /// Reloads the same resource; ParseJSON clears the list first, so repeated loads don't duplicate
  /// entries.
  /// </summary>
  static public bool LoadData()
  {
    return LoadData("DayCharmManager");
  }

  // Dummy function to be called from others so the object gets initialised
  // and this constructor gets called
  static public void Touch()
  {
  }


  static bool LoadData(string FileName)
  {
    // Resources.Load yields null if no text asset exists at this path, so a missing resource ends
    // in an exception at the .text read below.
    TextAsset CharmManagerData = Resources.Load("Shared/Mos/" + FileName, typeof(TextAsset)) as TextAsset;

    Helpers.Log("Loading day charm data");

    ParseJSON(CharmManagerData.text);

    return true;
  }

  static bool SaveData(string FileName)
  {
    string FilePath = Helpers.GetFileFolderPath();
    // The folder, name and ".txt" are joined with no separator, so the folder from
    // GetFileFolderPath must already end in one.
    string FullPath = FilePath + FileName + ".txt";

    Helpers.Log("Saving day charm data: " + FileName);
    SaveJSON(FullPath);

    return true;
  }


  static void LoadJSON(string Filename)
  {
    StreamReader SR = new StreamReader(Filename);
    string Input = SR.ReadToEnd();
    ParseJSON(Input);

    SR.Close();
  }

  static void SaveJSON(string Filename)
  {
    string Output = GetJSON();

    StreamWriter SW = System.IO.File.CreateText(Filename);
    SW.Write(Output);
    SW.Close();
  }

  static public string GetJSON()
  {
    JSON MainJSON = new JSON();

    List<JSON> JSONList = new List<JSON>();

    // Save each day charm in the list
    foreach (DayCharmItemData DCID in m_DayCharmItemDataList)
    {
      JSON TempJSON = (JSON)DCID;
      JSONList.Add(TempJSON);
    }

    // Create a json array from the list
    MainJSON["DayCharmDataList"] = JSONList;

    return MainJSON.serialized;
  }

  static void ParseJSON(string InputText)
  {
    JSON JsonObj = new JSON();
    JsonObj.serialized = InputText;

    // Clearing before the key check means input without "DayCharmDataList" leaves the list empty
    // rather than keeping the old records.
    m_DayCharmItemDataList.Clear();

    if (JsonObj.ContainsJSON("DayCharmDataList"))
    {
      JSON[] DayCharmJsonArray = JsonObj.ToArray<JSON>("DayCharmDataList");
      for (int i = 0; i < DayCharmJsonArray.Length; i++)
      {
        // The cast is a user-defined conversion on DayCharmItemData that turns one array element
        // into a record.
        DayCharmItemData DayCharmObj = (DayCharmItemData)DayCharmJsonArray[i];
        m_DayCharmItemDataList.Add(DayCharmObj);
      }
    }
  }
}
