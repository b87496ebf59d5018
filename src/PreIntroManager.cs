/*
 * Plays the logo intro. It builds a stack of logo sprites, moves a background through them, fades
 * to black, then hands over to the area select menu. SetPanelActive(true) sets the timer to -1.1
 * and creates the sprites; Update advances the timer at 0.65 per second. The timer fires a sound
 * at 0.1 and a fade transition at 2.25, and every Update past 2.4 reapplies the controller config
 * and shows the area select menu. Logo objects are destroyed when the panel is hidden or the
 * component is disabled.
 */
using UnityEngine;
using System.Collections.Generic;

public class PreIntroManager : MonoBehaviour 
{
	public static PreIntroManager	instance ;
	
	public GameObject		m_MainPanelObject;
	public Camera			m_GUICamera;
	public UIPanelManager	m_PanelManager;
	
	public GameObject		m_pfbSelrevikLogo;
	public GameObject		m_LogoParent;
	public GameObject		m_LogoBG;
	public GameObject		m_FadeBG;
	
	public float			m_DestLogoOffset;
	public float			m_CurLogoOffset;
	
	private float			m_Timer;
	private float			m_CurRot;
	
	private List<GameObject>	m_CurrentLogoObjects	= new List<GameObject>( );
	
	void Awake () 
	{
		PreIntroManager.instance	 = this;
	}
	
	void OnEnable( ) {}
	
	void OnDisable( ) 
	{
		foreach( GameObject logo in m_CurrentLogoObjects )
		{
			GameObject.Destroy( logo );
		}
		m_CurrentLogoObjects.Clear( );
	}
	
	public void Reset( ) 
	{
	}
	
/******************************************************************************
(   2) Setup / Reset
******************************************************************************/
	public void SetPanelActive( bool bActive ) 
	{		
		if( bActive )
		{
			// The negative start is a delay. From -1.1 at 0.65 per second, the animation time
			// stays clamped at 0 for about 1.7 seconds, and the camera clears to a solid colour
			// meanwhile.
			m_Timer = -1.1f;
			m_CurRot = 90.0f;
			m_CurLogoOffset = 0.0f;
			m_DestLogoOffset = 0.0f;
			
			SetupLogoObjects( );
			
			m_MainPanelObject.SetActive( true );
			m_PanelManager.BringIn( "PreIntro" );
			
			UIManager.instance.SetPadFocus( null );
		}
		else
		{
			foreach( GameObject logo in m_CurrentLogoObjects )
			{
				GameObject.Destroy( logo );
			}
			m_CurrentLogoObjects.Clear( );
			
			m_PanelManager.Dismiss( UIPanelManager.MENU_DIRECTION.CHECK_FOR_AUTO );
		}
	}

	void SetupLogoObjects( )
	{
		m_CurrentLogoObjects.Clear( );
		
		GameObject mainLogo = Instantiate( m_pfbSelrevikLogo ) as GameObject;
		mainLogo.transform.parent = m_LogoParent.transform;
		mainLogo.transform.localPosition = new Vector3( -0.5f, 0.5f, 0.0f );
		(mainLogo.GetComponent( typeof( SimpleSprite )) as SimpleSprite).Color = new Color( 1.0f, 0.494117647f, 0.2f );
		m_CurrentLogoObjects.Add( mainLogo );
			
		// Adds 29 black copies, each half a unit further right and down and one unit deeper in Z,
		// so the stack spans Z 1 to 29 behind the coloured copy at Z 0.
		for( int i = 1; i < 30; i++ )
		{
			GameObject logo = Instantiate( m_pfbSelrevikLogo ) as GameObject;
			logo.transform.parent = m_LogoParent.transform;
			
			float x = i;
			float y = i;
			logo.transform.localPosition = new Vector3( x * 0.5f, -y * 0.5f, (float)i );
			(logo.GetComponent( typeof( SimpleSprite )) as SimpleSprite).Color = new Color( 0.0f, 0.0f, 0.0f );
			
			m_CurrentLogoObjects.Add( logo );
		}
	}

	void Start( ) {}
	
	void Update( ) 
	{
		if( m_Timer < 0.0f )
		{
			m_GUICamera.clearFlags = CameraClearFlags.SolidColor;
						
		}
		else
		{
			m_GUICamera.clearFlags = CameraClearFlags.Depth;
		}
		
		float lastTimer = m_Timer;
		m_Timer += Time.deltaTime * 0.65f;
		
		// Fires only on the frame the timer crosses each threshold, found by comparing the
		// previous and new values.
		if( lastTimer < 0.1f && m_Timer >= 0.1f )
		{
			SoundFXManager.instance.PlaySound( "LogoClick" );
		}
		
		if( lastTimer < 2.25f && m_Timer >= 2.25f )
		{
			TransitionManager.instance.StartTransition( TransitionManager.eTransitionType.TT_FADEIN, 0.33f );
		}

		// Animation time runs 4.5 times faster than the timer. Up to 1, the background target goes
		// from 0 to 29; from 1 to 1.5 it comes back from 29 to 19. Past 1.5, time is held while
		// fade alpha rises from 0 at 4.0 to 1 near 5.43. For example, timer 0.2 gives time 0.9 and
		// target 26.1.
		float fTime = m_Timer * 4.5f;
		
		
		float fFadeValue = 0.0f;
		if( fTime < 0.0f ) fTime = 0.0f;
		if( fTime > 1.5f )
		{
			fFadeValue = ( fTime - 4.0f ) * 0.7f;
			fFadeValue = Mathf.Clamp( fFadeValue, 0.0f, 1.0f );
			fTime = 1.5f;
		}
		
		(m_FadeBG.GetComponent( typeof( SimpleSprite )) as SimpleSprite).Color = new Color( 0.0f, 0.0f, 0.0f, fFadeValue );
		
		if( fTime <= 1.0f)
		{
			
			m_DestLogoOffset = fTime * 29.0f;
		}
		else
		{
			fTime -= 1.0f;
			fTime *= 2f;
			m_DestLogoOffset = 29f - fTime * 10.0f;
		}
		
		// Eases toward the target, so the background's Z of 30 minus the offset lags behind it.
		Helpers.DeltaTend( ref m_CurLogoOffset, m_DestLogoOffset, 13.0f, Time.deltaTime );
		
		m_LogoBG.transform.localPosition = new Vector3( 0.0f, 0.0f, 30.0f - m_CurLogoOffset );
		
		if( m_Timer > 2.4f )
		{
			SaveManager.instance.SetControllerConfig( SaveManager.instance.GetControllerConfig( ) );
			
			AreaSelectMenuManager.instance.SetPanelActive( true );
		}
	}
}
