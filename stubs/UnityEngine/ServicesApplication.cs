// Stand-in for UnityEngine.Application, Screen, SleepTimeout, the orientation and platform enums, QualitySettings, RenderSettings, SystemInfo and Debug.
using System;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXPlayer = 1,
		WindowsPlayer = 2,
		Android = 11,
		LinuxPlayer = 13
	}

	public enum ScreenOrientation
	{
		Unknown = 0,
		LandscapeLeft = 3,
		LandscapeRight = 4
	}

	public enum DeviceOrientation
	{
		Unknown = 0,
		LandscapeLeft = 3,
		LandscapeRight = 4
	}

	public sealed class Application
	{
		public static RuntimePlatform platform
		{
			get
			{
				if (OperatingSystem.IsWindows())
				{
					return RuntimePlatform.WindowsPlayer;
				}
				return OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
			}
		}

		public static bool isEditor
		{
			get { return false; }
		}

		public static int targetFrameRate { get; set; }

		public static string dataPath
		{
			// This is the project's Assets folder, as in the editor, whereas a built Unity player
			// gives its own data folder.
			get { return EngineHost.ProjectRoot + "/Assets"; }
		}

		public static string persistentDataPath
		{
			get { return EngineHost.DataFolder; }
		}

		public static void LoadLevel(string name)
		{
			EngineHost.PendingLevel = name;
		}

		public static AsyncOperation LoadLevelAsync(string levelName)
		{
			return new AsyncOperation(levelName);
		}

		public static void Quit()
		{
			EngineHost.QuitRequested = true;
		}
	}

	public sealed class Screen
	{
		public static int width
		{
			// A fixed 960 by 640 whatever the window, unlike Unity, which reports the current
			// size.
			get { return 960; }
		}

		public static int height
		{
			get { return 640; }
		}

		// The player runs in a window; 0 is Unity's answer when the display's dpi is unknown.
		public static bool fullScreen
		{
			get { return false; }
		}

		public static float dpi
		{
			get { return 0f; }
		}

		public static ScreenOrientation orientation { get; set; }

		public static int sleepTimeout { get; set; }
	}

	public sealed class SleepTimeout
	{
		public const int NeverSleep = -1;
	}

	public sealed class QualitySettings
	{
		public static int vSyncCount { get; set; }
	}

	public sealed class RenderSettings
	{
		public static Color ambientLight { get; set; }
	}

	// The stand-in's graphics device: shader model 3.0 with 256 MB, image effects, no shadows (it draws nothing).
	public sealed class SystemInfo
	{
		public static bool supportsImageEffects
		{
			get { return true; }
		}

		public static bool supportsShadows
		{
			get { return false; }
		}

		public static int graphicsMemorySize
		{
			get { return 256; }
		}

		public static int graphicsShaderLevel
		{
			get { return 30; }
		}
	}

	public sealed class Debug
	{
		public static void Log(object message)
		{
			EngineHost.Print(Text(message));
		}

		public static void LogWarning(object message)
		{
			EngineHost.Print("Warning: " + Text(message));
		}

		public static void LogError(object message)
		{
			EngineHost.Print("Error: " + Text(message));
		}

		private static string Text(object message)
		{
			return message != null ? message.ToString() : "Null";
		}
	}
}
