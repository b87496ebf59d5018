/*
 * Save records for stages, achievements, named flags and areas, each converting to and from a JSON
 * object whose keys are exactly the field names. Writing is an implicit conversion, so any of
 * these objects can be passed wherever a JSON is expected; reading needs an explicit cast. Each
 * reader first builds an instance through the constructor defaults and then overwrites every
 * field, so the key strings in a class's two operators must stay identical or a value is lost on
 * reload.
 */
using UnityEngine;


//=========================================================================

//=========================================================================
public class SaveStageData
{
    public int m_Area;
    public int m_Stage;

    /// <summary>
    /// The field initializer and the constructor both set 999.0 rather than 0; since the
    /// initializer runs first and the constructor repeats it, changing the default means editing
    /// both places.
    /// </summary>
    public float m_FastestTime = 999.0f;
    public bool m_bGhostUploaded;
    public bool m_bGCScoreUploaded;

    public bool m_bBadgeFastestTime;
    public bool m_bBadgeAllCoins;
    public bool m_bBadgeSkull;
    public bool m_bBadgeCompleted;

    //---------------------------------------------------------------------
    //---------------------------------------------------------------------
    public SaveStageData()
    {
        m_Area = 0;
        m_Stage = 0;

        m_FastestTime = 999.0f;
        m_bGhostUploaded = false;
        m_bGCScoreUploaded = false;

        m_bBadgeFastestTime = false;
        m_bBadgeAllCoins = false;
        m_bBadgeSkull = false;
        m_bBadgeCompleted = false;
    }
    public void WriteToConsole()
    {
    }

    /// <summary>
    /// Copies all nine fields into a new JSON object. Passing a null SaveStageData throws a
    /// NullReferenceException on the first field access, as it does in every writer in this file.
    /// </summary>
    public static implicit operator JSON(SaveStageData Value)
    {
        JSON label = new JSON();
        label["m_Area"] = Value.m_Area;
        label["m_Stage"] = Value.m_Stage;

        label["m_FastestTime"] = Value.m_FastestTime;
        label["m_bGhostUploaded"] = Value.m_bGhostUploaded;
        label["m_bGCScoreUploaded"] = Value.m_bGCScoreUploaded;

        label["m_bBadgeFastestTime"] = Value.m_bBadgeFastestTime;
        label["m_bBadgeAllCoins"] = Value.m_bBadgeAllCoins;
        label["m_bBadgeSkull"] = Value.m_bBadgeSkull;
        label["m_bBadgeCompleted"] = Value.m_bBadgeCompleted;
        return label;
    }

    /// <summary>
    /// Each key read here must match its write above character for character; for example, renaming
    /// "m_Stage" in only one operator would leave the stage unmatched between what is saved and
    /// what is loaded.
    /// </summary>
    public static explicit operator SaveStageData(JSON Value)
    {
        SaveStageData label = new SaveStageData();
        label.m_Area = Value.ToInt("m_Area");
        label.m_Stage = Value.ToInt("m_Stage");

        label.m_FastestTime = Value.ToFloat("m_FastestTime");
        label.m_bGhostUploaded = Value.ToBoolean("m_bGhostUploaded");
        label.m_bGCScoreUploaded = Value.ToBoolean("m_bGCScoreUploaded");

        label.m_bBadgeFastestTime = Value.ToBoolean("m_bBadgeFastestTime");
        label.m_bBadgeAllCoins = Value.ToBoolean("m_bBadgeAllCoins");
        label.m_bBadgeSkull = Value.ToBoolean("m_bBadgeSkull");
        label.m_bBadgeCompleted = Value.ToBoolean("m_bBadgeCompleted");

        return label;
    }
}

//=========================================================================
//=========================================================================
public class SaveAchievementData
{
    public int m_ID;
    public bool m_bGCAchievementUploaded;

    //---------------------------------------------------------------------
    //---------------------------------------------------------------------
    public SaveAchievementData()
    {
        // The default ID is -1, not 0; the reader below replaces it with the stored value.
        m_ID = -1;
        m_bGCAchievementUploaded = false;
    }
    public void WriteToConsole()
    {
    }

    public static implicit operator JSON(SaveAchievementData Value)
    {
        JSON label = new JSON();
        label["m_ID"] = Value.m_ID;
        label["m_bGCAchievementUploaded"] = Value.m_bGCAchievementUploaded;
        return label;
    }

    /// <summary>
    /// Same pattern as the stage reader: defaults come from the constructor, then both fields are
    /// overwritten from the JSON keys.
    /// </summary>
    public static explicit operator SaveAchievementData(JSON Value)
    {
        SaveAchievementData label = new SaveAchievementData();
        label.m_ID = Value.ToInt("m_ID");
        label.m_bGCAchievementUploaded = Value.ToBoolean("m_bGCAchievementUploaded");
        return label;
    }
}

//=========================================================================
//=========================================================================
public class SaveFlagData
{
    public string m_ID;
    public int m_Value;

    //---------------------------------------------------------------------
    //---------------------------------------------------------------------
    public SaveFlagData()
    {
        // The default is the four-letter string "null", not a null reference, so m_ID on a fresh
        // instance is a non-null string.
        m_ID = "null";
        m_Value = 0;
    }
    public void WriteToConsole()
    {
    }

    public static implicit operator JSON(SaveFlagData Value)
    {
        JSON label = new JSON();
        label["m_ID"] = Value.m_ID;
        label["m_Value"] = Value.m_Value;
        return label;
    }

    public static explicit operator SaveFlagData(JSON Value)
    {
        SaveFlagData label = new SaveFlagData();
        // This is the JSON type's keyed ToString(string) overload, which reads the "m_ID" entry
        // rather than converting the whole object to text.
        label.m_ID = Value.ToString("m_ID");
        label.m_Value = Value.ToInt("m_Value");
        return label;
    }
}

//=========================================================================
//=========================================================================
public class SaveAreaData
{
    public int m_Area;
    public bool m_bCairnUsed;
    public bool m_bRockCollected;

    //---------------------------------------------------------------------
    //---------------------------------------------------------------------
    public SaveAreaData()
    {
        m_Area = 0;
        m_bCairnUsed = false;
        // Unlike the other flags, this one defaults to true; a deserialized instance takes
        // whatever value was stored instead.
        m_bRockCollected = true;
    }
    public void WriteToConsole()
    {
    }

    public static implicit operator JSON(SaveAreaData Value)
    {
        JSON label = new JSON();
        label["m_Area"] = Value.m_Area;
        label["m_bCairnUsed"] = Value.m_bCairnUsed;
        label["m_bRockCollected"] = Value.m_bRockCollected;
        return label;
    }

    /// <summary>
    /// Reads the three keys written by the implicit operator above, overwriting the constructor
    /// defaults, including the true default of m_bRockCollected.
    /// </summary>
    public static explicit operator SaveAreaData(JSON Value)
    {
        SaveAreaData label = new SaveAreaData();
        label.m_Area = Value.ToInt("m_Area");
        label.m_bCairnUsed = Value.ToBoolean("m_bCairnUsed");
        label.m_bRockCollected = Value.ToBoolean("m_bRockCollected");
        return label;
    }
}
