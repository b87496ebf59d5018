/*
 * Volume dialog: while the panel is active, two sliders write music and effects volume into
 * SaveManager, and changes to the effects slider make Update play a repeating test sound. The
 * confirm button saves and raises a pressed flag with index 0, which other code reads through
 * WasButtonPressed and GetButtonPressed; Reset clears it.
 */
using UnityEngine;

public class VolumesDialogManager : MonoBehaviour
{
	public static VolumesDialogManager instance;

	public GameObject m_MainPanelObject;
	public UIPanelManager m_PanelManager;
	public GameObject m_DefaultButton;
	
	public UISlider m_SliderVolumeMusic;
	public UISlider m_SliderVolumeFX;

	private float m_VolumePingTimer;
	private float m_VolumePingDuration;

	private bool m_bPanelActive;
	private bool m_bButtonPressed;
	private int m_ButtonIndex;

	void Awake ()
	{
		instance = this;
		m_bPanelActive = false;
		Reset();
	}
	
	public void Reset()
	{
		m_bButtonPressed = false;
		m_ButtonIndex = 0;
		m_VolumePingDuration = 0f;
	}
	
	public int GetButtonPressed()
	{
		return m_ButtonIndex;
	}
	
	public bool WasButtonPressed()
	{
		return m_bButtonPressed;
	}
	
	void OnEnable()
	{
		// The sliders are refreshed from the saved volumes only when the component is re-enabled
		// while marked active.
		if ( m_bPanelActive == true )
		{
			Debug.Log("OnEnable VDM");
			m_SliderVolumeMusic.Value = SaveManager.instance.GetVolumeMusic();
			m_SliderVolumeFX.Value = SaveManager.instance.GetVolumeFX();
		}
	}
	
	void OnDisable()
	{
	}

	public void SetPanelActive( bool bActive)
	{
		if ( bActive )
		{
			m_bPanelActive = true;
			m_MainPanelObject.SetActive( true );
			m_bButtonPressed = false;
			m_VolumePingDuration = 0f;
			UIManager.instance.SetPadFocus( m_DefaultButton.GetComponent(typeof(IUIObject)) as IUIObject, -1 );
		}
		else
		{
			m_MainPanelObject.SetActive( false );
			m_bPanelActive = false;
		}
		
		m_bPanelActive = bActive;
	}

	public void SetupDialog()
	{
	}
	
	void Start ()
	{
	}
	
	void Update ()
	{
		
		// The ping timer always runs; a sound plays only while the duration window is open and at
		// least 0.3 seconds have passed since the last ping.
		m_VolumePingTimer += Time.deltaTime;
		
		if ( m_VolumePingDuration > 0f )
		{
			m_VolumePingDuration -= Time.deltaTime;
			if ( m_VolumePingTimer > 0.3f )
			{
					SoundFXManager.instance.PlaySound( "Jump", 1.0f, true );
					m_VolumePingTimer = 0f;
			}
		}
		
	}
	
	void OnSliderVolumeMusic()
	{
		if ( m_bPanelActive == false )
			return;
		
		SaveManager.instance.SetVolumeMusic( m_SliderVolumeMusic.Value );
	}

	
	void OnSliderVolumeFX()
	{
		if ( m_bPanelActive == false )
			return;
		
		SaveManager.instance.SetVolumeFX( m_SliderVolumeFX.Value );
	
		// Coming from idle, the timer is set to 1 so the next Update pings at once. Each later
		// change only extends the window to 0.4 seconds, so dragging the slider gives a ping about
		// every 0.3 seconds.
		if ( m_VolumePingDuration <= 0f )
			m_VolumePingTimer = 1f;
		
		m_VolumePingDuration = 0.4f;
		
	}
	
	void OnButton1ButtonPressed()
	{
		SoundFXManager.instance.PlaySound( "GuiButton", 1.0f, true );

		// Volumes are saved here and nowhere else in this dialog; the slider handlers only update
		// SaveManager's values.
		SaveManager.instance.SaveData(false, SaveManager.eMergeFlags.BestMerge);		// Save volumes so that the next level starts with them

		m_bButtonPressed = true;
		m_ButtonIndex = 0;
		
	}
	
	
	
}
