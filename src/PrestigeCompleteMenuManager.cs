/*
 * Shows the result panel of a prestige run. It fills best-run and last-run text and progress bars
 * from save data, slides its render panel in, and records which button was pressed so another
 * object can poll it. SetPanelInfo computes all display values. SetPanelActive(true) increments
 * the prestige game count, restarts the slide timer at -0.2 and runs one Update at once, so the
 * panel is placed before the first frame. The bars take 30 stages across a strip 350 wide, with
 * texture regions 640 wide.
 */
using UnityEngine;

public class PrestigeCompleteMenuManager : MonoBehaviour 
{
	public static PrestigeCompleteMenuManager instance;
	
	public GameObject		m_MainPanelObject;
	public GameObject		m_RenderPanel;
	public UIButton			m_RenderBG;
	public UIPanelManager	m_PanelManager;
	
	public SpriteText		m_txtBestRun;
	public SpriteText		m_txtLastRun;
	public SpriteText		m_txtInfo;
	public GameObject		m_sprLastStageStar;
	public SimpleSprite		m_sprStarsFill;
	public SimpleSprite		m_sprStarsGrey;
	public SimpleSprite		m_sprStagesComplete;
	public SimpleSprite		m_sprStagesAvailable;
	public SimpleSprite		m_sprStagesLocked;
	
	private float			m_TransitionTimer;
	
	/// <summary>
	/// Set by the button handlers (0 back, 1 restart) and cleared when the panel is shown or Reset
	/// is called.
	/// </summary>
	private bool			m_bButtonPressed;
	private int				m_ButtonIndex;
	
	void Awake () 
	{
		PrestigeCompleteMenuManager.instance	 = this;
		m_TransitionTimer						 = 0.0f;
	}
	
	public void Reset( ) 
	{
		m_bButtonPressed	= false;
		m_ButtonIndex		= 0;
		m_TransitionTimer	= 0.0f;
	}

	public int GetButtonPressed( )
	{
		return m_ButtonIndex;
	}
	
	public bool WasButtonPressed( ) 
	{
		return m_bButtonPressed;
	}

	public void OnBackButtonPressed( )
	{
		SoundFXManager.instance.PlaySound( "GuiButton", 1.0f, true );
		
		m_bButtonPressed = true;
		m_ButtonIndex = 0;
	}

	public void OnRestartButtonPressed( )
	{
		SoundFXManager.instance.PlaySound( "GuiButton", 1.0f, true );
		
		m_bButtonPressed = true;
		m_ButtonIndex = 1;
	}
	
	/// <summary>
	/// Area and Stage are zero-based; the displayed numbers add 1.
	/// </summary>
	public void SetPanelInfo( int Area, int Stage, bool bCurrentStageCompleted )
	{
		// Set up best run text
		int iBestPrestigeArea = SaveManager.instance.GetPrestigeModeBestArea( );
		int iBestPrestigeStage = SaveManager.instance.GetPrestigeModeBestStage( );
		
		int iLastCompletedArea = -1, iLastCompletedStage = -1;
		SaveManager.instance.GetAreaAndStageOfLastCompletedStage( ref iLastCompletedArea, ref iLastCompletedStage );
		
		if( iBestPrestigeArea >= 0 )
		{
			string str = TextManager.GetText( "FE_PRESTIGE_BESTRUN" );
			// If the localised text has a colon after its first character, everything up to and
			// including the colon is wrapped in red then white Color strings. A colon at index 0,
			// or no colon, leaves the text uncoloured.
			int iFindIndex = str.IndexOf( ':' );
			if( iFindIndex > 0 )
			{
				iFindIndex += 1;
				string strPart1 = str.Substring( 0, iFindIndex );
				string strPart2 = str.Substring( iFindIndex, str.Length - iFindIndex );
				
				string strTotal = Color.red + strPart1 + Color.white + strPart2;
				str = strTotal;
			}
			
			str = str.Replace( "(Level)", (iBestPrestigeArea+1).ToString( ) );
			str = str.Replace( "(Stage)", (iBestPrestigeStage+1).ToString( ) );
			
			m_txtBestRun.Text = str;
		}
		else
		{
			m_txtBestRun.Text = string.Empty;
		}
		// Done
		
		int iThisLevel = Area;
		int iThisStage = Stage;
		
		// If the current stage wasn't finished, the last run is the stage before it, wrapping
		// across areas. Area 2 stage 0 becomes area 1 stage 5, and area 0 stage 0 gives area -1,
		// which hides the last-run text and star.
		if( bCurrentStageCompleted == false )
		{
			iThisStage --;
			if( iThisStage < 0 )
			{
				iThisStage = 5;
				iThisLevel --;
			}
		}
		
		// Set up Last completed Run
		if( iThisLevel >= 0 )
		{
			string str = TextManager.GetText( "FE_PRESTIGE_LASTRUN" );
			int iFindIndex = str.IndexOf( ':' );
			if( iFindIndex > 0 )
			{
				iFindIndex += 1;
				string strPart1 = str.Substring( 0, iFindIndex );
				string strPart2 = str.Substring( iFindIndex, str.Length - iFindIndex );
				
				string strTotal = new Color( 1.0f, 0.85490196f, 0.29019608f, 1.0f ) + strPart1 + Color.white + strPart2;
				str = strTotal;
			}
			
			str = str.Replace( "(Level)", (iThisLevel+1).ToString( ) );
			str = str.Replace( "(Stage)", (iThisStage+1).ToString( ) );
			
			m_txtLastRun.Text = str;
			
			m_sprLastStageStar.SetActive( true );
			
			// The star moves 11.68 units right of -170 per global stage index.
			float globalStageIndex = (float)Helpers.GetGlobalStageIndex( iThisLevel, iThisStage ) * 11.68f;
			m_sprLastStageStar.transform.localPosition = new Vector3( -170f + globalStageIndex, 14.0f, -2.0f );
		}
		else
		{
			m_txtLastRun.Text = string.Empty;
			
			m_sprLastStageStar.SetActive( false );
		}
		// Done
		
		float fCompletedRatio = 0.0f;
		if( iBestPrestigeArea == -1 ) 
		{
			fCompletedRatio = 0.0f;
		}
		else
		{
			// Counts stages up to and including the best one: area 1 stage 2 gives
			// NUM_STAGES_PER_AREA plus 3, divided by 30.
			int iCompletedStages = iBestPrestigeArea * PersistentGameData.NUM_STAGES_PER_AREA + iBestPrestigeStage;
			iCompletedStages ++;
			
			fCompletedRatio = iCompletedStages / 30.0f;
		}
		
		m_sprStagesComplete.Setup( 350.0f * fCompletedRatio, 17.0f, new Vector2( 0.0f, 32.0f ), new Vector2( 640.0f * fCompletedRatio, 32.0f ) );
		
		
		// Stages Locked
		float fLockedRatio = 0.0f;
		// The locked share is what remains after the last completed stage, and with none completed
		// the whole bar is locked. The bar is anchored at the right end, so its texture offset and
		// X position both start where the completed part ends.
		if( iLastCompletedArea == -1 )
		{
			fLockedRatio = 1.0f;
		}
		else
		{
			int iCompletedStages = iLastCompletedArea * PersistentGameData.NUM_STAGES_PER_AREA + iLastCompletedStage;
			iCompletedStages ++;
			
			iCompletedStages = (30) - iCompletedStages;
			
			
			fLockedRatio = iCompletedStages / 30.0f;
		}
		
		m_sprStagesLocked.Setup( 350.0f * fLockedRatio, 17.0f, new Vector2( 640.0f - ( 640.0f * fLockedRatio ), 32.0f ), new Vector2( 640.0f * fLockedRatio, 32.0f ) );
		m_sprStagesLocked.transform.localPosition = new Vector3( -175.0f + (350.0f * ( 1.0f - fLockedRatio )), 22.0f, -4.0f );
		// Done
		
		int iStarPips = iBestPrestigeArea + 1;
		float fStarRatio = 0.0f;
		if( iBestPrestigeArea == -1 ) 
		{
			fStarRatio = 0.0f;
		}
		else
		{
			if( iBestPrestigeStage < 5 )
				iStarPips --;
			
			fStarRatio = iStarPips / 5.0f;
		}
		
		m_sprStarsFill.Setup( 350.0f * fStarRatio, 75.0f, new Vector2( 0.0f, 128.0f ), new Vector2( 640.0f * fStarRatio, 128.0f ) );
	}

	public void SetPanelActive( bool bActive ) 
	{
		if( bActive )
		{
			m_bButtonPressed = false;
			
			m_MainPanelObject.SetActive( true );
			m_PanelManager.BringIn( "PrestigeComplete" );
			
			SaveManager.instance.m_Stat_NumPrestigeGames ++;
			
			// Starting below zero holds back the fade: the clamped time, and so the background
			// alpha, stays 0 for about 0.12 seconds.
			m_TransitionTimer = -0.2f;
			Update( );
		}
		else
		{
			m_PanelManager.Dismiss( UIPanelManager.MENU_DIRECTION.CHECK_FOR_AUTO );
		}
	}

	void Start( ) {}
	
	/// <summary>
	/// The timer is never capped here. The background alpha is clamped and reaches its 0.45 maximum
	/// once the timer reaches 1.
	/// </summary>
	void Update( ) 
	{
		m_TransitionTimer += Time.deltaTime * 1.7f;
		float time = Mathf.Clamp( m_TransitionTimer, 0.0f, 1.0f );
		float offset = Helpers.SpringFloat( m_TransitionTimer, 0.0f, 600.0f, 1.0f );
		
		m_RenderPanel.transform.localPosition = new Vector3( 600.0f - offset, 0.0f, 0.0f );
		
		time = Mathf.Clamp( m_TransitionTimer, 0.0f, 1.0f );
		m_RenderBG.SetColor( new Color( 1.0f, 1.0f, 1.0f, time * 0.45f ) );
	}
}
