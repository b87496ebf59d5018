// Stand-in for EZ GUI managers (the game's locally modified copy): UIPanelManager, UIManager (input block, pad focus, sound callback), EZScreenPlacement.
using UnityEngine;

public delegate void PlaySoundDelegate(string name, float volume);

// Its panels are its child objects, found by name. One panel is in at a time.
public class UIPanelManager : MonoBehaviour
{
	public enum MENU_DIRECTION
	{
		Forwards,
		Auto,
		CHECK_FOR_AUTO,
		eStayInMemoryAndHide
	}

	private string m_CurPanelName;
	private GameObject m_CurPanel;

	/// <summary>
	/// This stub switches panels at once, activating the child with that name and deactivating the
	/// current one, whereas EZ GUI's UIPanelManager plays the panels' bring-in and dismiss
	/// transitions.
	/// </summary>
	public void BringIn(string panelName)
	{
		GameObject panel = null;
		foreach (Transform child in transform)
		{
			if (child.gameObject.name == panelName)
			{
				panel = child.gameObject;
			}
		}
		if (m_CurPanelName != null && m_CurPanelName != panelName)
		{
			Dismiss(MENU_DIRECTION.Forwards);
		}
		m_CurPanelName = panelName;
		m_CurPanel = panel;
		if (panel != null)
		{
			panel.SetActive(true);
		}
		EngineHost.Print("panel in: " + panelName);
	}

	/// <summary>
	/// The direction argument is ignored in this stub, and no dismiss transition plays.
	/// </summary>
	public void Dismiss(MENU_DIRECTION dir)
	{
		if (m_CurPanelName == null)
		{
			return;
		}
		if (m_CurPanel != null)
		{
			m_CurPanel.SetActive(false);
		}
		EngineHost.Print("panel out: " + m_CurPanelName);
		m_CurPanelName = null;
		m_CurPanel = null;
	}
}

public class UIManager : MonoBehaviour
{
	private static UIManager m_Instance;

	public bool blockInput;
	public bool bPollPad = true;
	public PlaySoundDelegate m_PlaySoundCallback;
	public IUIObject m_PadFocus;
	public int m_PadFocusIndex;

	public static UIManager instance
	{
		get
		{
			if (m_Instance == null)
			{
				GameObject go = new GameObject();
				go.name = "UIManager";
				m_Instance = go.AddComponent<UIManager>();
			}
			return m_Instance;
		}
	}

	void Awake()
	{
		m_Instance = this;
	}

	private static readonly InControl.InputControlType[] PAD_LRUD = { InControl.InputControlType.DPadLeft, InControl.InputControlType.DPadRight, InControl.InputControlType.DPadUp, InControl.InputControlType.DPadDown };

	// The D-pad moves focus from a shown focused button to its neighbour, which then runs its focus method.
	void Update()
	{
		UIButton button = m_PadFocus as UIButton;
		if (!bPollPad || blockInput || button == null || !button.gameObject.activeInHierarchy)
		{
			return;
		}
		for (int i = 0; i < 4; i++)
		{
			GameObject next = button.PadLRUD[i];
			if (next != null && InControl.InputManager.ActiveDevice.GetControl(PAD_LRUD[i]).WasPressed)
			{
				SetPadFocus(next.GetComponent(typeof(IUIObject)) as IUIObject);
				UIButton target = m_PadFocus as UIButton;
				if (target != null && target.scriptWithMethodToInvoke != null)
				{
					target.scriptWithMethodToInvoke.GetType().GetMethod(target.methodToInvokeOnFocus, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).Invoke(target.scriptWithMethodToInvoke, null);
				}
				return;
			}
		}
	}

	public void SetPadFocus(IUIObject obj)
	{
		SetPadFocus(obj, 0);
	}

	public void SetPadFocus(IUIObject obj, int i)
	{
		m_PadFocus = obj;
		m_PadFocusIndex = i;
	}
}

public class EZScreenPlacement : MonoBehaviour
{
}
