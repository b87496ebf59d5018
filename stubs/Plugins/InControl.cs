// Stand-in for the InControl gamepad plug-in: one attached device, fed by the host (InputManager.Press).
using System.Collections.Generic;
using UnityEngine;

namespace InControl
{
	// Numbered as InControl's enum (the save stores these as ints and the game scans ranges of them).
	public enum InputControlType
	{
		None = 0,

		LeftStickUp = 1,
		LeftStickDown,
		LeftStickLeft,
		LeftStickRight,
		LeftStickButton,

		RightStickUp,
		RightStickDown,
		RightStickLeft,
		RightStickRight,
		RightStickButton,

		DPadUp,
		DPadDown,
		DPadLeft,
		DPadRight,

		LeftTrigger,
		RightTrigger,

		LeftBumper,
		RightBumper,

		Action1,
		Action2,
		Action3,
		Action4,
		Action5,
		Action6,
		Action7,
		Action8,
		Action9,
		Action10,
		Action11,
		Action12,

		Back = 100,
		Start,
		Select,
		System,
		Options,
		Pause,
		Menu,
		Share,
		Home,
		View,
		Power
	}

	public class InputControl
	{
		internal int m_PressFrame = -1;

		// True during the one frame run after the host pressed it.
		public bool WasPressed
		{
			get { return m_PressFrame == EngineHost.FrameCount; }
		}

		// The host's presses last one frame, so a control is held only while it was just pressed.
		public bool IsPressed
		{
			get { return WasPressed; }
		}
	}

	public class InputDevice
	{
		private Dictionary<InputControlType, InputControl> m_Controls = new Dictionary<InputControlType, InputControl>();

		public InputControl GetControl(InputControlType controlType)
		{
			InputControl control;
			if (!m_Controls.TryGetValue(controlType, out control))
			{
				control = new InputControl();
				m_Controls[controlType] = control;
			}
			return control;
		}
	}

	public class InputManager
	{
		private static InputDevice m_Device = new InputDevice();

		public static InputDevice ActiveDevice
		{
			get { return m_Device; }
		}

		public static int GetNumDevices()
		{
			return 1;
		}

		// Host hook: presses the control for the next frame run.
		public static void Press(InputControlType type)
		{
			m_Device.GetControl(type).m_PressFrame = EngineHost.FrameCount;
		}
	}
}
