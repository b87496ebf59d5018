/*
 * Shows a panel with Defaults, Cancel and Save buttons and records the chosen one for callers to
 * poll. Each press also appends a letter to a static string that persists across openings. On
 * closing, one exact eight-letter sequence passes a fixed value to SaveManager.SetCTM. Any other
 * record of eight or more letters calls SetCTM with 0, and either case clears the record.
 */
using UnityEngine;

public class MoveDPadManager : MonoBehaviour 
{
  static public MoveDPadManager instance;
  public GameObject m_MainPanelObject;
  public UIPanelManager m_PanelManager;
  private bool m_bButtonPressed;
  private int m_ButtonIndex;
  
  /// <summary>
  /// Static, so presses accumulate across instances and openings until a close clears the string.
  /// </summary>
  static private string m_ExitString = "";
  
  void Awake()
  {
    instance = this;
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

  public void OnDefaultsButtonPressed()
  {
    m_ExitString += "D";
    SoundFXManager.instance.PlaySound("GuiButton", 1.0f, true);
    m_bButtonPressed = true;
    // Button indices are 0 for Cancel, 1 for Defaults and 2 for Save.
    m_ButtonIndex = 1;
  }

  public void OnCancelButtonPressed()
  {
    m_ExitString += "C";
    SoundFXManager.instance.PlaySound("GuiButton", 1.0f, true);
    m_bButtonPressed = true;
    m_ButtonIndex = 0;
  }

  public void OnSaveButtonPressed()
  {
    m_ExitString += "S";
    SoundFXManager.instance.PlaySound("GuiButton", 1.0f, true);
    m_bButtonPressed = true;
    m_ButtonIndex = 2;
  }
  
  public void SetPanelActive(bool bActive)
  {
    if (bActive == true)
    {
      // Clears only the pressed flag; m_ButtonIndex keeps its old value until a new press.
      m_bButtonPressed = false;
      m_MainPanelObject.SetActive(true);
      m_PanelManager.BringIn("MoveDPad");
    }
    else
    {
      m_PanelManager.Dismiss(UIPanelManager.MENU_DIRECTION.Forwards);
      
      // Checked before the length test; a match empties the string, so the reset below doesn't
      // also run.
      if (m_ExitString == "DDCDDCSS")
      {
        SaveManager.instance.SetCTM(0x2000);
        m_ExitString = "";
      }      
      
      // If too many keys pressed, then clear
      if (m_ExitString.Length >= 8)
      {
        // For example, "DDCDDCSC" has eight letters but doesn't match, so SetCTM(0) runs and the
        // record starts over.
        SaveManager.instance.SetCTM(0);
        m_ExitString = "";
      }
    }
  }
 
	// Use this for initialization
	void Start () 
  {
	}
	
	// Update is called once per frame
	void Update () 
  {
	}
}
