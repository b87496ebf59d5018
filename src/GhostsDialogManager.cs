/*
 * Shows the ghost options panel, where four buttons each flip one ghost setting in SaveManager and
 * relabel themselves from TextManager strings. Opening refreshes every label from the current
 * settings and gives pad focus to the default button. A toggle changes SaveManager at once. Only
 * the back button records a press, which a caller polls through WasButtonPressed before closing
 * the panel with SetPanelActive(false).
 */
using UnityEngine;

public class GhostsDialogManager : MonoBehaviour 
{
  static public GhostsDialogManager instance;
  public GameObject m_MainPanelObject;
  public UIPanelManager m_PanelManager;
  public GameObject m_DefaultButton;
  public SpriteText m_RecentGhostsButtonText;
  public SpriteText m_FriendsGhostsButtonText;
  public SpriteText m_BestTimeGhostsButtonText;
  public SpriteText m_PeerGhostsButtonText;

  /// <summary>
  /// Mirrors the last value passed to SetPanelActive.
  /// </summary>
  private bool m_bPanelActive;
  private bool m_bButtonPressed;
  private int m_ButtonIndex;
  
  void Awake()
  {
    instance = this;
    m_bPanelActive = false;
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
      m_bPanelActive = true;
      m_MainPanelObject.SetActive(true);
      // Clears any earlier press, so the caller waits for a new back press.
      m_bButtonPressed = false;

      SetGhostsText();

      UIManager.instance.SetPadFocus(m_DefaultButton.GetComponent(typeof(IUIObject)) as IUIObject);
    }
    else
    {
      m_MainPanelObject.SetActive(false);
      m_bPanelActive = false;
    }
    
    m_bPanelActive = bActive;
  }

  /// <summary>
  /// Each label picks the ON or OFF text key from its matching setting, so the labels reflect the
  /// settings as they stand when this runs.
  /// </summary>
  void SetGhostsText()
  {
    if (SaveManager.instance.RecentGhostsOn == true)
    {
      m_RecentGhostsButtonText.Text = TextManager.GetText("FE_OPTIONS_RECENT_GHOSTS_ON");
    }
    else
    {
      m_RecentGhostsButtonText.Text = TextManager.GetText("FE_OPTIONS_RECENT_GHOSTS_OFF");
    }

    if (SaveManager.instance.FriendsGhostsOn == true)
    {
      m_FriendsGhostsButtonText.Text = TextManager.GetText("FE_OPTIONS_FRIENDS_GHOSTS_ON");
    }
    else
    {
      m_FriendsGhostsButtonText.Text = TextManager.GetText("FE_OPTIONS_FRIENDS_GHOSTS_OFF");
    }

    if (SaveManager.instance.BestTimeGhostsOn == true)
    {
      m_BestTimeGhostsButtonText.Text = TextManager.GetText("FE_OPTIONS_BESTTIME_GHOSTS_ON");
    }
    else
    {
      m_BestTimeGhostsButtonText.Text = TextManager.GetText("FE_OPTIONS_BESTTIME_GHOSTS_OFF");
    }

    if (SaveManager.instance.PeerGhostsOn == true)
    {
      m_PeerGhostsButtonText.Text = TextManager.GetText("FE_OPTIONS_PEERS_GHOSTS_ON");
    }
    else
    {
      m_PeerGhostsButtonText.Text = TextManager.GetText("FE_OPTIONS_PEERS_GHOSTS_OFF");
    }
  }

  public void SetupDialog()
  {
    
  }

  void Start () 
  {
	}
	
	// Update is called once per frame
  void Update () 
  {
	}

  void OnBackButtonPressed()
  {
    SoundFXManager.instance.PlaySound("GuiButton", 1.0f, true);
    m_bButtonPressed = true;      
    // The back button is the only press recorded here, always as index 0.
    m_ButtonIndex = 0;
  }

  void OnRecentGhostsButtonPressed()
  {
    SoundFXManager.instance.PlaySound("GuiButton", 1.0f, true);
    // Flip, then relabel; no press is recorded, so toggling a setting doesn't end the dialog for a
    // caller that polls WasButtonPressed.
    SaveManager.instance.RecentGhostsOn = !SaveManager.instance.RecentGhostsOn;
    SetGhostsText();
  }

  void OnFriendsGhostsButtonPressed()
  {
    SoundFXManager.instance.PlaySound("GuiButton", 1.0f, true);
    SaveManager.instance.FriendsGhostsOn = !SaveManager.instance.FriendsGhostsOn;
    SetGhostsText();
  }

  void OnBestTimeGhostsButtonPressed()
  {
    SoundFXManager.instance.PlaySound("GuiButton", 1.0f, true);
    SaveManager.instance.BestTimeGhostsOn = !SaveManager.instance.BestTimeGhostsOn;
    SetGhostsText();
  }

  void OnPeersGhostsButtonPressed()
  {
    SoundFXManager.instance.PlaySound("GuiButton", 1.0f, true);
    SaveManager.instance.PeerGhostsOn = !SaveManager.instance.PeerGhostsOn;
    SetGhostsText();
  }
}
