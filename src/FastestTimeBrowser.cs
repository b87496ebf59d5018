/*
 * Plain data holders with public fields and empty constructors: a player's ID and display name,
 * one timed entry that also carries ranking, replay, ghost and costume values, and an upload
 * record pairing an area, stage and time with a web request. No method here computes anything;
 * only the entry class has behaviour, and that is to log its fields.
 */
using UnityEngine;



//=========================================================================
//=========================================================================
public class ServerPlayer
{
    public string m_PlayerId;
    public string m_DisplayName;

    public ServerPlayer()
    {
    }
}

//=========================================================================
//=========================================================================
public class FastestTimePackEntry
{
    /// <summary>
    /// Stored as an unsigned 32-bit value, so it cannot hold a negative number.
    /// </summary>
    public uint m_DateTime;
    public int m_FriendType;
    public bool m_HasReplayData;
    public int m_WorldRanking;
    public int m_ID;


    public float m_FastestTime;
    public string m_PlayerId;
    public string m_DisplayName;
    public GhostData m_GhostData;

    public int m_CostumeAccessories;
    public int m_CostumeClothing;
    public int m_CostumeCostume;
    public int m_CostumeHats;
    public int m_CostumeMasks;


    //---------------------------------------------------------------------
    //---------------------------------------------------------------------
    public FastestTimePackEntry()
    {
    }

    /// <summary>
    /// Writes every field as its own unlabelled Debug.Log entry, in declaration order, so reading
    /// the console output means counting entries to know which field each value belongs to;
    /// m_GhostData is logged through its ToString rather than expanded.
    /// </summary>
    public void OutputToDebug()
    {
        Debug.Log(m_DateTime);
        Debug.Log(m_FriendType);
        Debug.Log(m_HasReplayData);
        Debug.Log(m_WorldRanking);
        Debug.Log(m_ID);


        Debug.Log(m_FastestTime);
        Debug.Log(m_PlayerId);
        Debug.Log(m_DisplayName);
        Debug.Log(m_GhostData);


        Debug.Log(m_CostumeAccessories);
        Debug.Log(m_CostumeClothing);
        Debug.Log(m_CostumeCostume);
        Debug.Log(m_CostumeHats);
        Debug.Log(m_CostumeMasks);
    }
}
public class FastestTimeUpload
{
    public int			                m_CurrentArea;
    public int                          m_CurrentStage;
    public float			            m_FastestTime;

    /// <summary>
    /// Only holds the Unity WWW request handle; nothing in this class creates, polls or disposes
    /// it.
    /// </summary>
    public WWW m_WWW;

    public FastestTimeUpload()
    {
    }

    
}
