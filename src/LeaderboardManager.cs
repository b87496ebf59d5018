/*
 * Builds and shows a leaderboard from a list of ghost runs plus the player's current time, sorted
 * fastest first and trimmed to nine rows. Ghosts with no name, or whose GetCreateColourFromName
 * returns false, are left out. The player row takes its name from ServerManager when a player ID
 * is available. Each row is a prefab set up through ScoreListItem and stacked vertically around
 * the panel centre. Update slides the row panel in from the left while the background fades up,
 * and closing destroys the rows and dismisses the panel.
 */
using UnityEngine;
using System.Collections.Generic;


/// <summary>
/// Data for one row; m_Rank is the 1-based position after sorting.
/// </summary>
public class LeaderboardItem
{
  public int m_Rank;
  public float m_Time;
  public string m_Name;
  public bool m_bIsPlayer;
}

public class LeaderboardManager : MonoBehaviour 
{
  static public LeaderboardManager instance;
  public GameObject m_RenderPanel;
  public UIButton m_RenderBG;
  public GameObject m_MainPanelObject;
  public GameObject m_pfbScoreListItem;
  public UIPanelManager m_PanelManager;
  private float m_TransitionTimer;
  private List<GameObject> m_ScoreRows = new List<GameObject>();
  
  void Awake()
  {
    instance = this;
  }
  
  /// <summary>
  /// Returns false without showing anything when only the player row exists; CurrentGhostList must
  /// be supplied when opening.
  /// </summary>
  public bool SetPanelActive(bool bActive, float CurrentTime = 0.0f, List<GhostData> CurrentGhostList = null)
  {
    if (bActive == true)
    {
      m_ScoreRows.Clear();
      
      List<LeaderboardItem> LBList = new List<LeaderboardItem>();
      
      foreach(GhostData GD in CurrentGhostList)
      {
        if (GD.GetName() == null)
        {
          continue;
        }
        
        if (GD.GetCreateColourFromName() == false)
        {
          continue;
        }
        
        LeaderboardItem LBI = new LeaderboardItem();
        LBI.m_Time = GD.GetTime();
        LBI.m_Name = GD.GetName();
        LBI.m_bIsPlayer = false;
        LBList.Add(LBI);
      }
      
      // Add a listing for the player
      LeaderboardItem LBIPlayer = new LeaderboardItem();
      LBIPlayer.m_Time = CurrentTime;
      if (ServerManager.instance.IsPlayerIDAvailable() == true)
      {
        LBIPlayer.m_Name = ServerManager.instance.GetPlayerDisplayName();
      }
      else
      {
        // Without a player ID, the row is labelled "Me".
        LBIPlayer.m_Name = "Me";
      }
      LBIPlayer.m_bIsPlayer = true;
      LBList.Add(LBIPlayer);

      // If we haven't added any yet, just don't show anything
      if (LBList.Count < 2)
      {
        return false;
      }
      
      // Sort these by best time
      LBList.Sort(
        delegate(LeaderboardItem x, LeaderboardItem y)
        {
          if (x.m_Time < y.m_Time)
          {
            return -1;
          }
          return (x.m_Time > y.m_Time) ? 1 : 0;
        }
      );
      
      // Set the rank ordering
      for(int i = 0; i < LBList.Count; ++i)
      {
        // Ranks are set before trimming, so the player keeps the true rank even when the rows
        // above it are cut, for example showing 12th.
        LBList[i].m_Rank = i + 1;
      }
      
      // Trim out the list to the desired length
      int ListLength = 9;
      while(LBList.Count > ListLength)
      {
        // Remove the last entry that isn't the player
        for(int i = LBList.Count-1; i > 0; --i)
        {
          if (LBList[i].m_bIsPlayer == false)
          {
            LBList.RemoveAt(i);
            break;
          }
        }
      }      
      
      m_MainPanelObject.SetActive(true);
      m_PanelManager.BringIn("Leaderboard");

      // Rows are 33 units apart; for example, nine rows give 33 * 8 + 16 = 280, so StartingY
      // begins at -140 and the negated y puts the fastest row at the top.
      float TotalHeight = 33.0f * (LBList.Count - 1);
      TotalHeight += 16.0f;

      float StartingY = -TotalHeight / 2.0f;
      foreach(LeaderboardItem LBI in LBList)
      {
        GameObject UIObject = Instantiate(m_pfbScoreListItem) as GameObject;
        ScoreListItem SLI = UIObject.GetComponent(typeof(ScoreListItem)) as ScoreListItem;
        SLI.Setup(LBI, CurrentTime);
        UIObject.transform.parent = m_RenderPanel.transform;
        
        UIObject.transform.localPosition = new Vector3(-10.0f, -StartingY, 0.0f);
        m_ScoreRows.Add(UIObject);

        StartingY += 33.0f;
      }

      // A negative start keeps the timer below zero for about 0.12 seconds (0.2 / 1.7) before the
      // panel slides.
      m_TransitionTimer = -0.2f;
      Update();        
    }
    else
    {
      foreach(GameObject GO in m_ScoreRows)
      {
        Object.Destroy(GO);
      }
      
      m_ScoreRows.Clear();
      
      m_PanelManager.Dismiss(UIPanelManager.MENU_DIRECTION.Forwards);
    }

    return true;
  }

  void Start () 
  {
	}
	
	// Update is called once per frame
	void Update () 
  {
    m_TransitionTimer += Time.deltaTime * 1.7f;
    {
      float fTransitionTimer = Mathf.Clamp(m_TransitionTimer, 0.0f, 1.0f);
      float val = Helpers.SpringFloat(m_TransitionTimer, 0.0f, 600.0f, 1.0f);
      
      m_RenderPanel.transform.localPosition = new Vector3(-600.0f + val, 0.0f, 0.0f);

      fTransitionTimer = Mathf.Clamp(m_TransitionTimer, 0.0f, 1.0f);      
      // The background alpha follows the clamped timer, reaching 0.45 when the timer hits 1.
      m_RenderBG.SetColor(new Color(1.0f, 1.0f, 1.0f, fTransitionTimer * 0.45f));            
    }
	}
}
