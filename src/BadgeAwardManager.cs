/*
 * Holds the badge award panel's state. Showing the panel clears the pressed flag, and the OK
 * button records button 0 for a caller to poll through WasButtonPressed and GetButtonPressed.
 */
using UnityEngine;

public class BadgeAwardManager : MonoBehaviour {
	public static BadgeAwardManager instance;
	public GameObject m_MainPanelObject;
	public UIPanelManager m_PanelManager;
	
	private bool m_bButtonPressed;
	private int m_ButtonIndex;
	// Use this for initialization
	void Awake () 
	{
		instance = this;
	}
	
	/// <summary>
	/// Clears both the flag and the index; opening the panel clears only the flag.
	/// </summary>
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
	
	public void OnOKButtonPressed()
	{
		m_bButtonPressed = true;
		m_ButtonIndex = 0;
	}
	
	public void SetPanelActive(bool bActive)
	{
		if (bActive)
		{
			m_bButtonPressed = false;
			m_MainPanelObject.SetActive(true);
			m_PanelManager.BringIn("BadgeAward");
		}
		else
		{
			m_PanelManager.Dismiss(UIPanelManager.MENU_DIRECTION.eStayInMemoryAndHide);
		}
	}
	
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
