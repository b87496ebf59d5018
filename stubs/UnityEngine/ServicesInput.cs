// Stand-in for UnityEngine.Input: keyboard and mouse state fed by the player through EngineHost.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Input
	{
		internal class ButtonSet
		{
			public HashSet<int> m_held = new HashSet<int>();
			public HashSet<int> m_wentDown = new HashSet<int>();
			public HashSet<int> m_wentUp = new HashSet<int>();
			public HashSet<int> m_down = new HashSet<int>();
			public HashSet<int> m_up = new HashSet<int>();
		}

		internal static ButtonSet s_keys = new ButtonSet();
		internal static ButtonSet s_mouse = new ButtonSet();
		internal static Vector3 s_mousePosition;

		public static DeviceOrientation deviceOrientation
		{
			get { return DeviceOrientation.Unknown; }
		}

		public static Vector3 mousePosition
		{
			get { return s_mousePosition; }
		}

		public static bool GetKey(KeyCode key)
		{
			return s_keys.m_held.Contains((int)key);
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return s_keys.m_down.Contains((int)key);
		}

		public static bool GetKeyUp(KeyCode key)
		{
			return s_keys.m_up.Contains((int)key);
		}

		public static bool GetMouseButton(int button)
		{
			return s_mouse.m_held.Contains(button);
		}

		public static bool GetMouseButtonDown(int button)
		{
			return s_mouse.m_down.Contains(button);
		}

		public static bool GetMouseButtonUp(int button)
		{
			return s_mouse.m_up.Contains(button);
		}

		// A press or release set between two frames shows in the next frame run, even if undone before it.
		internal static void Set(ButtonSet set, int button, bool held)
		{
			if (held && set.m_held.Add(button))
			{
				set.m_wentDown.Add(button);
			}
			else if (!held && set.m_held.Remove(button))
			{
				set.m_wentUp.Add(button);
			}
		}

		internal static void NextFrame()
		{
			foreach (ButtonSet set in new ButtonSet[] { s_keys, s_mouse })
			{
				set.m_down = set.m_wentDown;
				// Moves the presses and releases gathered since the last call into the sets that
				// GetKeyDown, GetKeyUp and the mouse versions read, so each one shows for a single
				// call interval.
				set.m_up = set.m_wentUp;
				set.m_wentDown = new HashSet<int>();
				set.m_wentUp = new HashSet<int>();
			}
		}

		internal static void Reset()
		{
			s_keys = new ButtonSet();
			s_mouse = new ButtonSet();
			s_mousePosition = new Vector3();
		}
	}
}
