// Stand-in for the Unity player's loop: opens the first scene, runs frames, loads the scenes the game asks for, takes typed commands as input.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;

namespace UnityPlayer
{
	public class Player
	{
		// Commands one a line until the end of input, "quit" or Application.Quit.
		public void Run(TextReader input)
		{
			Start();
			string line;
			while (!EngineHost.QuitRequested && (line = input.ReadLine()) != null && Execute(line))
			{
			}
			// Closing the player tells the scripts, as Application.Quit does (RunFrame sends that one).
			if (!EngineHost.QuitRequested)
			{
				EngineHost.SendToAll("OnApplicationQuit");
			}
		}

		// The player opens the build's first scene.
		public void Start()
		{
			// Fades draw nothing here, so the player prints them.
			TransitionManager.TransitionStarted += () => EngineHost.Print(TransitionManager.instance.IsNormalFade() ? "fade: start" : "fade: whiteout");
			TransitionManager.OnFadeInCompletedEvent += () => EngineHost.Print("fade: in done");
			TransitionManager.OnFadeOutCompletedEvent += () => EngineHost.Print("fade: out done");
			LoadScene("Intro");
		}

		public void LoadScene(string scene)
		{
			EngineHost.Print("scene: " + scene);
			if (!new Scenes().Build(scene))
			{
				EngineHost.Print("no scene: " + scene);
			}
		}

		// After each frame a level asked for by Application.LoadLevel replaces the current scene.
		public void RunFrames(int count)
		{
			for (int i = 0; i < count && !EngineHost.QuitRequested; i++)
			{
				EngineHost.RunFrame();
				string level = EngineHost.PendingLevel;
				if (level != null)
				{
					EngineHost.PendingLevel = null;
					EngineHost.UnloadScene();
					LoadScene(level);
				}
			}
		}

		// Runs one typed command; false once the run should end.
		public bool Execute(string command)
		{
			string[] words = command.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0)
			{
				return true;
			}
			try
			{
				switch (words[0])
				{
					case "quit":
						return false;
					case "frames":
						RunFrames(int.Parse(words[1]));
						break;
					case "key":
						EngineHost.SetKey(Enum.Parse<KeyCode>(words[1], true), true);
						RunFrames(1);
						EngineHost.SetKey(Enum.Parse<KeyCode>(words[1], true), false);
						RunFrames(1);
						break;
					case "hold":
					case "release":
						EngineHost.SetKey(Enum.Parse<KeyCode>(words[1], true), words[0] == "hold");
						break;
					case "pad":
						InControl.InputManager.Press(Enum.Parse<InControl.InputControlType>(words[1], true));
						RunFrames(1);
						break;
					case "click":
						EngineHost.SetMousePosition(float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture));
						EngineHost.SetMouseButton(0, true);
						RunFrames(1);
						EngineHost.SetMouseButton(0, false);
						RunFrames(1);
						break;
					case "drag":
						Drag(words);
						break;
					case "call":
						Call(words);
						break;
					case "alert":
						EtceteraAndroidManager.AnswerAlert(command.Trim().Substring(words[0].Length).Trim());
						break;
					case "dump":
						Dump();
						break;
					default:
						EngineHost.Print("unknown command: " + command);
						break;
				}
			}
			catch (Exception e) when (e is FormatException || e is ArgumentException || e is InvalidCastException || e is IndexOutOfRangeException || e is MissingMethodException)
			{
				EngineHost.Print("bad command: " + command + " (" + e.Message + ")");
			}
			return !EngineHost.QuitRequested;
		}

		// "drag X1 Y1 X2 Y2 [N]": mouse button 0 down at X1,Y1, moved to X2,Y2 over N frames (10 if not given), then up.
		private void Drag(string[] words)
		{
			float[] p = Array.ConvertAll(words[1..5], w => float.Parse(w, CultureInfo.InvariantCulture));
			int frames = words.Length > 5 ? int.Parse(words[5]) : 10;
			EngineHost.SetMousePosition(p[0], p[1]);
			EngineHost.SetMouseButton(0, true);
			RunFrames(1);
			for (int i = 1; i <= frames; i++)
			{
				EngineHost.SetMousePosition(p[0] + (p[2] - p[0]) * i / frames, p[1] + (p[3] - p[1]) * i / frames);
				RunFrames(1);
			}
			EngineHost.SetMouseButton(0, false);
			RunFrames(1);
		}

		// "call Class.Method[@Object] args": what a scene button wired to that handler does: an instance method of a live
		// MonoBehaviour, on the object named (its name, the end of its path as Area1/Stage2, or N: the Nth live one from 0).
		private void Call(string[] words)
		{
			string[] parts = words[1].Split('@');
			int dot = parts[0].LastIndexOf('.');
			Type type = SceneKit.FindType(parts[0].Substring(0, dot));
			if (!typeof(MonoBehaviour).IsAssignableFrom(type))
			{
				throw new ArgumentException("no MonoBehaviour class");
			}
			string name = parts[0].Substring(dot + 1);
			MethodInfo method = null;
			for (Type t = type; method == null && t != null; t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name == name && !m.IsGenericMethod && m.GetParameters().Length == words.Length - 2)
					{
						method = m;
					}
				}
			}
			if (method == null)
			{
				throw new MissingMethodException("no method");
			}
			object target = Live(type, parts.Length > 1 ? parts[1] : null);
			if (target == null)
			{
				EngineHost.Print("no live " + words[1]);
				return;
			}
			ParameterInfo[] parameters = method.GetParameters();
			object[] args = new object[parameters.Length];
			for (int i = 0; i < args.Length; i++)
			{
				Type pt = parameters[i].ParameterType;
				args[i] = pt.IsEnum ? Enum.Parse(pt, words[i + 2], true) : Convert.ChangeType(words[i + 2], pt, CultureInfo.InvariantCulture);
			}
			try
			{
				object result = method.Invoke(target, args);
				if (method.ReturnType != typeof(void))
				{
					EngineHost.Print("call: " + words[1] + " = " + result);
				}
			}
			catch (TargetInvocationException e)
			{
				EngineHost.Print("Exception: " + e.InnerException);
			}
		}

		// The component of that class on the object named (any if null), an active one first.
		private static Component Live(Type type, string at)
		{
			int nth;
			bool bIndex = int.TryParse(at, out nth);
			return EngineHost.AllGameObjects.Where(go => at == null || bIndex || PathOf(go.transform).EndsWith("/" + at)).Select(go => go.GetComponent(type))
				.Where(c => c != null).OrderBy(c => c.gameObject.activeInHierarchy ? 0 : 1).ElementAtOrDefault(bIndex ? nth : 0);
		}

		private static string PathOf(Transform t)
		{
			return t == null ? "" : PathOf(t.parent) + "/" + t.gameObject.name;
		}

		// The screen as text: the panels brought in (active children of each UIPanelManager), then down the hierarchy every
		// active SpriteText, radio button that is on, state toggle not faded out (its state), dimmed button, and the stage
		// map's padlocks, gold and day charms shown.
		public void Dump()
		{
			foreach (GameObject go in EngineHost.AllGameObjects)
			{
				if (go.activeInHierarchy && go.GetComponent(typeof(UIPanelManager)) != null)
				{
					foreach (Transform panel in go.transform)
					{
						if (panel.gameObject.activeInHierarchy)
						{
							EngineHost.Print("panel: " + panel.gameObject.name);
						}
					}
				}
			}
			foreach (GameObject go in EngineHost.AllGameObjects)
			{
				if (go.transform.parent == null)
				{
					Dump(go);
				}
			}
		}

		private static void Dump(GameObject go)
		{
			if (!go.activeInHierarchy)
			{
				return;
			}
			SpriteText text = go.GetComponent(typeof(SpriteText)) as SpriteText;
			if (text != null && !string.IsNullOrEmpty(text.Text))
			{
				EngineHost.Print("text " + go.name + ": " + text.Text);
			}
			UIRadioBtn radio = go.GetComponent(typeof(UIRadioBtn)) as UIRadioBtn;
			if (radio != null && radio.Value)
			{
				EngineHost.Print("radio on: " + go.name);
			}
			UIStateToggleBtn toggle = go.GetComponent(typeof(UIStateToggleBtn)) as UIStateToggleBtn;
			if (toggle != null && toggle.Color.a > 0f)
			{
				EngineHost.Print("toggle " + go.name + ": " + toggle.StateNum);
			}
			UIButton button = go.GetComponent(typeof(UIButton)) as UIButton;
			if (button != null && button.Color.a < 1f)
			{
				EngineHost.Print("dimmed: " + go.name);
			}
			Renderer shown = go.GetComponent(typeof(Renderer)) as Renderer;
			if (Regex.IsMatch(go.name, "Padlock|Gold|SpriteDayCharm") && (shown == null || shown.enabled))
			{
				EngineHost.Print("shown: " + go.name);
			}
			foreach (Transform child in go.transform)
			{
				Dump(child.gameObject);
			}
		}
	}
}
