/*
 * Runs the game's screen-to-screen flow as a timed state machine over frontend, game, next-level,
 * prestige-restart and intro switches. Public SwitchTo* methods start a fade-out and set an
 * Ending* mode; Update counts time in that mode and, once m_TransTime has passed, swaps which root
 * object is active, updates PlayerPrefs and save data, and starts a fade-in under a Starting*
 * mode. Starting* modes then unblock input and start music before returning to Idle. The current
 * area and stage are shared with other code through the "CurrentArea", "CurrentStage" and
 * "LastLevelName" PlayerPrefs keys.
 */
using UnityEngine;

public class ModeSwitcher : MonoBehaviour {

	/// <summary>
	/// Ending* modes wait out a fade-out before swapping scenes; Starting* modes wait out a fade-in
	/// before unblocking input; Idle does nothing.
	/// </summary>
	public enum eSwitchMode { StartingFrontend, EndingFrontend, StartingGame, EndingGame,  EndingGameToNextLevel, EndingGameToRestartPrestige, StartingIntro, Idle };
	public static ModeSwitcher instance;
	
	public GameObject m_ObjFrontend;
	public GameObject m_ObjGame;
	public GameManager m_ObjGameManager;
	
	private eSwitchMode m_Mode = eSwitchMode.Idle;
	private float m_FadeTime = 0.38f;
	/// <summary>
	/// Each mode waits this long, longer than the 0.38 s fade, so the fade has time to finish
	/// before the swap.
	/// </summary>
	private float m_TransTime = 0.54f; 
	/// <summary>
	/// Seconds spent in the current mode; it can be set negative to lengthen a wait.
	/// </summary>
	private float m_ModeTimer;
	
	void Awake()
	{
		instance = this;
		
		// True when the game root starts inactive in the hierarchy; that case plays the intro,
		// otherwise the first level is loaded.
		if (!m_ObjGame.activeInHierarchy && !m_ObjGame.activeInHierarchy)
		{
			m_Mode = eSwitchMode.StartingIntro;
			// Presetting the timer to the full wait makes the first Update pass the check at once.
			m_ModeTimer = m_TransTime;
		}
		else
		{
			// Resets the saved level to area 0, stage 0 before the level is loaded.
			PlayerPrefs.SetString("LastLevelName", "Area0_Stage0");
			PlayerPrefs.SetInt("CurrentArea", 0);
			PlayerPrefs.SetInt("CurrentStage", 0);
			m_Mode = eSwitchMode.EndingFrontend;
			m_ModeTimer = m_TransTime;
		}
	}

	void OnApplicationPause( bool a_bPause )
	{

	}
	
	/// <summary>
	/// Each SwitchTo* method follows one pattern: pick the Ending* mode, restart the timer, and
	/// fade music and screen out; Update finishes the switch later.
	/// </summary>
	public void SwitchToGame()
	{
		m_Mode = eSwitchMode.EndingFrontend;
		m_ModeTimer = 0;
		
		MusicManager.instance.FadeMusicOut();
		TransitionManager.instance.StartTransition(TransitionManager.eTransitionType.TT_FADEOUT, m_FadeTime);
	}
	
	public void SwitchToNextLevel()
	{
		m_Mode = eSwitchMode.EndingGameToNextLevel;
		m_ModeTimer = 0;
		
		MusicManager.instance.FadeMusicOut();
		TransitionManager.instance.StartTransition(TransitionManager.eTransitionType.TT_FADEOUT, m_FadeTime);
	}
	
	public void SwitchToRestartPrestige()
	{
		m_Mode = eSwitchMode.EndingGameToRestartPrestige;
		m_ModeTimer = 0;
		
		MusicManager.instance.FadeMusicOut();
		TransitionManager.instance.StartTransition(TransitionManager.eTransitionType.TT_FADEOUT, m_FadeTime);
	}
	
	public void SwitchToFrontend()
	{
		m_Mode = eSwitchMode.EndingGame;
		m_ModeTimer = 0;
		
		MusicManager.instance.FadeMusicOut();
		TransitionManager.instance.StartTransition(TransitionManager.eTransitionType.TT_FADEOUT, m_FadeTime);
	}

	void Start () {		
				
	}
	
	// Update is called once per frame
	void Update () {
		
		
		// The timer runs in every mode, Idle included, but only the active mode reads it.
		m_ModeTimer += Time.deltaTime;
		switch(m_Mode)
		{
			case eSwitchMode.StartingFrontend:
				UIManager.instance.blockInput = true; 
				if (m_ModeTimer > m_TransTime)
				{
					UIManager.instance.blockInput = false;
					m_Mode = eSwitchMode.Idle;
					SaveManager.instance.UpdateAchievements();
					
					MusicManager.instance.PlayMusic((int)MusicManager.eMusicTrack.Frontend);
					MusicManager.instance.FadeMusicIn();
				}
			break;
			
			case eSwitchMode.EndingFrontend:
				UIManager.instance.blockInput = true; 
				if (m_ModeTimer > m_TransTime)
				{
					m_ObjFrontend.SetActive(false);
					m_ObjGame.SetActive(true);	
					// LoadLevel runs after the game root is activated and reads the area and stage
					// saved in PlayerPrefs.
					m_ObjGameManager.LoadLevel();
					
					bool bBadgeFastestTime = false;
					bool bBadgeAllCoins = false;
					bool bBadgeSkull = false;
					bool bBadgeCompleted = false;
					
					PlayerPrefs.DeleteKey( "SelectedServerIDs" );
					
					int curArea = PlayerPrefs.GetInt("CurrentArea", 0);
					int curStage = PlayerPrefs.GetInt("CurrentStage", 0);
					// Server ghosts are loaded only if badge data exists for this stage and at
					// least one ghost option is on.
					if( SaveManager.instance.GetStageBadges(curArea, curStage, ref bBadgeFastestTime, ref bBadgeAllCoins, ref bBadgeSkull, ref bBadgeCompleted ) )
					{
						if( SaveManager.instance.FriendsGhostsOn || SaveManager.instance.BestTimeGhostsOn || SaveManager.instance.PeerGhostsOn )
							m_ObjGameManager.LoadServerGhosts();
					}
					
					SaveManager.instance.SetLastPlayed(curArea, curStage);
					
					m_Mode = eSwitchMode.StartingGame;
					m_ModeTimer = 0;
					TransitionManager.instance.StartTransition(TransitionManager.eTransitionType.TT_FADEIN, m_FadeTime);					
				}
				
			break;
			
			case eSwitchMode.StartingGame:				
				if (m_ModeTimer > m_TransTime)
				{
					m_Mode = eSwitchMode.Idle;					
					UIManager.instance.blockInput = false; 
					
					// Any nonzero stored value counts as prestige mode.
					bool bPrestigeMode = PlayerPrefs.GetInt("PrestigeMode", 0) == 0 ? false : true;
					if (bPrestigeMode)
					{
						MusicManager.instance.PlayMusic((int)MusicManager.eMusicTrack.Prestige);
					}
					else
					{
						int MusicArea = PlayerPrefs.GetInt("CurrentArea", 0);
						// Area tracks follow the Frontend track, so area 2 plays track value 3;
						// areas outside 0–4 reuse the nearest end.
						MusicArea = Mathf.Clamp(MusicArea, 0, 4);
						MusicManager.instance.PlayMusic((int)(MusicManager.eMusicTrack)(MusicArea + 1));
					}

					MusicManager.instance.FadeMusicIn();
				}
			break;
			
			case eSwitchMode.EndingGame:
				UIManager.instance.blockInput = true; 
				if (m_ModeTimer > m_TransTime)
				{

					m_ObjGame.SetActive(false);
					m_ObjFrontend.SetActive(true);	
					
					// StartingFrontend unblocks input and starts frontend music after the fade-in
					// wait.
					m_Mode = eSwitchMode.StartingFrontend;
					SaveManager.instance.UpdateAchievements();
					m_ModeTimer = 0;

					TransitionManager.instance.StartTransition(TransitionManager.eTransitionType.TT_FADEIN, m_FadeTime);	
				}
				
			break;
			
			case eSwitchMode.EndingGameToNextLevel:
				UIManager.instance.blockInput = true; 
				if (m_ModeTimer > m_TransTime)
				{
				
					m_ObjGame.SetActive(true);	
					m_ObjFrontend.SetActive(false);	
					
					//advance level
					bool inbounds = true;
					int curArea = PlayerPrefs.GetInt("CurrentArea", 0);
					int curStage = PlayerPrefs.GetInt("CurrentStage", 0);
					
					// Six stages per area, 0 to 5: area 1 stage 5 becomes area 2 stage 0; area 4
					// stage 5 would pass area 4, so it stays at 4 and is marked out of bounds.
					if (curStage < 5) 
					{
						curStage++;
					}
					else
					{
						curArea++;
						if (curArea > 4)
						{
							inbounds = false;
							curArea = 4;
						}
						curStage = 0;
					}

					PlayerPrefs.SetInt("CurrentArea", curArea);
					PlayerPrefs.SetInt("CurrentStage", curStage);
					PlayerPrefs.SetString("LastLevelName", string.Format("Area{0}_Stage{1}", curArea, curStage));

					if (inbounds)
					{
						// Reusing EndingFrontend loads the new level after another full wait; no
						// extra fade-out is started here.
						m_Mode = eSwitchMode.EndingFrontend;
					}
					else
					{
						// Past the last area, the player returns to the frontend instead.
						m_Mode = eSwitchMode.EndingGame;
					}
					
					m_ModeTimer = 0;
					
					SaveManager.instance.UpdateAchievements();
				}
				
			break;
			
			case eSwitchMode.EndingGameToRestartPrestige:
				UIManager.instance.blockInput = true; 
				if (m_ModeTimer > m_TransTime)
				{
					m_ObjGame.SetActive(true);	
					m_ObjFrontend.SetActive(false);
	
					//connect to prestige level
					PlayerPrefs.SetString("LastLevelName", string.Format("Area{0}_Stage{1}", 0, 0));
					PlayerPrefs.SetInt("CurrentArea", 0);
					PlayerPrefs.SetInt("CurrentStage", 0);
					PlayerPrefs.DeleteKey( "SelectedServerIDs" );
					// Set before EndingFrontend loads the level, so StartingGame later picks the
					// prestige track.
					PlayerPrefs.SetInt("PrestigeMode", 1);

					SaveManager.instance.UpdateAchievements();
					m_Mode = eSwitchMode.EndingFrontend;
					m_ModeTimer = 0;
				}
				
			break;
			
			case eSwitchMode.StartingIntro:
				UIManager.instance.blockInput = true; 
				if (m_ModeTimer > m_TransTime)
				{
					m_ObjGame.SetActive(false);
					m_ObjFrontend.SetActive(true);	
					
					m_Mode = eSwitchMode.StartingFrontend;
					// Starting at -1.25 makes StartingFrontend hold input for 1.25 + 0.54 = 1.79
					// s.
					m_ModeTimer = -1.25f;
	
					TransitionManager.instance.StartTransition(TransitionManager.eTransitionType.TT_FADEIN, 0.35f);	
				}
	
				break;
				
			case eSwitchMode.Idle:

				break;
		}
	}
}
