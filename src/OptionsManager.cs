/*
 * Runs the options menu. It shows and hides the panel with a sprung slide of two button groups,
 * fills button labels from saved settings, and sends button presses on to sub-dialogs or other
 * menus. SetPanelActive starts a transition, and UpdateTransitions advances it each frame from
 * Update. A hide transition dismisses the panel, then runs the stored callback once its timer
 * passes 1. While a dialog is open, m_CurMode records which one; Update polls that dialog until it
 * reports a press, then closes it, returns to MainScreen and puts pad focus back on the button
 * that opened it.
 */
using UnityEngine;

public class OptionsManager : MonoBehaviour 
{
	/// <summary>
	/// Set in Awake; other menus reach the options panel through this static reference, so the last
	/// instance to wake is the one used.
	/// </summary>
	public static OptionsManager instance ;
	
	/// <summary>
	/// Signature for code run after a hide transition has finished and the panel has been
	/// dismissed.
	/// </summary>
	public delegate void OnTransitionComplete();
	
	/// <summary>
	/// Which dialog the options screen is waiting on. Update polls a dialog only while its mode is
	/// current, and back presses are ignored outside MainScreen.
	/// </summary>
	private enum eOptionsMode { MainScreen, ResetData, Credits, ContactUs, Ghosts, Volumes}
	
	
	public GameObject		m_MainPanelObject;
	public UIPanelManager	m_PanelManager;
	public UIScrollList		m_OptionsList;
	public GameObject		m_DefaultButton; 
	public GameObject		m_ResetDataButton;
	public GameObject		m_CreditsButton;	
	public GameObject		m_VolumeButton;
	public GameObject		m_GhostsButton;
	public GameObject		m_ContactUsButton;
	public SpriteText		m_DifficultyButtonText;
	public SpriteText		m_ControllerConfigButtonText;
	public SpriteText		m_DevModeButtonText;
	public SpriteText		m_FlagModeButtonText;
	public SpriteText		m_DPadToggleButtonText;
	/// <summary>
	/// These two groups carry the whole show and hide animation through their local Y positions,
	/// which UpdateTransitions sets every frame of a slide.
	/// </summary>
	public GameObject		m_grpButtonsTop;
	public GameObject		m_grpButtonsBottom;
	
	/// <summary>
	/// Climbs from 0 to 1 at 1.7 per second, so a slide lasts about 0.59 seconds.
	/// </summary>
	private float			m_TransitionTimer;
	private bool			m_bInTransition;
	/// <summary>
	/// 1 slides in and -1 slides out; UpdateTransitions tests only whether it is above zero.
	/// </summary>
	private int				m_TransitionDir;
	/// <summary>
	/// Assigned only by hide calls. A hide without a callback stores null, so a later slide out
	/// won't rerun an earlier callback.
	/// </summary>
	private OnTransitionComplete	m_TransitionCallbackFunc;
	
	private eOptionsMode	m_CurMode	= eOptionsMode.MainScreen;
	/// <summary>
	/// Index from 0 to 7 into the fixed flag list shared by SetFlagText and
	/// OnFlagStateButtonPressed.
	/// </summary>
	private int				m_CurrentFlag;
	/// <summary>
	/// Guards the one-time removal of list items, so reopening the panel doesn't remove further
	/// entries.
	/// </summary>
	private bool			m_bOptionsRemoved;
	
	void Awake () 
	{
		OptionsManager.instance	 = this;
		m_CurMode				= eOptionsMode.MainScreen;
		m_CurrentFlag			= 0;
		
		m_bOptionsRemoved		= false;
	}
	
	void OnEnable( ) {
	}
	
	void OnDisable( ) {
	}
	
	public void Reset( ) 
	{	
	}

	/// <summary>
	/// On show, labels and pad focus are set before the slide begins. UpdateTransitions is then
	/// called with zero time, so the button groups take their timer-0 positions at once instead of
	/// waiting for the next Update.
	/// </summary>
	public void SetPanelActive( bool bActive, OnTransitionComplete CallbackFunc = null ) 
	{
		if( bActive )
		{
			m_MainPanelObject.SetActive(true);
			m_PanelManager.BringIn( "Options" );
			
			SetButtonText( );
			
			UIManager.instance.SetPadFocus( m_DefaultButton.GetComponent( typeof( IUIObject ) ) as IUIObject );
			
			
			m_bInTransition = true;
			m_TransitionTimer = 0.0f;
			m_TransitionDir = 1;
			
			UpdateTransitions( 0.0f );
			
			// Only call this once per load
			if( m_bOptionsRemoved == false )
			{
				m_bOptionsRemoved = true;
				
				// Item 9 is removed before item 8 so that the first removal doesn't shift the
				// index of the second.
				m_OptionsList.RemoveItem( 9, true );	// DevMode
				m_OptionsList.RemoveItem( 8, true );	// More Games
				
				m_OptionsList.ScrollToItem( 0, 0.0f );
			}
		}
		else
		{
			// Hiding only starts the reverse slide. The panel is dismissed, and CallbackFunc run,
			// later from UpdateTransitions once the timer passes 1.
			m_bInTransition = true;
			m_TransitionTimer = 0.0f;
			m_TransitionDir = -1;
			m_TransitionCallbackFunc = CallbackFunc;
		}
	}
	
	/// <summary>
	/// Runs on every show. The difficulty and DPad labels are refreshed only by their own toggle
	/// handlers.
	/// </summary>
	void SetButtonText( )
	{
		SetControllerConfigText( );
		
		SetDevModeText( );
		SetFlagText( );
	}
	
	/// <summary>
	/// A level other than Easy or Hard leaves the label unchanged.
	/// </summary>
	void SetDifficultyText( )
	{	
		switch( SaveManager.instance.GetDifficultyLevel( ) )
		{
		case ( (int)SaveManager.eDifficulty.Easy ):		m_DifficultyButtonText.Text = "Difficulty: Easy";		break;
		case ( (int)SaveManager.eDifficulty.Hard ):		m_DifficultyButtonText.Text = "Difficulty: Hard";		break;
		}
	}
	
	void SetDPadToggleText( )
	{	
		bool bVis = SaveManager.instance.GetDPadVisible( );
		
		if( bVis == true )
		{
			m_DPadToggleButtonText.Text = "DPad: On";
		}
		else
		{
			m_DPadToggleButtonText.Text = "DPad: Off";
		}
	}

	
	/// <summary>
	/// Maps m_CurrentFlag to a save flag name; an index outside 0 to 7 keeps the name "null", which
	/// is then looked up like any other. A flag reads ON only if it exists and equals exactly 1, so
	/// a missing flag or a value such as 2 shows OFF.
	/// </summary>
	void SetFlagText( )
	{
		string strFlag = "null";
		switch( m_CurrentFlag )
		{
		case ( 0 ):		strFlag = "eyeFlag01";				break;
		case ( 1 ):		strFlag = "eyeFlag02";				break;
		case ( 2 ):		strFlag = "eyeFlag03";				break;
		case ( 3 ):		strFlag = "unlockAllSecretBlocks";	break;
		case ( 4 ):		strFlag = "codeSpeakerHeard";		break;
		case ( 5 ):		strFlag = "warpTunnelUnlocked";		break;
		case ( 6 ):		strFlag = "warpTunnelEntered";		break;
		case ( 7 ):		strFlag = "finalPuzzleComplete";	break;
		}
		
		
		string strValue = "OFF";
		if( SaveManager.instance.DoesFlagExist( strFlag ) == true )
		{
			if( SaveManager.instance.GetFlagValue( strFlag ) == 1 )
			{
				strValue = "ON";
			}
		}
		
		m_FlagModeButtonText.Text = "Flag: " + strFlag + " - " + strValue;
	}
	
	void SetDevModeText( )
	{	
		bool bDevMode = SaveManager.instance.GetDevMode( );
		
		if( bDevMode == true )
		{
			m_DevModeButtonText.Text = "DevMode: On";
		}
		else
		{
			m_DevModeButtonText.Text = "DevMode: Off";
		}
	}
	
	
	void SetControllerConfigText( )
	{	
		m_ControllerConfigButtonText.Text = TextManager.GetText( "FE_CONTROLLER_CONFIG" );
	}	
/******************************************************************************
(   1) Input polling
******************************************************************************/

	void Update () 
	{
		// Transitions advance every frame whatever the mode, so a slide keeps running while a
		// dialog is open.
		UpdateTransitions( Time.deltaTime );
		
		switch( m_CurMode )
		{
		case( eOptionsMode.MainScreen ):		break;
		case( eOptionsMode.ResetData ):
			if( GenericDialogManager.instance.WasButtonPressed( ) )
			{
				Debug.Log( GenericDialogManager.instance.GetButtonPressed() );
				// Index 0 is taken as confirmation; any other index just closes the dialog without
				// touching save data.
				if( GenericDialogManager.instance.GetButtonPressed() == 0 )
				{
					SaveManager.instance.Reset( );
					SaveManager.instance.SaveData( true, SaveManager.eMergeFlags.BestMerge );
					SaveManager.instance.SaveData( false, SaveManager.eMergeFlags.BestMerge );
					
					// Reset ghosts
					SaveManager.instance.ResetLocalGhosts( );	
				}
				
				// Whatever the answer, the dialog closes and focus returns to the Reset Data
				// button, so pad navigation resumes where it left off.
				GenericDialogManager.instance.SetPanelActive( false );
				
				m_CurMode = eOptionsMode.MainScreen;
				UIManager.instance.SetPadFocus( m_ResetDataButton.GetComponent( typeof( IUIObject ) ) as IUIObject );				
			}
			break;
			
		case( eOptionsMode.Credits ):
			if( GenericDialogManager.instance.WasButtonPressed( ) )
			{
				GenericDialogManager.instance.SetPanelActive( false );
				
				m_CurMode = eOptionsMode.MainScreen;
				UIManager.instance.SetPadFocus( m_CreditsButton.GetComponent( typeof( IUIObject ) ) as IUIObject );				
			}
			break;
		
		case( eOptionsMode.Volumes ):
			if( VolumesDialogManager.instance.WasButtonPressed( ) )
			{
				VolumesDialogManager.instance.SetPanelActive( false );
				
				m_CurMode = eOptionsMode.MainScreen;
				UIManager.instance.SetPadFocus( m_VolumeButton.GetComponent( typeof( IUIObject ) ) as IUIObject );				
			}
			break;
			
		case( eOptionsMode.Ghosts ):
			if( GhostsDialogManager.instance.WasButtonPressed( ) )
			{
				GhostsDialogManager.instance.SetPanelActive( false );
				
				m_CurMode = eOptionsMode.MainScreen;
				UIManager.instance.SetPadFocus( m_GhostsButton.GetComponent( typeof( IUIObject ) ) as IUIObject );				
			}
			break;
		
		case( eOptionsMode.ContactUs ):		
			if( ContactUsDialogManager.instance.WasButtonPressed( ) )
			{
				ContactUsDialogManager.instance.SetPanelActive( false );
				
				m_CurMode = eOptionsMode.MainScreen;
				UIManager.instance.SetPadFocus( m_ContactUsButton.GetComponent( typeof( IUIObject ) ) as IUIObject );				
			}	
			break;
		}
	}
	
	/// <summary>
	/// Ignored while a dialog is open or a slide is running, so a second press can't start an
	/// overlapping transition.
	/// </summary>
	void OnBackButtonPressed( )
	{
		if( m_CurMode != eOptionsMode.MainScreen )
			return;
			
		if( m_bInTransition )
			return;
		
		SoundFXManager.instance.PlaySound( "GuiBackButton", 1.0f, true );
		
		SetPanelActive( false, OnBackButtonPressed_TransitionComplete );
	}
	/// <summary>
	/// Runs after the slide out and dismissal. Data is saved only on leaving this way, so settings
	/// changed on this screen are written on exit.
	/// </summary>
	void OnBackButtonPressed_TransitionComplete( )
	{	
		AreaSelectMenuManager.instance.SetPanelActive( true );

		SaveManager.instance.SaveData( false, SaveManager.eMergeFlags.BestMerge );
	}
	
	/// <summary>
	/// Unlike the back and stats paths, this has no transition guard and no callback, so the
	/// costumes panel opens while the options buttons are still sliding out.
	/// </summary>
	void OnCostumesButtonPressed( )
	{
		SoundFXManager.instance.PlaySound( "GuiButton", 1.0f, true );
		
		SetPanelActive( false );
		
		CostumesManager.instance.SetPanelActive( true );
	}
	
	void OnDayCharmsButtonPressed( )
	{
		SoundFXManager.instance.PlaySound( "GuiButton", 1.0f, true );
		
		SetPanelActive( false );
		
		DayCharmsMenuManager.instance.SetPanelActive( true );
	}
	
	void OnStatsButtonPressed( )
	{
		if( m_bInTransition )
			return;
		
		SoundFXManager.instance.PlaySound( "GuiBackButton", 1.0f, true );
		
		SetPanelActive( false, OnStatsButtonPressed_TransitionComplete );
	}
	/// <summary>
	/// Called from UpdateTransitions after the slide finishes. It scrolls back to the first item
	/// and gives it pad focus, so the options list starts at the top when next shown.
	/// </summary>
	void OnStatsButtonPressed_TransitionComplete( )
	{	
		SetPanelActive( false );
		
		m_OptionsList.ScrollToItem( 0, 0.0f );
		m_OptionsList.SetCurPadItem( 0, true );
		
		StatsManager.instance.SetPanelActive( true );
	}

	void OnResetDataButtonPressed( )
	{
		SoundFXManager.instance.PlaySound( "GuiButton", 1.0f, true );
		
		GenericDialogManager.instance.SetupDialog( 
			(int)GenericDialogManager.eDialogDisplayType.TwoButton, 
			TextManager.GetText( "FE_OPTIONS_RESETDATA" ), 
			TextManager.GetText( "FE_RESETDATA_CONFIRM" ), 
			TextManager.GetText( "FE_YES" ), 
			TextManager.GetText( "FE_NO" )
			);
		
		GenericDialogManager.instance.SetPanelActive( true );
		
		m_CurMode = eOptionsMode.ResetData;
	}
	
	void OnGCGPButtonPressed( )
	{
		SoundFXManager.instance.PlaySound( "GuiButton", 1.0f, true );
		
		ServerManager.instance.ShowGCAchievements();
	}
	
	/// <summary>
	/// Cycles upward and wraps: from Hard, the increment goes past Hard and is replaced by Easy.
	/// </summary>
	void OnDifficultyButtonPressed( )
	{
		SoundFXManager.instance.PlaySound( "GuiButton", 1.0f, true );
		
		int iCurDifficulty = SaveManager.instance.GetDifficultyLevel( );
		
		iCurDifficulty++;
		if( iCurDifficulty > (int)SaveManager.eDifficulty.Hard )
		{
			iCurDifficulty = (int)SaveManager.eDifficulty.Easy;
		}
		
		SaveManager.instance.SetDifficultyLevel( iCurDifficulty );
		
		SetDifficultyText( );
	}
	void OnDPadToggleButtonPressed( )
	{
		SoundFXManager.instance.PlaySound( "GuiButton", 1.0f, true );
		
		bool bVis = SaveManager.instance.GetDPadVisible( );
		
		if( bVis == true )
		{
			bVis = false;
		}
		else
		{
			bVis = true;
		}
		
		SaveManager.instance.SetDPadVisible( bVis );
		
		SetDPadToggleText( );
	}
	
	void OnDevModeButtonPressed( )
	{
		SoundFXManager.instance.PlaySound( "GuiButton", 1.0f, true );
		
		bool bDevMode = SaveManager.instance.GetDevMode( );
		
		if( bDevMode == true )
		{
			bDevMode = false;
		}
		else
		{
			bDevMode = true;
		}
		
		SaveManager.instance.SetDevMode( bDevMode );
		
		SetDevModeText( );
	}
	
	/// <summary>
	/// Steps through the eight flags, wrapping from 7 back to 0, then redraws the label.
	/// </summary>
	void OnFlagButtonPressed( )
	{
		SoundFXManager.instance.PlaySound( "GuiButton", 1.0f, true );
		
		m_CurrentFlag ++;
		
		if( m_CurrentFlag > 7 ) m_CurrentFlag = 0;
		
		SetFlagText( );
	}
	
	/// <summary>
	/// Toggles the selected flag. A value of 1 becomes 0; a missing flag or any other value, such
	/// as 2, becomes 1.
	/// </summary>
	void OnFlagStateButtonPressed( )
	{	
		string strFlag = "null";
		switch( m_CurrentFlag )
		{
		case ( 0 ):		strFlag = "eyeFlag01";				break;
		case ( 1 ):		strFlag = "eyeFlag02";				break;
		case ( 2 ):		strFlag = "eyeFlag03";				break;
		case ( 3 ):		strFlag = "unlockAllSecretBlocks";	break;
		case ( 4 ):		strFlag = "codeSpeakerHeard";		break;
		case ( 5 ):		strFlag = "warpTunnelUnlocked";		break;
		case ( 6 ):		strFlag = "warpTunnelEntered";		break;
		case ( 7 ):		strFlag = "finalPuzzleComplete";	break;
		}	
		
		if( SaveManager.instance.DoesFlagExist( strFlag ) == true )
		{
			if( SaveManager.instance.GetFlagValue( strFlag ) == 1 )
			{
				SaveManager.instance.SetFlag( strFlag, 0 );
			}
			else
			{
				SaveManager.instance.SetFlag( strFlag, 1 );
			}
		}
		else
		{
			SaveManager.instance.SetFlag( strFlag, 1 );
		}
		
		SetFlagText( );
	}
	
	void OnGhostsButtonPressed( )
	{
		SoundFXManager.instance.PlaySound( "GuiButton", 1.0f, true );
		
		GhostsDialogManager.instance.SetPanelActive( true );
		
		m_CurMode = eOptionsMode.Ghosts;
	}
	
	void OnControllerConfigButtonPressed( )
	{
		if( m_bInTransition )
			return;
		
		SoundFXManager.instance.PlaySound( "GuiBackButton", 1.0f, true );
		
		SetPanelActive( false, OnControllerConfigButtonPressed_TransitionComplete );
	}
	void OnControllerConfigButtonPressed_TransitionComplete( )
	{	
		SetPanelActive( false );
		
		m_OptionsList.ScrollToItem( 0, 0.0f );
		m_OptionsList.SetCurPadItem( 0, true );
		
		ControllerConfigManager.instance.SetPanelActive( true );
	}
	
	/// <summary>
	/// Indices 0 to 4 each load one mini-game scene; any other index does nothing.
	/// </summary>
	void OnMiniGameButtonPressed( int GameIndex )
	{
		if( GameIndex == 0 )
		{
			Application.LoadLevel( "MiniGame_FlappyMos" );
		}
		if( GameIndex == 1 )
		{
			Application.LoadLevel( "MiniGame_DoodleMos" );
		}
		if( GameIndex == 2 )
		{
			Application.LoadLevel( "MiniGame_SnakeMos" ); 
		}
		if( GameIndex == 3 )
		{
			Application.LoadLevel( "MiniGame_BoulderMos" ); 
		}
		if( GameIndex == 4 )
		{
			Application.LoadLevel( "MiniGame_RunnerMos" ); 
		}
	}
	
	void OnVolumesButtonPressed( )
	{
		SoundFXManager.instance.PlaySound( "GuiButton", 1.0f, true );
		
		VolumesDialogManager.instance.SetupDialog( );
		
		VolumesDialogManager.instance.SetPanelActive( true );
		
		m_CurMode = eOptionsMode.Volumes;
	}
	
	void OnContactUsButtonPressed( )
	{
		SoundFXManager.instance.PlaySound( "GuiButton", 1.0f, true );
		
		ContactUsDialogManager.instance.SetPanelActive( true );
		
		m_CurMode = eOptionsMode.ContactUs;
	}
	
	/// <summary>
	/// Builds the credits body from three localised lines. Each line is followed by a handle placed
	/// between the string forms of the blue and white Color values.
	/// </summary>
	void OnCreditsButtonPressed( )
	{
		SoundFXManager.instance.PlaySound( "GuiButton", 1.0f, true );
		
		Color blue = new Color( 0.3764706f, 0.5803922f, 1f, 1f );
		
		string str = TextManager.GetText( "FE_CREDITS_LINE1" ) + "\n" + blue + "@studio_coder" + Color.white + "\n";
		str += TextManager.GetText( "FE_CREDITS_LINE2" ) + "\n" + blue + "@studio_artist" + Color.white + "\n";
		str += TextManager.GetText( "FE_CREDITS_LINE3" ) + "\n" + blue + "@studio_audio" + Color.white;
		
		// One-button dialog with an empty second label; Update watches for its press while in
		// Credits mode.
		GenericDialogManager.instance.SetupDialog( 
			(int)GenericDialogManager.eDialogDisplayType.OneButton, 
			TextManager.GetText( "FE_OPTIONS_CREDITS" ), 
			str,
			TextManager.GetText( "FE_CREDITS_AWESOME" ), 
			string.Empty
			);
			
		GenericDialogManager.instance.SetPanelActive( true );
		
		m_CurMode = eOptionsMode.Credits;
	}

	void OnMoreGamesButtonPressed( )
	{
		EtceteraAndroid.showWebView( "http://www.studio.example/moregames" );
	}
	
	void OnRateGameButtonPressed( )
	{
		Helpers.AskForReview( true );
	}

	/// <summary>
	/// Advances the current slide. With fDeltaTime 0.1 the timer gains 0.17 per call, so the sixth
	/// call passes 1, ends the transition and clamps the timer to 1 for that call's final
	/// positions. On a show, the top group moves down from Y 265 and the bottom group up from -80
	/// by their spring offsets. On a hide, both move away from 0 by those offsets.
	/// </summary>
	void UpdateTransitions( float fDeltaTime )
	{
		if( m_bInTransition )
		{
			if( m_TransitionDir > 0 )
			{
				m_TransitionTimer += fDeltaTime * 1.7f;
				if( m_TransitionTimer > 1.0f )
				{
					m_bInTransition = false;
					m_TransitionTimer = 1.0f;
				}
				
				float time = Mathf.Clamp( m_TransitionTimer, 0.0f, 1.0f );
				float offset = Helpers.SpringFloat( time, 0.0f, 265.0f, 1.0f );
				m_grpButtonsTop.transform.localPosition = new Vector3( 0.0f, 265f - offset, 0.0f );
				
				time = Mathf.Clamp( m_TransitionTimer * 1.0f, 0.0f, 1.0f );
				offset = Helpers.SpringFloat( time, 0.0f, 80.0f, 1.0f );
				m_grpButtonsBottom.transform.localPosition = new Vector3( 0.0f, -80f + offset, 0.0f );
			}
			else
			{
				m_TransitionTimer += fDeltaTime * 1.7f;
				if( m_TransitionTimer > 1.0f )
				{
					m_bInTransition = false;
					m_TransitionTimer = 1.0f;
					
					// Dismissal and the callback happen in the call where the timer passes 1,
					// before that call sets the final positions.
					m_PanelManager.Dismiss( UIPanelManager.MENU_DIRECTION.CHECK_FOR_AUTO );
					
					if( m_TransitionCallbackFunc != null )
					{
						m_TransitionCallbackFunc( );
					}
				}
				
				float time = Mathf.Clamp( m_TransitionTimer * 1.0f, 0.0f, 1.0f );
				float offset = Helpers.SpringFloat( time, 0.0f, 265.0f, 1.0f );
				m_grpButtonsTop.transform.localPosition = new Vector3( 0.0f, offset, 0.0f );
				
				offset = Helpers.SpringFloat( time, 0.0f, 80.0f, 1.0f );
				m_grpButtonsBottom.transform.localPosition = new Vector3( 0.0f, -offset, 0.0f );
			}
		}
	}
}
