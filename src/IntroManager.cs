/*
 * Plays the intro. Six logo sprites drop in on springs one after another, a "presents" text fades
 * in and out, then the logos turn edge-on and hide before the area select panel opens. Update
 * drives all of this from a timer advancing 4.23 units per second. A jump/select or mouse press
 * instead starts a master fade that ends the intro early. m_bActive gates Update, so the hand-off
 * to area select happens once.
 */
using UnityEngine;

public class IntroManager : MonoBehaviour 
{
  static public IntroManager instance;
  public GameObject m_MainPanelObject;
  public UIPanelManager m_PanelManager;
  public GameObject[] m_LogoSprites;
  public Material m_LogoMaterial;
  public SpriteText m_txtPresents;
  /// <summary>
  /// One spring per logo sprite; m_LogoSprites must hold at least six entries.
  /// </summary>
  private Spring[] m_LogoSprings = new Spring[6];
  private float m_Timer;
  private float m_MasterFade;
  private bool m_bFadeOutActive;
  private bool m_bActive;
      
  void Awake()
  {
    instance = this;
    m_bActive = false;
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

  public void SetPanelActive(bool bActive)
  {
    if (bActive == true)
    {
      for(int i = 0; i < 6; ++i)
      {
        m_LogoSprings[i] = new Spring();
        m_LogoSprings[i].SetConstants(2.0f, 0.5f, 30.0f);
        // Each spring starts at 300 and targets 0, which with the +30 offset below brings each
        // sprite to rest at y = 30.
        m_LogoSprings[i].SetCurrent(300.0f, true);
        m_LogoSprings[i].SetTarget(0.0f);
        m_LogoSprings[i].Damping = 75.0f;
        
        m_LogoSprites[i].SetActive(true);
      }
      
      // Starting at -1 staggers the drops: spring i only updates once the timer exceeds i, so
      // sprite 0 starts after about 0.24 seconds and each later sprite follows about 0.24 seconds
      // after the previous one.
      m_Timer = -1.0f;
      m_MasterFade = 1.0f;
      m_bFadeOutActive = false;
      m_bActive = true;
      
      m_MainPanelObject.SetActive(true);
      m_PanelManager.BringIn("Intro");
      // One immediate update places the sprites before the first rendered frame.
      Update();
    }
    else
    {
      m_PanelManager.Dismiss(UIPanelManager.MENU_DIRECTION.Forwards);
    }
  }
 
  void Start () 
  {
	}
	
	// Update is called once per frame
	void Update () 
  {
    if (m_bActive == false)
    {
      return;
    }
    
    if (m_bFadeOutActive == false)
    {
      // Check for input to start the fade out
      bool bDoFadeout = false;
      if (playarea.instance.GetPadJumpSelectPressed(true) == true)
      {
        bDoFadeout = true;
      }
      
      if (playarea.instance.GetMouseDownStatus() == true)
      {
        bDoFadeout = true;
      }
      
      if (bDoFadeout)
      {
        m_bFadeOutActive = true;
      }
    }
    else
    {
      // The fade drops by 2 per second from 1 and ends below -0.2, about 0.6 seconds after input;
      // the colour uses a clamped value, so the last 0.1 seconds stay fully transparent.
      m_MasterFade -= Time.deltaTime * 2.0f;
      if (m_MasterFade < -0.2f)
      {
        m_bActive = false;
        AreaSelectMenuManager.instance.SetPanelActive(true);
        return;
      }
    }
    
    m_Timer += Time.deltaTime * 4.23f;
    
    for(int i = 0; i < 6; ++i)
    {
      if (i < m_Timer)
      {
        m_LogoSprings[i].Update();
      }
      
      float Target = m_LogoSprings[i].GetCurrent();
      // Even-indexed sprites are mirrored, so they come in from -300 while odd ones come from
      // +300.
      if ((i & 1) == 0)
      {
        Target = -Target;
      }
      
      Vector3 LocalPos = m_LogoSprites[i].transform.localPosition;
      LocalPos.y = Target + 30.0f;
      m_LogoSprites[i].transform.localPosition = LocalPos;
    }
    
    if (m_Timer > 14.5f)
    {
      for(int i = 0; i < 6; ++i)
      {
        // Turning starts at timer 14.5 and is staggered by 0.3 per sprite at 130 degrees per unit;
        // for example, sprite 2 at timer 15.5 turns (1 - 0.6) * 130 = 52 degrees.
        float LocalTimer = m_Timer - 14.5f;
        LocalTimer -= i * 0.3f;
        LocalTimer *= 130.0f;
        LocalTimer = Mathf.Clamp(LocalTimer, 0.0f, 90.0f);
        
        m_LogoSprites[i].transform.eulerAngles = new Vector3(0.0f, LocalTimer, 0.0f);
        
        // A sprite is hidden once it is nearly edge-on at 90 degrees.
        if (LocalTimer > 89.4f)
        {
          m_LogoSprites[i].SetActive(false);
        }
      }
    }
    
    float PresentsFade = 0.0f;
    // The presents text ramps from 0 to 1 between timer 8 and 10, stays full until 15, then fades
    // out by 17.
    if (m_Timer > 8.0f)
    {
      if (m_Timer < 10.0f)
      {
        PresentsFade = m_Timer - 8.0f;
        PresentsFade /= 2.0f;
      }
      else if (m_Timer > 15.0f)
      {
        PresentsFade = m_Timer - 15.0f;
        PresentsFade /= 2.0f;
        PresentsFade = Mathf.Clamp(PresentsFade, 0.0f, 1.0f);
        PresentsFade = 1.0f - PresentsFade;
      }
      else
      {
        PresentsFade = 1.0f;
      }
    }
      
    float fFade = Mathf.Clamp(m_MasterFade, 0.0f, 1.0f);
  
    m_txtPresents.Color = new Color(1.0f, 1.0f, 1.0f, PresentsFade * fFade);
    m_LogoMaterial.color = new Color(1.0f, 1.0f, 1.0f, fFade);
    
    // Timer 20 comes about 5 seconds after opening, since the timer starts at -1 and grows 4.23
    // per second.
    if (m_Timer > 20.0f)
    {
      m_bActive = false;
      AreaSelectMenuManager.instance.SetPanelActive(true);
    }
	}
}
