/*
 * Drives the day-charm menu panel. Opening builds a grid of thirty day items, each toggled to
 * collected or not from SaveManager. Closing slides the top and bottom button groups off, then
 * destroys the items and dismisses the panel. SetPanelActive only starts a transition, and Update
 * advances it each frame through UpdateTransitions. The optional callback given when closing runs
 * once the slide-out ends, which is how the back button returns to the area select panel.
 */
using UnityEngine;
using System.Collections.Generic;

public class DayCharmsMenuManager : MonoBehaviour 
{
  /// <summary>
  /// Set in Awake, so if several instances exist, it refers to the last one to wake.
  /// </summary>
  static public DayCharmsMenuManager instance;
  public GameObject m_MainPanelObject;
  public UIPanelManager m_PanelManager;
  public GameObject m_CharmListObject;
  public GameObject m_pfbDayCharmMenuItem;
  public GameObject m_DefaultButton;
  public GameObject m_grpButtonsTop;
  public GameObject m_grpButtonsBottom;
  /// <summary>
  /// Runs from 0 to 1 over about 0.59 seconds (1 / 1.7) in both directions.
  /// </summary>
  private float m_TransitionTimer;
  private bool m_bInTransition;
  /// <summary>
  /// 1 means sliding in; -1 means sliding out, followed by destruction, dismissal and the callback.
  /// </summary>
  private int m_TransitionDir;
  public delegate void OnTransitionComplete();
  /// <summary>
  /// Stored only when closing, and invoked after the panel is dismissed.
  /// </summary>
  private OnTransitionComplete m_TransitionCallbackFunc;
  private bool m_bPanelActive;
  private List<GameObject> m_CurrentCharmObjects = new List<GameObject>();

  void Awake()
  {
    instance = this;
  }
  
	// Use this for initialization
	void Start () 
  {
	}
	
	// Update is called once per frame
	void Update () 
  {
    UpdateTransitions(Time.deltaTime);
	}
  
  void OnBackButtonPressed()
  {
    // Presses during a transition are ignored, so a second close can't start while one is running.
    if (m_bInTransition)
    {
      return;
    }
    SoundFXManager.instance.PlaySound("GuiButton", 1.0f, true);
    SetPanelActive(false, OnBackButtonPressed_TransitionComplete);  
  }

  void OnBackButtonPressed_TransitionComplete()
  {
    AreaSelectMenuManager.instance.SetPanelActive(true); 
  }

  void UpdateTransitions(float fDeltaTime)
  {
    if (m_bInTransition == false)
    {
      return;
    }
    
    if (m_TransitionDir > 0)
    {
      // At 60 frames per second, each frame adds about 0.028, so the timer passes 1 after roughly
      // 36 frames and is then capped at exactly 1.
      m_TransitionTimer += fDeltaTime * 1.7f;
      if (m_TransitionTimer > 1.0f)
      {
        m_bInTransition = false;
        m_TransitionTimer = 1.0f;
      }
      
      float fTransitionTimer = Mathf.Clamp(m_TransitionTimer * 1.0f, 0.0f, 1.0f);
      float val = Helpers.SpringFloat(fTransitionTimer, 0.0f, 550.0f, 1.0f);
      
      // The top group sits at x = 550 minus the spring value, the same 0 to 550 range used when
      // sliding out.
      m_grpButtonsTop.transform.localPosition = new Vector3(550.0f - val, 0.0f, 0.0f);
      
      
      fTransitionTimer = Mathf.Clamp(m_TransitionTimer * 1.0f, 0.0f, 1.0f);
      val = Helpers.SpringFloat(fTransitionTimer, 0.0f, 80.0f, 1.0f);
      
      // The bottom group is offset down by 80 and raised by the spring value.
      m_grpButtonsBottom.transform.localPosition = new Vector3(0.0f, -80.0f + val, 0.0f);
    }
    else
    {
      m_TransitionTimer += fDeltaTime * 1.7f;
      if (m_TransitionTimer > 1.0f)
      {
        m_bInTransition = false;
        m_TransitionTimer = 1.0f;
        // Items are destroyed before dismissal and before the callback, so a callback that reopens
        // this panel starts from an empty item list.
        DestroyCharmObjects();
        m_PanelManager.Dismiss(UIPanelManager.MENU_DIRECTION.Forwards);
        
        // Callback now we are dismissed
        if (m_TransitionCallbackFunc != null)
        {
          m_TransitionCallbackFunc();
        }
      }      
      
      float fTransitionTimer = Mathf.Clamp(m_TransitionTimer * 1.0f, 0.0f, 1.0f);
      float val = Helpers.SpringFloat(fTransitionTimer, 0.0f, 550.0f, 1.0f);
      
      // Sliding out moves the top group left, to -val, rather than back to the right where it
      // entered.
      m_grpButtonsTop.transform.localPosition = new Vector3(-val, 0.0f, 0.0f);
     
      val = Helpers.SpringFloat(fTransitionTimer, 0.0f, 80.0f, 1.0f);
      
      m_grpButtonsBottom.transform.localPosition = new Vector3(0.0f, -val, 0.0f);
    }
  }

  public void Reset()
  {
    
  }

  public void SetPanelActive(bool bActive, OnTransitionComplete CallbackFunc = null)
  {
    if (bActive == true)
    {
      m_bPanelActive = true;
      m_MainPanelObject.SetActive(true);
      m_PanelManager.BringIn("DayCharms");
      SetupCharmObjects();

      // Gamepad focus goes to the default button as soon as the panel opens.
      UIManager.instance.SetPadFocus(m_DefaultButton.GetComponent(typeof(IUIObject)) as IUIObject);

      m_bInTransition = true;
      m_TransitionTimer = 0.0f;
      m_TransitionDir = 1;   
      
      // A zero-delta update places both groups at their starting positions in this frame instead
      // of one frame later.
      UpdateTransitions(0);
    }
    else
    {
      m_bInTransition = true;
      m_TransitionTimer = 0.0f;
      m_TransitionDir = -1;
      // A later close request replaces this callback, so only the most recent one runs.
      m_TransitionCallbackFunc = CallbackFunc;
    }
  }
  
  void OnEnable()
  {
    if (m_bPanelActive == true)
    {
      Debug.Log("OnEnable DCMM");
    }
  }

  void OnDisable()
  {
    if (m_bPanelActive == true)
    {
      m_bPanelActive = false;
    }
  }

  void OnCloudSaveUpdated()
  {
    Debug.Log("OnCloudSaveUpdated - DayCharmsMenuManager");
    // Just recreate the charm objects
    DestroyCharmObjects();
    SetupCharmObjects();
  }
  
  void DestroyCharmObjects()
  {
    foreach(GameObject GO in m_CurrentCharmObjects)
    {
      Object.Destroy(GO);
    }
    
    m_CurrentCharmObjects.Clear();
  }

  void SetupCharmObjects()
  {
    // Only the list is cleared here, not the objects in it; the open path relies on the previous
    // close having destroyed them.
    m_CurrentCharmObjects.Clear();
    // Converts the 1-based current day to the 0-based index i, so day 1 highlights the first item.
    int CurrentDay = Helpers.GetCurrentDay() - 1;

    for(int i = 0; i < 30; ++i)
    {
      GameObject charmobject = Instantiate(m_pfbDayCharmMenuItem) as GameObject;
      charmobject.transform.parent = m_CharmListObject.transform;
      
      // Lays out ten columns over three rows: for example, i = 23 gives column 3 and row 2, placed
      // at x 105 and y -120.
      float X = i%10;
      float Y = i/10;
      
      charmobject.transform.localPosition = new Vector3(X * 35.0f, -Y * 60.0f, -1.0f);
 
      string DayText = (i+1).ToString();
      
      // The prefab's child 0 must hold the SpriteText and child 1 the toggle button.
      GameObject Child = charmobject.transform.GetChild(0).gameObject;
      SpriteText NumberText = Child.GetComponent(typeof(SpriteText)) as SpriteText;
      NumberText.Text = DayText;
      if (i == CurrentDay)
      {
        NumberText.SetColor(new Color(1.0f, 0.7647059f, 0.37254903f, 1.0f));
        NumberText.gameObject.AddComponent(typeof(TextPulse));
      }
      
      
      m_CurrentCharmObjects.Add(charmobject);
      
      UIStateToggleBtn ToggleButton = charmobject.transform.GetChild(1).gameObject.GetComponent(typeof(UIStateToggleBtn)) as UIStateToggleBtn;
      // Save data is keyed by 1-based day, hence i + 1; toggle state 0 shows uncollected and 1
      // shows collected.
      if (SaveManager.instance.HasCollectedDayCharm(i+1) == false)
      {
        ToggleButton.SetToggleState(0);
      }
      else
      {
        ToggleButton.SetToggleState(1);
      }
    }
  }
}
