using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Swipeable stage map with one row of buttons per area. m_CurrentAreaIndex is a float scroll
/// position that eases toward m_DestinationAreaIndex.
/// </summary>
public class StageSelectMenuManager : MonoBehaviour
{
	// Singleton
	public static StageSelectMenuManager instance = null;
	
	/// <summary>
	/// Indexed 0-4 throughout with hard bounds, so fewer elements would throw.
	/// </summary>
	public UIRadioBtn[] m_AreaButtons;						// MUST CONTAIN 5 ELEMENTS!!!
	
	public GameObject m_MainPanelObject;
	public GameObject m_pfbStageButton;
	public UIPanelManager m_PanelManager;
	public GameObject m_DefaultButton;
	public GameObject m_ScrollingAreaList;
	public GameObject[] m_StageButtons;
	public GameObject[] m_StageButtonsGold;
	public GameObject[] m_StagePadlocks;
	public Camera m_GUI2DCamera;
	public BTButton m_BackButton;
	
	public Color[] m_AreaBGColours;
	public SwirlRotationRipple m_SwirlBG;
	
	public GameObject m_sprNewBreadcrumb;

	public SpriteText m_txtTotalBadges;
	public SpriteText m_txtBadgesRequired;
	
	public GameObject m_grpButtonsTop;
	public GameObject m_grpButtonsBottom;
	
	float m_TransitionTimer;
	bool m_bInTransition;
	/// <summary>
	/// Doubles as the unlock flag: while it is set, input handlers ignore presses.
	/// </summary>
	int m_TransitionDir;										// -1 = Back to main, 1 = Coming in.
	OnTransitionComplete m_TransitionCallbackFunc;
	
	float m_CurrentAreaIndex;
	float m_DestinationAreaIndex;
	bool m_bSwiping;
	float m_SwipingStartX;
	float m_SwipingAccel;
	float m_SwipingStartAreaIndex;
	/// <summary>
	/// The last four pointer positions, newest at index 0. Index 3 is about four frames back and is
	/// used for flick speed.
	/// </summary>
	Vector3[] m_LastWorldPos = new Vector3[4];
	
	bool m_bButtonPressed = false;
	
	bool m_bPanelActive;
	
	int m_Area = -1;
	
	void Awake()
	{
		instance = this;
		m_bPanelActive = false;
	}
	
	public void Reset()
	{
		m_bButtonPressed = false;
	}
	
	public bool WasButtonPressed()
	{
		return m_bButtonPressed;
	}
	
	void OnBackButtonPressed()
	{
		if(m_bInTransition == true)
		{
			return;
		}

		SoundFXManager.instance.PlaySound("GuiBackButton");

		// Transition the STAGE SELECT panel out first.
		SetPanelActive(false, OnBackButtonPressed_TransitionComplete);
	}
	
	void OnBackButtonPressed_TransitionComplete()
	{
		// Just to make sure.
		SetPanelActive(false);

		// Position the new "Area Select Panel" where the current one is, and bring it in.
		AreaSelectMenuManager.instance.SetPanelActive(true);
	}
	
	public void OnStageButtonInFocus(int Area, int Stage, bool bDisabled)
	{
		// Focus moving onto another area's button scrolls the map to that area.
		if(Area == GetCurrentArea())
			return;
		
		// Set the Area Tab to the area in focus.
		OnAreaButtonPressed(Area);
	}
	
	public void OnStageButtonServerSelectPressed(int Area, int Stage, bool bDisabled)
	{
		if(bDisabled == true)
			return;
		
		// Player can only select stages visible in the current area selected.
		if(Area != GetCurrentArea())
			return;
		
		m_bButtonPressed = true;
		
		PlayerPrefs.SetString("LastLevelName", string.Format("Area{0}_Stage{1}", Area, Stage));	// Save for loading level after the game is created.
		
		SoundFXManager.instance.PlaySound("GuiButton");
		
		// Transition the STAGE SELECT panel out first.
		SetPanelActive(false, OnStageButtonServerSelectPressed_TransitionComplete);
		
		PlayerPrefs.SetInt("CurrentArea", Area);
		PlayerPrefs.SetInt("CurrentStage", Stage);
	}
	
	void OnStageButtonServerSelectPressed_TransitionComplete()
	{
		// Just to make sure.
		SetPanelActive(false);
		
		// Position the new "Server Select Panel" where the current one is, and bring it in.
		ServerSelectMenuManager.instance.SetPanelActive(true, PlayerPrefs.GetInt("CurrentArea"), PlayerPrefs.GetInt("CurrentStage") );
	}
	
	public void OnStageButtonPressed(int Area, int Stage, bool bDisabled)
	{
		if(bDisabled == true)
			return;
		
		// Player can only select stages visible in the current area selected.
		if(Area != GetCurrentArea())
			return;
		
		// Restricted Debug content.
		if(Area >= 1 && SaveManager.instance.GetDebugLogging() == false)
		{
			EtceteraAndroidManager.alertButtonClickedEvent += OnAlertButtonClickedIAP;
			EtceteraAndroid.showAlert(TextManager.GetText("UG_TITLE"), TextManager.GetText("UG_DESC"), TextManager.GetText("UG_OK"), TextManager.GetText("GAME_PAUSE_MOVEDPAD_CANCEL"));
			
			return;
		}
		
		m_bButtonPressed = true;
		
		PlayerPrefs.SetString("LastLevelName", string.Format("Area{0}_Stage{1}", Area, Stage));	// Save for loading level after the game is created.
		
		SoundFXManager.instance.PlaySound("GuiButton");
		
		PlayerPrefs.SetInt("CurrentArea", Area);
		PlayerPrefs.SetInt("CurrentStage", Stage);
		PlayerPrefs.SetInt("PrestigeMode", 0);
		
		ModeSwitcher.instance.SwitchToGame();
	}
	
	public void SetPanelActive(bool bActive, OnTransitionComplete CallbackFunc = null)
	{
		if(bActive == true)
		{
			// Only the first opening jumps to the last played area. Later openings keep the area
			// the player left.
			if(m_Area == -1)
			{
				m_Area = SaveManager.instance.GetLastPlayedArea();
				m_CurrentAreaIndex = m_DestinationAreaIndex = m_Area;
			}
			
			m_bPanelActive = true;
			m_bButtonPressed = false;
			m_MainPanelObject.SetActive(true);
			
			m_PanelManager.BringIn("StageSelect");
			
			if(m_Area >= 0 && m_Area <= 4)
			{
				m_AreaButtons[m_Area].Value = true;
			}
			
			SetupButtonsAndBadges();
			
			UIManager.instance.SetPadFocus(m_DefaultButton.GetComponent( typeof(IUIObject) ) as IUIObject, -1);

			if((SaveManager.instance.m_Stat_NumPrestigeGames <= 0 && SaveManager.instance.IsPrestigeActive() == true) || SaveManager.instance.HasUnopenedWearableItems())
			{
				m_sprNewBreadcrumb.SetActive(true);
			}
			else
			{
				m_sprNewBreadcrumb.SetActive(false);
			}

			m_bInTransition = true;
			m_TransitionTimer = 0f;
			m_TransitionDir = 1;

			// Applies frame zero now so the button groups begin off screen.
			UpdateTransitions(0f);		// HACK - 1 frame delay in moving panels causes layouts to be off.
		}
		else
		{
            // Dismiss off screen.
            m_bInTransition = true;
            m_TransitionTimer = 0f;
            m_TransitionDir = -1;
            // Only the outgoing transition fires the callback. It runs in UpdateTransitions once
            // the timer passes 1.
            m_TransitionCallbackFunc = CallbackFunc;
		}
	}
	
	void SetupButtonsAndBadges()
	{
		int TotalBadges = SaveManager.instance.GetTotalBadges();
		
		string NewBadgesText = TextManager.GetText("FE_STAGESELECT_BADGECOUNT");
		NewBadgesText = NewBadgesText.Replace("(BadgeCount)", TotalBadges.ToString());

		m_txtTotalBadges.Text = NewBadgesText;
		m_txtBadgesRequired.Text = string.Empty;
		
		// Shows the requirement for the first area not yet unlocked by badges. CurArea + 1 + 1
		// turns the index into a one-based area number.
		for(int CurArea = 0; CurArea < PersistentGameData.NUM_AREAS - 1; CurArea++)
		{
			int BadgesNeeded = SaveManager.instance.GetBadgesRequired(CurArea + 1);
			if(TotalBadges < BadgesNeeded)
			{
				NewBadgesText = TextManager.GetText("FE_STAGESELECT_BADGES_TO_UNLOCK");
				NewBadgesText = NewBadgesText.Replace("(Badges)", BadgesNeeded.ToString());
				NewBadgesText = NewBadgesText.Replace("(Area)", (CurArea + 1 + 1).ToString());

				m_txtBadgesRequired.Text = NewBadgesText;
				
				break;
			}
		}
		
		DayCharmItemData DayCharmInfo = DayCharmManager.GetDayCharmInfo(Helpers.GetCurrentDay());

		// Setup stage buttons.
		for(int CurArea = 0; CurArea < PersistentGameData.NUM_AREAS; CurArea++)
		{
			GameObject AreaButtons = m_StageButtons[CurArea];

			// Buttons
			int BadgesNeeded = SaveManager.instance.GetBadgesRequired(CurArea);
			int BadgesAcquired = SaveManager.instance.GetBadgesAcquired(CurArea);

			bool bDisabled = false;
			if(TotalBadges < BadgesNeeded)
			{
				bDisabled = true;
			}
			// An area also stays locked until every stage of the previous area is completed.
			if(CurArea > 0 && SaveManager.instance.GetNumStagesCompleted(CurArea - 1) < PersistentGameData.NUM_STAGES_PER_AREA)
			{
				bDisabled = true;
			}
			m_StagePadlocks[CurArea].SetActive(bDisabled);
			
			// The gold button shows at 24 or more badges acquired in that area.
			if(BadgesAcquired >= 24)
			{
				(m_StageButtons[CurArea].GetComponent(typeof(MeshRenderer)) as MeshRenderer).enabled = false;
				(m_StageButtonsGold[CurArea].GetComponent(typeof(MeshRenderer)) as MeshRenderer).enabled = true;
			}
			else
			{
				(m_StageButtons[CurArea].GetComponent(typeof(MeshRenderer)) as MeshRenderer).enabled = true;
				(m_StageButtonsGold[CurArea].GetComponent(typeof(MeshRenderer)) as MeshRenderer).enabled = false;
			}

			int CurStage = 0;
			
			bool bFirstUnCompletedStage = false;
			
			foreach(StageButton Button in AreaButtons.GetComponentsInChildren<StageButton>())
			{
				// Setup Space
				Vector3 NewPos = Button.transform.localPosition;
				
				if(bDisabled == true)
				{
					// Locked areas push their buttons back in Z, behind the padlock.
					NewPos.z = 10f;
				}
				else
				{
					NewPos.z = -10f;
				}
				
				Button.transform.localPosition = NewPos;
				
				// Stage Buttons
				float BestTime = 999f;
				bool bBadgeFastestTime = false;
				bool bBadgeAllCoins = false;
				bool bBadgeSkull = false;
				bool bBadgeCompleted = false;
				SaveManager.instance.GetStageBadges(CurArea, CurStage, ref bBadgeFastestTime, ref bBadgeAllCoins, ref bBadgeSkull, ref bBadgeCompleted);
				
				BestTime = SaveManager.instance.GetStageFastestTime(CurArea, CurStage);
				
				bool bHasNewDay = false;
				
				if(DayCharmInfo != null && DayCharmInfo.m_Area == CurArea && DayCharmInfo.m_Stage == CurStage && SaveManager.instance.HasCollectedDayCharm(DayCharmInfo.m_Day) == false)
				{
					bHasNewDay = true;
				}
				
				Button.Setup(CurArea, CurStage, BestTime, bBadgeFastestTime, bBadgeAllCoins, bBadgeSkull, bBadgeCompleted,
						new StageButton.StageSelected(OnStageButtonPressed), new StageButton.StageSelected(OnStageButtonInFocus), new StageButton.StageSelected(OnStageButtonServerSelectPressed),
						false, bFirstUnCompletedStage, bHasNewDay);

				// Every stage after the first stage without a completed badge is passed true for
				// bFirstUnCompletedStage.
				if(bBadgeCompleted == false)
				{
					bFirstUnCompletedStage = true;
				}

				CurStage++;
			}
		}

		// Setup DPADS
		AddButtonLinks();
	}
	
	int GetCurrentArea()
	{
		// Rounds the scroll position to the nearest area and clamps it to 0..NUM_AREAS-1. The
		// upper bound is applied from 4 and up.
		int CurrentArea = (int)(m_CurrentAreaIndex + 0.5f);	// Round
		if(CurrentArea >= 4)
			CurrentArea = PersistentGameData.NUM_AREAS - 1;
		if(CurrentArea < 0)
			CurrentArea = 0;
		
		return CurrentArea;
	}

	// Use this for initialization
	void Start ()
	{
	}
	
	void OnEnable()
	{
		if(m_bPanelActive == true)
		{
			// Update node state.
			SetupButtonsAndBadges();
			
			SetHighlightedStage();
			
			// If focus is in this area, reset it to the default button
			if ( m_DefaultButton != null )
			{
				UIManager.instance.SetPadFocus(m_DefaultButton.GetComponent( typeof(IUIObject) ) as IUIObject, -1);
			}
		}
	}

	void OnDisable()
	{
	}

	void OnAlertButtonClickedIAP(string Button)
	{
		EtceteraAndroidManager.alertButtonClickedEvent -= OnAlertButtonClickedIAP;
		
		// The cancel button is recognised by comparing its localized label.
		if(Button == TextManager.GetText("GAME_PAUSE_MOVEDPAD_CANCEL"))
		{
			// Nope
		}
		else
		{
			IAPManager.DelegatePurchaseCompleted = PurchaseEventComplete;
			IAPManager.instance.PurchaseProduct("debuglogging");
		}
	}
	
	void PurchaseEventComplete(bool bSuccess, IAPItem PurchasedItem, eIAPReturnCode ErrorCode)
	{
		// The callback is cleared first, so a later purchase does not land here.
		IAPManager.DelegatePurchaseCompleted = null;
		
		if(bSuccess == true)
		{
			SaveManager.instance.SetDebugLogging(true);
			SaveManager.instance.SaveData();
			EtceteraAndroid.showAlert(TextManager.GetText("UG_SUCCESS"), TextManager.GetText("UG_SUCCESS_DESC"), TextManager.GetText("UG_OK"));
		}
		else
		{
			// A user cancel stays silent. Other failures show an alert.
			if(ErrorCode != eIAPReturnCode.CANCELLED)
			{
				EtceteraAndroid.showAlert(TextManager.GetText("UG_FAILURE"), TextManager.GetText("UG_FAILURE_DESC"), TextManager.GetText("UG_OK"));
			}
		}
	}
	
	void OnCloudSaveUpdated()
	{
		Debug.Log("OnCloudSaveUpdated - StageSelectMenuManager");
		
		// This can occur while the Stage Select Menu is active.
		if(m_bPanelActive == true)
		{
			// Update node state.
			SetupButtonsAndBadges();
		}
	}
	
	/// <summary>
	/// Wires gamepad neighbours on a grid of two rows of three per area (stages 0-2 on top, 3-5
	/// below). Left and right cross into adjacent areas. Index maths needs the children in stage
	/// order with exactly NUM_STAGES_PER_AREA each.
	/// </summary>
	void AddButtonLinks()
	{
		// Store for faster access
		List<StageButton> CurrentStageButtons = new List<StageButton>();
		
		for(int CurArea = 0; CurArea < PersistentGameData.NUM_AREAS; CurArea++)
		{
			GameObject AreaButtons = m_StageButtons[CurArea];
			foreach(StageButton Button in AreaButtons.GetComponentsInChildren<StageButton>())
			{
				CurrentStageButtons.Add(Button);
			}
		}
		
		// Handle DPAD for 3D stage buttons.
		for(int CurArea = 0; CurArea < PersistentGameData.NUM_AREAS; CurArea++)
		{
			for(int CurStage = 0; CurStage < PersistentGameData.NUM_STAGES_PER_AREA; CurStage++)
			{
				int DestArea = 0;
				int DestStage = 0;
				
				// LEFT
				if(CurStage == 0)
				{
					DestArea = CurArea - 1;
					DestStage = 2;
				}
				else if(CurStage == 3)
				{
					DestArea = CurArea - 1;
					DestStage = 5;
				}
				else
				{
					DestArea = CurArea;
					DestStage = CurStage - 1;
				}
				SetStageDPAD(CurrentStageButtons, 0 /* LEFT */, CurArea, CurStage, DestArea, DestStage);
				
				// RIGHT
				if(CurStage == 2)
				{
					DestArea = CurArea + 1;
					DestStage = 0;
				}
				else if(CurStage == 5)
				{
					DestArea = CurArea + 1;
					DestStage = 3;
				}
				else
				{
					DestArea = CurArea;
					DestStage = CurStage + 1;
				}
				SetStageDPAD(CurrentStageButtons, 1 /* RIGHT */, CurArea, CurStage, DestArea, DestStage);
				
				// UP
				if(CurStage > 2)
				{
					DestArea = CurArea;
					DestStage = CurStage - 3;
				}
				else
				{
					DestArea = CurArea;
					// The top row points up to itself.
					DestStage = CurStage;
				}
				SetStageDPAD(CurrentStageButtons, 2 /* UP */, CurArea, CurStage, DestArea, DestStage);
				
				// DOWN
				if(CurStage < 3)
				{
					DestArea = CurArea;
					DestStage = CurStage + 3;
				}
				else
				{
					DestArea = CurArea;
					// 9999 is a sentinel that SetStageDPAD turns into a link to the Back button.
					DestStage = 9999;
				}
				SetStageDPAD(CurrentStageButtons, 3 /* DOWN */, CurArea, CurStage, DestArea, DestStage);
			}
		}

		// Set last played stage as focused when menu opens.
		SetHighlightedStage();
	}
	
	void SetHighlightedStage()
	{
		// Store for faster access
		List<StageButton> CurrentStageButtons = new List<StageButton>();
		
		for(int CurArea = 0; CurArea < PersistentGameData.NUM_AREAS; CurArea++)
		{
			GameObject AreaButtons = m_StageButtons[CurArea];
			foreach(StageButton Button in AreaButtons.GetComponentsInChildren<StageButton>())
			{
				CurrentStageButtons.Add(Button);
			}
		}
		
		// Set last played stage as focused when menu opens.
		int LastPlayedArea = SaveManager.instance.GetLastPlayedArea();
		int LastPlayedStage = SaveManager.instance.GetLastPlayedStage();
		LastPlayedArea = Mathf.Clamp(LastPlayedArea, 0, PersistentGameData.NUM_AREAS - 1);
		LastPlayedStage = Mathf.Clamp(LastPlayedStage, 0, PersistentGameData.NUM_STAGES_PER_AREA - 1);
		
		// HACK torn between DOWN to Back button, or START button tap made blue if not in play mode.
		m_BackButton.PadLRUD[2] = CurrentStageButtons[LastPlayedArea * PersistentGameData.NUM_STAGES_PER_AREA + LastPlayedStage].GetUIButton().gameObject;
		m_DefaultButton = m_BackButton.PadLRUD[2];
	}
	
	void SetStageDPAD(List<StageButton> CurrentStageButtons, int Dir, int SetupArea, int SetupStage, int DestArea, int DestStage)
	{
		StageButton SetupButton = CurrentStageButtons[SetupArea * PersistentGameData.NUM_STAGES_PER_AREA + SetupStage];
		
		if(DestStage == 9999)	// Special invalid stage.
		{
			SetupButton.GetUIButton().PadLRUD[Dir] = m_BackButton.gameObject;
		}
		else if(DestArea < 0 || DestArea > PersistentGameData.NUM_AREAS - 1)
		{
			// Moving past the first or last area gives no neighbour.
			SetupButton.GetUIButton().PadLRUD[Dir] = null;
		}
		else
		{
			StageButton DestButton = CurrentStageButtons[DestArea * PersistentGameData.NUM_STAGES_PER_AREA + DestStage];

			// HACK - Player can die on the first stage of an area, so the player can get stuck in the final stage of an area unable to exit.
			// This code is meant to ignore that stage (don't move down to the next area).
			if(DestButton.IsDisabled() == true && DestArea > SetupArea && SetupStage == PersistentGameData.NUM_STAGES_PER_AREA-1)
			{
				DestStage = 0;
				DestButton = CurrentStageButtons[DestArea * PersistentGameData.NUM_STAGES_PER_AREA + DestStage];
			}
			
			bool bAreaLocked = false;
			
			if(m_StagePadlocks[DestArea].activeInHierarchy == true)
			{
				bAreaLocked = true;
			}
			
			// Disabled or not available
			if(DestButton.IsDisabled() == true || bAreaLocked == true)
			{
				// If stage is locked, always go back to the 'Back' button.
				if(Dir == 2 || Dir == 3)
				{
					SetupButton.GetUIButton().PadLRUD[Dir] = m_BackButton.gameObject;
				}
				else
				{
					SetupButton.GetUIButton().PadLRUD[Dir] = null;
				}
			}
			else
			{
				SetupButton.GetUIButton().PadLRUD[Dir] = DestButton.GetUIButton().gameObject;
			}
		}
	}
	
	void OnAreaButtonPressed(int AreaIdx)
	{
		m_Area = AreaIdx;

		// Set the visible area matching the index chosen.
		m_DestinationAreaIndex = AreaIdx;
		
		if(m_Area >= 0 && m_Area <= 4)
		{
			m_AreaButtons[m_Area].Value = true;
		}
	}
	
	// Update is called once per frame
	void Update ()
	{
		UpdateTransitions(Time.deltaTime);
		
		// Scroll area list
		Vector3 AreaPos = new Vector3(-m_CurrentAreaIndex * 400f, 0f, 0f);
		m_ScrollingAreaList.transform.localPosition = AreaPos;
		
		if(m_bSwiping == true)
		{
			Vector3 MouseWorldPos = m_GUI2DCamera.ScreenToWorldPoint(Input.mousePosition);
			
			float DeltaFromSwipedStart = MouseWorldPos.x - m_SwipingStartX;
			
			// Iterate previous mouse positions.
			m_SwipingAccel = (MouseWorldPos - m_LastWorldPos[3]).x;
			for(int i = 3; i > 0; i--)
			{
				// Latest entry at the end of the array.
				m_LastWorldPos[i] = m_LastWorldPos[i - 1];
			}
			m_LastWorldPos[0] = MouseWorldPos;
			
			// 400 units of drag equals one area (1/400 = 0.0025). Dragging left increases the
			// index.
			m_DestinationAreaIndex = m_SwipingStartAreaIndex - (DeltaFromSwipedStart * 0.0025f);
			
			// Clamping
			float MinValue = 0f;
			float MaxValue = 4f;
			
			// Allows 0.4 areas of overscroll at each end while dragging.
			MinValue -= 0.4f;
			MaxValue += 0.4f;
			
			if(m_DestinationAreaIndex < MinValue)
				m_DestinationAreaIndex = MinValue;
			if(m_DestinationAreaIndex > MaxValue)
				m_DestinationAreaIndex = MaxValue;
			
			
			// Button lifted
			if(Input.GetMouseButtonUp(0) == true)
			{
				m_bSwiping = false;

				m_SwipingAccel = Mathf.Clamp(m_SwipingAccel, -12f, 12f);
				
				// Check distance from origin
				bool bAccelInFlickDir = true;
				if(Mathf.Abs(DeltaFromSwipedStart) < 28f)
				{
					bAccelInFlickDir = false;
				}
				
				// A release counts as a flick only after at least 28 units of drag and at least 7
				// units of movement over the last frames. Otherwise it snaps to the nearest area.
				if(Mathf.Abs(m_SwipingAccel) < 7f || bAccelInFlickDir == false)
				{
					m_DestinationAreaIndex = (int)(m_DestinationAreaIndex + 0.5f);
					m_SwipingAccel = 0;
				}
				else
				{
					// Flick
					if(m_SwipingAccel < 0)
					{
						m_DestinationAreaIndex = (int)(m_DestinationAreaIndex + 1f);
					}
					else
					{
						// Truncation toward zero makes -0.4 + 1 become 0 and keeps the lower edge
						// at area 0.
						m_DestinationAreaIndex = (int)(m_DestinationAreaIndex - 0.5f);
					}

					// Clamping
					if(m_DestinationAreaIndex < MinValue)
						m_DestinationAreaIndex = MinValue;
					// Flicks never go past area 4, which is MaxValue minus the overscroll.
					if(m_DestinationAreaIndex >= MaxValue - 0.4f)
						m_DestinationAreaIndex = MaxValue - 0.4f;
					
					m_SwipingAccel = 0f;
				}
			}
		}
		else
		{
			// Clear out old positions
			Vector3 MouseWorldPos = m_GUI2DCamera.ScreenToWorldPoint(Input.mousePosition);
			for(int i = 3; i >= 0; i--)
			{
				m_LastWorldPos[i] = MouseWorldPos;
			}
			
			// Button pressed
			m_SwipingStartX = MouseWorldPos.x;
			m_SwipingStartAreaIndex = m_DestinationAreaIndex;
			
			// Swipes begin only in the band y = -85..85 of the 2D GUI camera.
			if((Input.GetMouseButtonDown(0) == true) && MouseWorldPos.y > -85f && MouseWorldPos.y < 85f)
			{
				m_bSwiping = true;
				m_SwipingAccel = 0f;
			}
		}
		
		// Smoothly Scroll in the direction of destination Area Index
		Helpers.DeltaTend(ref m_CurrentAreaIndex, m_DestinationAreaIndex, 7.5f, Time.deltaTime);
		
		// Update Radio Button visibility.
		int CurArea = GetCurrentArea();
		if(CurArea >= 0 && CurArea <= 4)
		{
			m_AreaButtons[CurArea].Value = true;
		}
		
		// Update Background colour.
		if(CurArea >= 0 && CurArea <= 4 && m_bPanelActive == true)
		{
			m_SwirlBG.SetColour(m_AreaBGColours[CurArea]);
		}
	}
	
	void UpdateTransitions(float fDeltaTime)
	{
		// Wait for transitions to finish.
		if(m_bInTransition == true)
		{
			if(m_TransitionDir > 0)
			{
				// Transition MENU in
				m_TransitionTimer += fDeltaTime * 1.7f;
				if(m_TransitionTimer > 1f)
				{
					m_bInTransition = false;
					m_TransitionTimer = 1f;
				}
				
				// The top group starts halfway through, so it moves twice as fast and lands at the
				// same time.
				float ClampedTimer = Mathf.Clamp((m_TransitionTimer - 0.5f) * 2f, 0f, 1f);			// Lag behind next spring by 0.5f seconds.
				
				float YMove = Helpers.SpringFloat(ClampedTimer, 0f, 460f, 1f);
				
				m_grpButtonsTop.transform.localPosition = new Vector3(460f - YMove, 0f, 0f);
				
				float ClampedTimerB = Mathf.Clamp((m_TransitionTimer * 1f), 0f, 1f);
				float YMoveB = Helpers.SpringFloat(ClampedTimerB, 0f, 250f, 1f);
				
				m_grpButtonsBottom.transform.localPosition = new Vector3(0f, -250f + YMoveB, 0f);
			}
			else
			{
				// Transition MENU out
				m_TransitionTimer += fDeltaTime * 1.7f;
				if(m_TransitionTimer > 1f)
				{
					m_bInTransition = false;
					m_TransitionTimer = 1f;

					// Move off screen.
					m_PanelManager.Dismiss(UIPanelManager.MENU_DIRECTION.Auto);
					m_bPanelActive = false;
					
					// Callback
					if(m_TransitionCallbackFunc != null)
					{
						// Runs after m_bPanelActive is cleared, so a callback may reopen this or
						// another panel.
						m_TransitionCallbackFunc();
					}
				}
				
				float ClampedTimer = Mathf.Clamp((m_TransitionTimer) * 1f, 0f, 1f);
				
				float YMove = Helpers.SpringFloat(ClampedTimer, 0f, 460f, 1f);
				
				m_grpButtonsTop.transform.localPosition = new Vector3(-YMove, 0f, 0f);
				
				float YMoveB = Helpers.SpringFloat(ClampedTimer, 0f, 250f, 1f);
				
				m_grpButtonsBottom.transform.localPosition = new Vector3(0f, -YMoveB, 0f);
			}
		}
	}
	
	public delegate void OnTransitionComplete();
}
