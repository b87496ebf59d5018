/*
 * Shows and hides the contact dialog and records a back-button press as button 0, for a caller to
 * poll with WasButtonPressed and GetButtonPressed. The other buttons open an email composer or web
 * views through the Android plugin and leave the pressed state unchanged.
 */
using UnityEngine;

public class ContactUsDialogManager : MonoBehaviour 
{
	public static ContactUsDialogManager instance;

	public GameObject m_MainPanelObject;
	public UIPanelManager m_PanelManager;
	public GameObject m_DefaultButton;

	bool m_bPanelActive;
	
	private bool m_bButtonPressed;
	private int m_ButtonIndex;
	
	// Use this for initialization
	void Awake () 
	{
		instance = this;

		m_bPanelActive = false;

		// Starts with no press recorded, so polling before the dialog is first shown reports
		// nothing.
		Reset ();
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
		if (bActive)
		{
			m_bPanelActive = true;

			m_MainPanelObject.SetActive(true);

			// Clearing the flag on each open means a press from an earlier visit is not read
			// again.
			m_bButtonPressed = false;

			// Pad focus goes to the default button on every open. The panel object is just
			// activated, with no UIPanelManager transition.
			UIManager.instance.SetPadFocus(m_DefaultButton.GetComponent(typeof(IUIObject)) as IUIObject);
		}
		else
		{
			m_MainPanelObject.SetActive(false);
			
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

	// Update is called once per frame
	void Update () 
	{
	}
	
	void OnBackButtonPressed()
	{
		// Only records the press; the caller that polls WasButtonPressed is the one that closes
		// the dialog.
		SoundFXManager.instance.PlaySound("GuiButton");		
		m_bButtonPressed = true;
		m_ButtonIndex = 0;
	}

	void OnReportAProblemButton()
	{
		EtceteraAndroid.showEmailComposer("contact@studio.example", TextManager.GetText("FE_CONTACTUS_EMAIL_HEADER_IOS"), TextManager.GetText("FE_CONTACTUS_EMAIL_TEXT"), false);
	}

	void OnWebsiteButtonPressed()
	{
		EtceteraAndroid.showWebView("http://www.studio.example");
	}

	void OnTwitterButtonPressed()
	{
		EtceteraAndroid.showWebView("http://www.twitter.com/examplestudio");
	}

	void OnFacebookButtonPressed()
	{
		EtceteraAndroid.showWebView("http://www.facebook.com/pages/ExampleStudio/000000000000000");
	}

}
