/*
 * Shows a reusable one- or two-button dialog and records which button was pressed, for a caller to
 * poll. A caller fills the texts and layout with SetupDialog, opens the panel with
 * SetPanelActive(true), then checks WasButtonPressed and GetButtonPressed. The button handlers
 * only play a sound and set the press state; closing is left to SetPanelActive(false).
 */
using UnityEngine;

public class GenericDialogManager : MonoBehaviour 
{
  public enum eDialogDisplayType { OneButton = 1, TwoButton = 2 };
  static public GenericDialogManager instance;
  public GameObject m_MainPanelObject;
  public UIPanelManager m_PanelManager;
  public GameObject m_DefaultButton;
  public GameObject m_Button1;
  public GameObject m_Button2;
  public SpriteText m_txtButton1;
  public SpriteText m_txtButton2;
  public SpriteText m_txtHeader;
  public SpriteText m_txtBody;
  /// <summary>
  /// Cleared each time the panel opens, so an answer from an earlier dialog isn't read as a new
  /// one.
  /// </summary>
  private bool m_bButtonPressed;
  /// <summary>
  /// Set to 0 by button 1, 1 by button 2 and 2 by the third handler.
  /// </summary>
  private int m_ButtonIndex;
  
  void Awake()
  {
    instance = this;
    Reset();
  }

  public void Reset()
  {
    m_bButtonPressed = false;
    m_ButtonIndex = 0;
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
  }

  void OnDisable()
  {
  }
  
  public void SetPanelActive(bool bActive)
  {
    if (bActive == true)
    {
      m_MainPanelObject.SetActive(true);
      m_bButtonPressed = false;
      
      // Focuses whichever button SetupDialog last chose, so SetupDialog must run before opening.
      UIManager.instance.SetPadFocus(m_DefaultButton.GetComponent(typeof(IUIObject)) as IUIObject);
    }
    else
    {
      m_MainPanelObject.SetActive(false);
    }
  }
 
  public void SetupDialog(int NumButtons, string HeaderText, string BodyText, string Btn1Text = "" ,string Btn2Text = "")
  {
    m_txtHeader.Text = HeaderText;
    m_txtBody.Text = BodyText;
    m_txtButton1.Text = Btn1Text;
    m_txtButton2.Text = Btn2Text;
    
    // Any count other than 1, including 0 or 3, takes the two-button layout.
    if (NumButtons == 1)
    {
      
      m_Button1.SetActive(true);
      m_Button2.SetActive(false);
      
      
      m_Button1.transform.localPosition = new Vector3(0.0f, -95.0f, -1.0f);
      // The hidden second button is also moved to the centre, so both buttons share one position.
      m_Button2.transform.localPosition = new Vector3(0.0f, -95.0f, -1.0f);

      (m_Button1.GetComponent(typeof(UIButton)) as UIButton).PadIsBackButton = true;
      (m_Button2.GetComponent(typeof(UIButton)) as UIButton).PadIsBackButton = false;
      
      // With one button, it is both the default focus and the pad's back action; with two buttons,
      // the second one takes both roles.
      m_DefaultButton = m_Button1; 
    }
    else
    {
      m_Button1.SetActive(true);
      m_Button2.SetActive(true);
      
      // The two buttons sit 75 units either side of the centre at the same height.
      m_Button1.transform.localPosition = new Vector3(-75.0f, -95.0f, -1.0f);
      m_Button2.transform.localPosition = new Vector3(75.0f, -95.0f, -1.0f);

      (m_Button1.GetComponent(typeof(UIButton)) as UIButton).PadIsBackButton = false;
      (m_Button2.GetComponent(typeof(UIButton)) as UIButton).PadIsBackButton = true;
      
      m_DefaultButton = m_Button2;       
    }
  }

  void Start () 
  {
	}
	
	// Update is called once per frame
  void Update () 
  {
	}
 
  void OnButton1ButtonPressed()
  {
    SoundFXManager.instance.PlaySound("GuiButton", 1.0f, true);
    m_bButtonPressed = true;      
    m_ButtonIndex = 0;
  }
  
  void OnButton2ButtonPressed()
  {
    SoundFXManager.instance.PlaySound("GuiButton", 1.0f, true);
    m_bButtonPressed = true; 
    m_ButtonIndex = 1;
  }
  
  void OnButton3ButtonPressed()
  {
    SoundFXManager.instance.PlaySound("GuiButton", 1.0f, true);
    m_bButtonPressed = true; 
    m_ButtonIndex = 2;
  }
}
