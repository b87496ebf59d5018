/*
 * Runs the main menu screen. Bringing the panel in sets up the prestige button, pad navigation and
 * the new-costume marker, then starts a timer-driven intro that scales the logo and slides the
 * button groups into place. Leaving is also animated: most button handlers start the exit
 * transition with a callback, and when the timer passes 1 the panel is hidden and the callback
 * opens the next menu. Most handlers ignore presses while m_bInTransition is set. In prestige
 * mode, Update polls the prestige dialog each frame until one of its buttons is reported.
 */
using UnityEngine;

public class AreaSelectMenuManager : MonoBehaviour 
{
	/// <summary>
	/// Set in Awake so other menus can reach this screen; the last instance to wake is the one
	/// stored.
	/// </summary>
	public static AreaSelectMenuManager instance;
	
	public GameObject m_MainPanelObject;
	public UIPanelManager m_PanelManager;
	public UIScrollList m_ScrollListAreas;
	public GameObject m_pfbAreaListItem;
	public SwirlRotationRipple m_SwirlBG;
	public SpriteSplitMesh m_SwirlBGDistortion;
	public GameObject m_sprNewPrestige;
	public GameObject m_sprNewCostume;
	public GameObject m_grpButtonsTop;
	public GameObject m_grpButtonsBottom;
	public SimpleSprite m_sprLogo;
	public SimpleSprite m_sprLogoWhiteout;
	
	public BTButton m_btnStart;
	public BTButton m_btnPrestige;
	public BTButton m_btnOptions;
	public BTButton m_btnAchievements;
	public BTButton m_btnCostumes;
	public BTButton m_btnDayCharms;
	public BTButton m_btnFullscreen;
	public BTButton m_btnExit;
	
	/// <summary>
	/// Runs from 0 to 1 during a transition. UpdateTransitions advances it at 1.7 per second, so a
	/// transition lasts about 1 / 1.7 ≈ 0.59 seconds.
	/// </summary>
	private float m_TransitionTimer;
	private bool m_bInTransition;
	/// <summary>
	/// 1 for the intro animation, -1 for the exit animation.
	/// </summary>
	private int m_TransitionDir;
	
	public delegate void OnTransitionComplete();
	/// <summary>
	/// Replaced on every exit call, so passing null clears any earlier callback.
	/// </summary>
	private OnTransitionComplete m_TransitionCallbackFunc;
	
	private enum eAreaSelectMode
	{
		MainScreen,
		Prestige
	};
	/// <summary>
	/// Prestige while the prestige dialog is open; Update only polls that dialog in this mode.
	/// </summary>
	private eAreaSelectMode m_CurMode;
	
	/// <summary>
	/// Makes the start-button alert appear at most once per instance.
	/// </summary>
	private bool m_bFreePopupShown;
	
	/// <summary>
	/// Gets pad focus whenever the panel comes in or the prestige dialog is cancelled.
	/// </summary>
	public GameObject m_DefaultButton;
	
	// Use this for initialization
	void Awake () 
	{
		instance = this;
		
		m_CurMode = eAreaSelectMode.MainScreen;
	}
	
	void OnEnable()
	{
	}
	
	void OnDisable()
	{
	}
	
	public void Reset()
	{
		
	}
	
	/// <summary>
	/// Activating brings the panel in at once and starts the intro. Deactivating only starts the
	/// exit animation; UpdateTransitions dismisses the panel later, when the timer passes 1.
	/// </summary>
	public void SetPanelActive(bool bActive, OnTransitionComplete CallbackFunc = null)
	{
		if (bActive)
		{
			m_MainPanelObject.SetActive(true);
			m_PanelManager.BringIn("AreaSelect");
			UIManager.instance.SetPadFocus(m_DefaultButton.GetComponent(typeof(IUIObject)) as IUIObject);
			
			SetupPrestigeButton();
			
			if(SaveManager.instance.HasUnopenedWearableItems())
			{
				m_sprNewCostume.SetActive(true);
			}
			else
			{
				m_sprNewCostume.SetActive(false);
			}
			
			m_bInTransition = true;
			m_TransitionTimer = 0;
			m_TransitionDir = 1;
			
			// Applies the timer-zero pose straight away rather than waiting for the next Update.
			UpdateTransitions(0);
		}
		else
		{
			m_bInTransition = true;
			m_TransitionTimer = 0;
			m_TransitionDir = -1;
			
			m_TransitionCallbackFunc = CallbackFunc;
		}
	}
	
	void OnAlertButtonClickedFreeDemo(string Button)
	{
		// Unsubscribes first so the handler runs once per alert. m_bFreePopupShown is already set,
		// so the retried start press goes on to the transition.
		EtceteraAndroidManager.alertButtonClickedEvent -= OnAlertButtonClickedFreeDemo;
		
		OnStartButtonPressed();
	}
	
	void SetupPrestigeButton()
	{
		bool bPrestigeActive = SaveManager.instance.IsPrestigeActive();
		
		m_sprNewPrestige.SetActive(false);
		// The new marker shows only if prestige is unlocked and no prestige game has been played
		// yet.
		if(bPrestigeActive && SaveManager.instance.m_Stat_NumPrestigeGames <= 0)
		{
			m_sprNewPrestige.SetActive(true);
		}
		
		m_btnPrestige.gameObject.SetActive(bPrestigeActive);
		
		if(bPrestigeActive)
		{
			// With the prestige button shown, start moves up to -29 to make room; without it,
			// start sits at -54.
			m_btnStart.gameObject.transform.localPosition = new Vector3(0.0f, -29.0f);
			
			// Entry 3 of the start button and entry 2 of the other buttons link start to the row
			// around it. With prestige shown they point at the prestige button; otherwise start
			// links straight to options and the others back to start.
			m_btnStart.PadLRUD[3] = m_btnPrestige.gameObject;
			
			m_btnOptions.PadLRUD[2] = m_btnPrestige.gameObject;
			m_btnAchievements.PadLRUD[2] = m_btnPrestige.gameObject;
			m_btnCostumes.PadLRUD[2] = m_btnPrestige.gameObject;
			m_btnDayCharms.PadLRUD[2] = m_btnPrestige.gameObject;
			m_btnFullscreen.PadLRUD[2] = m_btnPrestige.gameObject;
			m_btnExit.PadLRUD[2] = m_btnPrestige.gameObject;
		}
		else
		{
			m_btnStart.gameObject.transform.localPosition = new Vector3(0.0f, -54.0f);
			
			m_btnStart.PadLRUD[3] = m_btnOptions.gameObject;
			
			m_btnOptions.PadLRUD[2] = m_btnStart.gameObject;
			m_btnAchievements.PadLRUD[2] = m_btnStart.gameObject;
			m_btnCostumes.PadLRUD[2] = m_btnStart.gameObject;
			m_btnDayCharms.PadLRUD[2] = m_btnStart.gameObject;
			m_btnFullscreen.PadLRUD[2] = m_btnStart.gameObject;
			m_btnExit.PadLRUD[2] = m_btnStart.gameObject;			
		}
		
		// Fullscreen and exit are hidden in both prestige states, after their navigation links are
		// set.
		m_btnFullscreen.gameObject.SetActive(false);
		m_btnExit.gameObject.SetActive(false);
		
	}
	
	/// <summary>
	/// Rebuilds the scroll list with six entries: five areas whose completion is the mean of their
	/// five stages, and a last micro-level entry with area 0 and zero completion.
	/// </summary>
	void SetupAreaList()
	{
		m_ScrollListAreas.ClearList(true);
		
		for (int i = 0; i < 6; i++)
		{
			UIListItemContainer item = m_ScrollListAreas.CreateItem(m_pfbAreaListItem) as UIListItemContainer;
			bool bActive = item.transform.gameObject.activeInHierarchy;
			// Each new item is activated while it is set up, then put back to its previous active
			// state.
			item.transform.gameObject.SetActive(true);
			
			AreaListItem newItem = item.GetComponent(typeof(AreaListItem)) as AreaListItem;
			if(i == 5)
			{
				newItem.Setup(true, 0, 0.0f, AreaButtonPressed);
			}
			else
			{
				float compVal = 0.0f;
				for(int j=0; j<5; ++j)
				{
					compVal += SaveManager.instance.GetStageCompletion(i, j);
				}
				// Example: stage completions 1, 1, 0.5, 0 and 0 sum to 2.5, and 2.5 / 5 gives 0.5.
				compVal /= 5.0f;
				
				newItem.Setup(false, i, compVal, AreaButtonPressed);
			}
			
			item.transform.gameObject.SetActive(bActive);
		}
	}
	
	/// <summary>
	/// Every entry leads to stage select whatever area is passed. Stage select opens at once, while
	/// this panel's exit animation is still running.
	/// </summary>
	void AreaButtonPressed(bool bIsMicroLevelArea, int Area)
	{
		if(m_bInTransition)
			return;
		
		SetPanelActive(false);
		StageSelectMenuManager.instance.SetPanelActive(true);
	}
	
	void OnStartButtonPressed()
	{
		// The first press shows a one-time alert and returns, unless debug logging is on. The
		// alert's button handler then calls this method again.
		if(!m_bFreePopupShown)
		{
			m_bFreePopupShown = true;
			if(!SaveManager.instance.GetDebugLogging())
			{
				EtceteraAndroidManager.alertButtonClickedEvent += OnAlertButtonClickedFreeDemo;

				EtceteraAndroid.showAlert("Mos Speedrun 2", TextManager.GetText("UG_FE_POPUP"), TextManager.GetText("UG_OK"));
				return;
			}
		}		
		
		
		if(m_bInTransition)
			return;
		
		SoundFXManager.instance.PlaySound("GuiButton");
		
		// Kicks the background distortion with amplitude 20 from timer 0 as the panel starts to
		// leave.
		m_SwirlBGDistortion.SetAmplitude(20.0f);
		m_SwirlBGDistortion.SetTimer(0.0f);
		
		float randx = Random.Range(-0.0f, 0.0f);
		float randy = Random.Range(-0.00f, 0.0f);
		
		m_SwirlBGDistortion.SetCentre(new Vector3(randx, randy));
		
		SetPanelActive(false, new OnTransitionComplete(OnStartButtonPressed_TransitionComplete));
	}
	
	void OnStartButtonPressed_TransitionComplete()
	{
		// Calls SetPanelActive(false) again with no callback. This restarts the exit timer and
		// clears the stored callback before stage select opens.
		SetPanelActive(false);
		StageSelectMenuManager.instance.SetPanelActive(true);
	}
	
	/// <summary>
	/// Does not leave this screen. It opens the prestige dialog on top and switches mode so that
	/// Update waits for the dialog's answer.
	/// </summary>
	void OnPrestigeButtonPressed()
	{
		if(m_bInTransition)
			return;
		
		SoundFXManager.instance.PlaySound("GuiButton");
		
		m_CurMode = eAreaSelectMode.Prestige;
		PrestigeStartMenuManager.instance.SetPanelInfo(-1, -1, false);
		PrestigeStartMenuManager.instance.SetPanelActive(true);
	}
	
	void OnPrestigeButtonPressed_TransitionComplete()
	{
		// Stores area 0, stage 0 as the start level, clears the saved server IDs, marks prestige
		// mode and switches to the game. Update calls this directly, with no exit transition.
		UnityEngine.PlayerPrefs.SetString("LastLevelName", string.Format("Area{0}_Stage{1}", 0, 0));
		UnityEngine.PlayerPrefs.SetInt("CurrentArea", 0);
		UnityEngine.PlayerPrefs.SetInt("CurrentStage", 0);
		UnityEngine.PlayerPrefs.DeleteKey("SelectedServerIDs");

		UnityEngine.PlayerPrefs.SetInt("PrestigeMode", 1);
		ModeSwitcher.instance.SwitchToGame();
	}
	
	void Start () 
	{
	}
	
	void Update ()
	{
		// Runs every frame but does nothing unless m_bInTransition is set.
		UpdateTransitions(Time.deltaTime);
		
		m_SwirlBG.SetColour(new Color(1.0f, 0.5f, 0.2f, 1.0f));
		
		switch(m_CurMode)
		{
			case eAreaSelectMode.MainScreen:
			break;
			case eAreaSelectMode.Prestige:
				if(PrestigeStartMenuManager.instance.WasButtonPressed())
				{
					// Button 0 closes the dialog and returns focus here; any other button starts a
					// prestige game.
					if(PrestigeStartMenuManager.instance.GetButtonPressed() == 0)
					{
						PrestigeStartMenuManager.instance.SetPanelActive(false);
						m_CurMode = eAreaSelectMode.MainScreen;
						UIManager.instance.SetPadFocus(m_DefaultButton.GetComponent(typeof(IUIObject)) as IUIObject);
					}
					else
					{
						PrestigeStartMenuManager.instance.SetPanelActive(false);
						m_sprNewPrestige.SetActive(false);
						
						m_CurMode = eAreaSelectMode.MainScreen;
						OnPrestigeButtonPressed_TransitionComplete();
					}
				}
				break;
		}
	}
	
	/// <summary>
	/// Both directions advance the timer the same way and clamp it to 1, so the last frame draws
	/// the end pose. Only the exit direction dismisses the panel and fires the callback.
	/// </summary>
	private void UpdateTransitions(float fDeltaTime)
	{
		if(m_bInTransition)
		{
			if(m_TransitionDir > 0)
			{
				m_TransitionTimer += fDeltaTime * 1.7f;
				if(m_TransitionTimer > 1.0f)
				{
					m_bInTransition = false;
					m_TransitionTimer = 1.0f;
				}
			}
			else
			{
				m_TransitionTimer += fDeltaTime * 1.7f;
				if(m_TransitionTimer > 1.0f)
				{
					m_bInTransition = false;
					m_TransitionTimer = 1.0f;
					
					m_PanelManager.Dismiss(UIPanelManager.MENU_DIRECTION.eStayInMemoryAndHide);
					// The callback runs after m_bInTransition is cleared, so a callback that calls
					// SetPanelActive starts a fresh transition.
					if(m_TransitionCallbackFunc != null)
					{
						m_TransitionCallbackFunc();
					}
				}
			}
			
			if(m_TransitionDir > 0)
			{
				float fScaleTimer = Mathf.Clamp((m_TransitionTimer * 1.0f), 0.0f, 1.0f);
				// Logo scale eases from 0.6 toward 0.8. At t = 0.5, sin(0.785) ≈ 0.707, which
				// gives 0.6 + 0.141 = 0.741.
				float scale = 0.6f + (Mathf.Sin (fScaleTimer * 1.57f) * 0.2f);
				m_sprLogo.transform.localScale = new Vector3(scale, scale, 1.0f);
				
				// Logo alpha reaches 1 a third of the way through. The whiteout follows sin(pi t),
				// peaking near t = 0.5 and fading by t = 1. It is multiplied by that alpha, so it
				// never shows ahead of the logo.
				float fWhiteoutTimer = Mathf.Clamp((fScaleTimer * 3.0f), 0.0f, 1.0f);
				float fWhiteoutColour = Mathf.Sin (fScaleTimer*3.141f) * 1.0f;
				
				m_sprLogo.SetColor(new Color(1.0f, 1.0f, 1.0f, fWhiteoutTimer));
				m_sprLogoWhiteout.SetColor(new Color(1.0f, 1.0f, 1.0f, fWhiteoutColour*fWhiteoutTimer));
				
				{
					float fButtonTimer = Mathf.Clamp((m_TransitionTimer * 1.0f), 0.0f, 1.0f);
					// The top group sits at 460 minus the spring value and the bottom group at -70
					// plus it, so both reach 0 when SpringFloat returns its end value.
					float val = Helpers.SpringFloat(fButtonTimer, 0.0f, 460.0f, 1.0f);
					m_grpButtonsTop.transform.localPosition = new Vector3(460.0f - val, 0.0f, 0.0f);
					
					float val2 = Helpers.SpringFloat(fButtonTimer, 0.0f, 70.0f, 1.0f);
					m_grpButtonsBottom.transform.localPosition = new Vector3(0.0f, -70.0f + val2, 0.0f);
				}
			}
			else
			{
				float fScaleTimer = Mathf.Clamp((m_TransitionTimer * 1.0f), 0.0f, 1.0f);
				// Exit scale starts at 1 - 0.2 = 0.8, matching the intro's end, and grows toward 1
				// as cos(1.57 t) falls to near 0.
				float scale = 1.0f - (Mathf.Cos (fScaleTimer * 1.57f) * 0.2f);
				m_sprLogo.transform.localScale = new Vector3(scale, scale, 1.0f);
				
				float fWhiteoutTimer = Mathf.Clamp(fScaleTimer, 0.0f, 1.0f);
				
				// The logo fades out linearly, and the whiteout stays hidden during the exit.
				m_sprLogo.SetColor(new Color(1.0f, 1.0f, 1.0f, 1.0f-fWhiteoutTimer));
				m_sprLogoWhiteout.SetColor(new Color(1.0f, 1.0f, 1.0f, 0.0f));
				
				float fButtonTimer = Mathf.Clamp((m_TransitionTimer * 1.0f), 0.0f, 1.0f);
				// The top group slides left by up to 530 and the bottom group down by up to 70.
				float val = Helpers.SpringFloat(fButtonTimer, 0.0f, 530.0f, 1.0f);
				m_grpButtonsTop.transform.localPosition = new Vector3(-val, 0.0f, 0.0f);
				
				float val2 = Helpers.SpringFloat(fButtonTimer, 0.0f, 70.0f, 1.0f);
				m_grpButtonsBottom.transform.localPosition = new Vector3(0.0f, -val2, 0.0f);
				
			}
		}
	}
	
	void OnOptionsButtonPressed()
	{
		if(m_bInTransition)
			return;
		
		SoundFXManager.instance.PlaySound("GuiButton");
		
		SetPanelActive(false, new OnTransitionComplete(OnOptionsButtonPressed_TransitionComplete));
	}
	
	/// <summary>
	/// Same pattern as start: the callback hides this panel again and opens the options menu.
	/// </summary>
	void OnOptionsButtonPressed_TransitionComplete()
	{
		SetPanelActive(false);
		OptionsManager.instance.SetPanelActive(true);
	}
	
	void OnAchievementsButtonPressed()
	{
		// Unlike most handlers, this does not check m_bInTransition and does not leave the screen.
		SoundFXManager.instance.PlaySound("GuiButton");
		
		ServerManager.instance.ShowGCAchievements();
	}

	void OnFullscreenButtonPressed()
	{
		// Toggles fullscreen only when a ResizeManager instance exists; otherwise the press does
		// nothing.
		if(ResizeManager.m_Instance != null)
		{
			ResizeManager.m_Instance.SetFullscreen(!Screen.fullScreen);
		}
	}

	void OnExitButtonPressed()
	{
		Application.Quit();
	}

	void OnCostumesButtonPressed()
	{
		if(m_bInTransition)
			return;
		
		SoundFXManager.instance.PlaySound("GuiButton");
		
		SetPanelActive(false, new OnTransitionComplete(OnCostumesButtonPressed_TransitionComplete));
	}
	
	void OnCostumesButtonPressed_TransitionComplete()
	{
		SetPanelActive(false);
		CostumesManager.instance.SetPanelActive(true);
	}
	
	void OnDayCharmsButtonPressed()
	{
		if(m_bInTransition)
			return;
		
		SoundFXManager.instance.PlaySound("GuiButton");
		
		SetPanelActive(false, new OnTransitionComplete(OnDayCharmsButtonPressed_TransitionComplete));
	}
	
	void OnDayCharmsButtonPressed_TransitionComplete()
	{
		SetPanelActive(false);
		DayCharmsMenuManager.instance.SetPanelActive(true);
	}
}
