using UnityEngine;
using InControl;

/// <summary>
/// The input singleton read by the front end, the game and the mini-games. It is not a
/// MonoBehaviour: the active scene manager samples it once a frame through Update, and the
/// queries then read that frame's state. "Pad" input is the configured keyboard key or gamepad
/// control of each action; the mouse stands in for touch.
/// </summary>
public class playarea
{
	private static playarea m_Instance;

	/// <summary>
	/// Singleton instance, created on first access.
	/// </summary>
	public static playarea instance
	{
		get
		{
			if (m_Instance == null)
			{
				m_Instance = new playarea();
			}
			return m_Instance;
		}
	}

	// Slots of the key and pad arrays, in SaveManager's default order (left, right, up, down,
	// jump, pause). ControllerConfigManager fills them in ControllerConfigButtons order 0..5.
	private const int SLOT_LEFT = 0;
	private const int SLOT_RIGHT = 1;
	private const int SLOT_UP = 2;
	private const int SLOT_DOWN = 3;
	private const int SLOT_JUMPSELECT = 4;
	private const int SLOT_PAUSEBACK = 5;
	private const int NUM_SLOTS = 6;

	// Set by SaveManager (on load, SetControllerConfig and UpdateControllerConfig). Until then
	// these are SaveManager's defaults.
	public eControllerConfig m_CurControllerConfig = eControllerConfig.KeyboardInverted;
	public KeyCode[] m_ControllerConfigKey = new KeyCode[] { KeyCode.LeftArrow, KeyCode.RightArrow, KeyCode.UpArrow, KeyCode.DownArrow, KeyCode.Space, KeyCode.Escape };
	public InputControlType[] m_ControllerConfigPad = new InputControlType[] { InputControlType.DPadLeft, InputControlType.DPadRight, InputControlType.DPadUp, InputControlType.DPadDown, InputControlType.Action1, InputControlType.Start };

	private Camera m_Camera;
	private int m_LastUpdateFrame = -1;

	private bool[] m_bHeld = new bool[NUM_SLOTS];
	private bool[] m_bPressed = new bool[NUM_SLOTS];
	private bool[] m_bReleased = new bool[NUM_SLOTS];
	// Set by RemoveDebouncePauseBack: the current pause/back press is swallowed until released.
	private bool m_bPauseBackRemoved;

	private bool m_bMouseDown;
	private bool m_bMouseDown2;
	private Vector3 m_MousePos;
	private bool m_bPadInUse;

	/// <summary>
	/// Forgets all input state. The controller configuration is kept.
	/// </summary>
	public void Init()
	{
		for (int i = 0; i < NUM_SLOTS; i++)
		{
			m_bHeld[i] = false;
			m_bPressed[i] = false;
			m_bReleased[i] = false;
		}
		m_bPauseBackRemoved = false;
		m_bMouseDown = false;
		m_bMouseDown2 = false;
		m_bPadInUse = false;
		m_LastUpdateFrame = -1;
	}

	/// <summary>
	/// The GUI camera; GetMouseXY(true) answers in its world units.
	/// </summary>
	public void SetCamera(Camera GUICamera)
	{
		m_Camera = GUICamera;
	}

	/// <summary>
	/// Samples keys, pad and mouse for this frame. While a mode switch has both the front end and
	/// the game active, both call this in one frame; only the first call samples.
	/// </summary>
	public void Update()
	{
		if (Time.frameCount == m_LastUpdateFrame)
		{
			return;
		}
		m_LastUpdateFrame = Time.frameCount;

		InputDevice Device = InputManager.ActiveDevice;
		for (int i = 0; i < NUM_SLOTS; i++)
		{
			InputControl Control = Device.GetControl(m_ControllerConfigPad[i]);
			// A press that came and went within the frame still reads as held for this frame.
			bool bPressed = Input.GetKeyDown(m_ControllerConfigKey[i]) || Control.WasPressed;
			bool bHeld = bPressed || Input.GetKey(m_ControllerConfigKey[i]) || Control.IsPressed;
			m_bReleased[i] = m_bHeld[i] && !bHeld;
			m_bPressed[i] = bPressed;
			m_bHeld[i] = bHeld;
			if (bPressed)
			{
				m_bPadInUse = true;
			}
		}

		if (m_bPauseBackRemoved)
		{
			m_bPauseBackRemoved = m_bHeld[SLOT_PAUSEBACK];
			m_bPressed[SLOT_PAUSEBACK] = false;
			m_bReleased[SLOT_PAUSEBACK] = false;
		}

		// Mouse button 0 is the first touch, button 1 the second; both at the pointer.
		m_bMouseDown = Input.GetMouseButton(0) || Input.GetMouseButtonDown(0);
		m_bMouseDown2 = Input.GetMouseButton(1) || Input.GetMouseButtonDown(1);
		m_MousePos = Input.mousePosition;
		if (m_bMouseDown || m_bMouseDown2)
		{
			m_bPadInUse = false;
		}
	}

	// bDebounce true: pressed this frame only; false: held.
	private bool GetSlot(int Slot, bool bDebounce)
	{
		if (bDebounce)
		{
			return m_bPressed[Slot];
		}
		return m_bHeld[Slot];
	}

	public bool GetPadLeftPressed(bool bDebounce = false)
	{
		return GetSlot(SLOT_LEFT, bDebounce);
	}

	public bool GetPadRightPressed(bool bDebounce = false)
	{
		return GetSlot(SLOT_RIGHT, bDebounce);
	}

	public bool GetPadUpPressed(bool bDebounce = false)
	{
		return GetSlot(SLOT_UP, bDebounce);
	}

	public bool GetPadDownPressed(bool bDebounce = false)
	{
		return GetSlot(SLOT_DOWN, bDebounce);
	}

	public bool GetPadJumpSelectPressed(bool bDebounce)
	{
		return GetSlot(SLOT_JUMPSELECT, bDebounce);
	}

	public bool GetPadPauseBackPressed(bool bDebounce)
	{
		return GetSlot(SLOT_PAUSEBACK, bDebounce);
	}

	public bool GetPadJumpSelectReleased()
	{
		return m_bReleased[SLOT_JUMPSELECT];
	}

	public bool GetPadPauseBackReleased()
	{
		return m_bReleased[SLOT_PAUSEBACK];
	}

	/// <summary>
	/// Swallows the current pause/back press: no further press or release is reported for it, so
	/// the game's several steps in one frame, or the menu after a rebinding, don't act on it again.
	/// </summary>
	public void RemoveDebouncePauseBack()
	{
		m_bPressed[SLOT_PAUSEBACK] = false;
		m_bPauseBackRemoved = m_bHeld[SLOT_PAUSEBACK];
	}

	public bool GetMouseDownStatus()
	{
		return m_bMouseDown;
	}

	public bool GetMouseDown2Status()
	{
		return m_bMouseDown2;
	}

	/// <summary>
	/// bWorld true: the pointer in world units of the GUI camera (comparable with GUI sprite
	/// positions, x 0 at the screen centre); false: screen pixels, y up from the bottom.
	/// </summary>
	public Vector2 GetMouseXY(bool bWorld)
	{
		if (bWorld)
		{
			Vector3 WorldPos = m_Camera.ScreenToWorldPoint(m_MousePos);
			return new Vector2(WorldPos.x, WorldPos.y);
		}
		return new Vector2(m_MousePos.x, m_MousePos.y);
	}

	/// <summary>
	/// The second touch point; with a mouse it is at the same pointer as the first.
	/// </summary>
	public Vector2 GetMouseXY2(bool bWorld)
	{
		return GetMouseXY(bWorld);
	}

	/// <summary>
	/// True since the last key or pad press, until the mouse (touch) is used again.
	/// </summary>
	public bool IsPadInUse()
	{
		return m_bPadInUse;
	}
}
