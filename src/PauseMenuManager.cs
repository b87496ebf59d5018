/*
 * Runs the pause menu, which only records which button was pressed so that another object can poll
 * it. Each handler plays a click and stores a fixed index: 0 continue, 1 restart, 2 menu, 3 move
 * DPad. Showing the panel clears the pressed flag and picks the standard or prestige button set
 * with its default focus; hiding dismisses the panel.
 */
using UnityEngine;

public class PauseMenuManager : MonoBehaviour 
{
	public static PauseMenuManager instance ;
	
	public GameObject		m_MainPanelObject;
	
	public GameObject		m_btnSetStandard;
	public GameObject		m_btnSetPrestige;
	
	public GameObject		m_btnMoveDPadStandard;
	public GameObject		m_btnMoveDPadPrestige;
	
	public UIPanelManager	m_PanelManager;
	
	public GameObject		m_DefaultButtonStandard; 
	public GameObject		m_DefaultButtonPrestige; 
	
	/// <summary>
	/// Stays true after a press until the panel is shown again or Reset is called, so a poller sees
	/// it on every frame in between.
	/// </summary>
	private bool			m_bButtonPressed;
	private int				m_ButtonIndex;

	void Awake () 
	{
		PauseMenuManager.instance	 = this;
	}

	public void Reset( ) 
	{
		m_bButtonPressed	= false;
		m_ButtonIndex		= 0;
	}

	public int GetButtonPressed( )
	{
		return m_ButtonIndex;
	}
	
	public bool WasButtonPressed( ) 
	{
		return m_bButtonPressed;
	}

	public void OnRestartButtonPressed( )
	{
		SoundFXManager.instance.PlaySound( "GuiButton", 1.0f, true );
		
		m_bButtonPressed = true;
		m_ButtonIndex = 1;
	}

	public void OnContinueButtonPressed( )
	{
		SoundFXManager.instance.PlaySound( "GuiButton", 1.0f, true );
		
		m_bButtonPressed = true;
		m_ButtonIndex = 0;
	}

	public void OnMenuButtonPressed( )
	{
		SoundFXManager.instance.PlaySound( "GuiButton", 1.0f, true );
		
		m_bButtonPressed = true;
		m_ButtonIndex = 2;
	}
	
	public void OnMoveDPadButtonPressed( )
	{
		SoundFXManager.instance.PlaySound( "GuiButton", 1.0f, true );
		
		m_bButtonPressed = true;
		m_ButtonIndex = 3;
	}
	

	/// <summary>
	/// bPrestigeMode matters only when showing; hiding ignores it.
	/// </summary>
	public void SetPanelActive( bool bActive, bool bPrestigeMode ) 
	{
		if( bActive )
		{
			m_bButtonPressed = false;
			
			m_MainPanelObject.SetActive( true );
			m_PanelManager.BringIn( "Pause" );
			
			if( bPrestigeMode == true )
			{	
				m_btnSetStandard.SetActive( false );
				m_btnSetPrestige.SetActive( true );

				UIManager.instance.SetPadFocus( m_DefaultButtonPrestige.GetComponent( typeof( IUIObject ) ) as IUIObject );
			}
			else
			{
				m_btnSetStandard.SetActive( true );
				m_btnSetPrestige.SetActive( false );

				UIManager.instance.SetPadFocus( m_DefaultButtonStandard.GetComponent( typeof( IUIObject ) ) as IUIObject );
			}
		}
		else
		{
			m_PanelManager.Dismiss( UIPanelManager.MENU_DIRECTION.CHECK_FOR_AUTO );
		}
	}

	void Start( ) {}
	
	void Update( ) {}
}
