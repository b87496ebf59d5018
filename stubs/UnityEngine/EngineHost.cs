// Stand-in for the Unity player's engine loop: object registry, messages by name, frames, destroy, coroutines, input feed.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
	public static class EngineHost
	{
		private class CoroutineState
		{
			public MonoBehaviour m_owner;
			public IEnumerator m_routine;
			public float m_fResumeTime;
			public int m_iSteppedFrame;
		}

		private struct PendingDestroy
		{
			public Object m_obj;
			public float m_fTime;
		}

		public const float FRAME_TIME = 1f / 60f;

		private static List<GameObject> s_gameObjects = new List<GameObject>();
		private static List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
		private static List<PendingDestroy> s_pendingDestroys = new List<PendingDestroy>();
		private static List<CoroutineState> s_coroutines = new List<CoroutineState>();
		private static List<Component> s_sceneAdded;
		private static bool s_bQuitSent;
		private static Dictionary<(Type, string, int), MethodInfo> s_methods = new Dictionary<(Type, string, int), MethodInfo>();
		private static string s_projectRoot;

		public static Action<string> Log = Console.WriteLine;
		public static string PendingLevel;
		public static bool QuitRequested;

		public static int FrameCount
		{
			get { return Time.s_iFrameCount; }
		}

		public static string ProjectRoot
		{
			get
			{
				if (s_projectRoot == null)
				{
					s_projectRoot = Environment.GetEnvironmentVariable("GAME_PROJECT_DIR");
					for (string dir = AppContext.BaseDirectory; s_projectRoot == null && dir != null; dir = Path.GetDirectoryName(dir))
					{
						if (File.Exists(Path.Combine(dir, "Game.sln")))
						{
							s_projectRoot = dir;
						}
					}
					s_projectRoot = Path.GetFullPath(s_projectRoot ?? Directory.GetCurrentDirectory()).TrimEnd('/', '\\');
				}
				return s_projectRoot;
			}
		}

		public static string DataFolder
		{
			get
			{
				string dir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
				if (string.IsNullOrEmpty(dir))
				{
					dir = Path.Combine(ProjectRoot, ".data");
				}
				Directory.CreateDirectory(dir);
				return dir;
			}
		}

		public static IEnumerable<GameObject> AllGameObjects
		{
			get
			{
				foreach (GameObject go in s_gameObjects.ToArray())
				{
					if (!go.m_bDestroyed)
					{
						yield return go;
					}
				}
			}
		}

		public static void Print(string text)
		{
			Log(text);
		}

		public static void Reset()
		{
			s_gameObjects.Clear();
			s_behaviours.Clear();
			s_pendingDestroys.Clear();
			s_coroutines.Clear();
			s_sceneAdded = null;
			s_bQuitSent = false;
			PendingLevel = null;
			QuitRequested = false;
			Time.Reset();
			Input.Reset();
			// The generator restarts from seed 0 on every Reset, so runs repeat exactly; Unity
			// seeds its Random differently at each start.
			Random.s_random = new System.Random(0);
			PlayerPrefs.Load();
		}

		public static void BeginScene()
		{
			s_sceneAdded = new List<Component>();
		}

		public static void EndScene()
		{
			List<Component> added = s_sceneAdded;
			s_sceneAdded = null;
			foreach (Component c in added)
			{
				c.m_bDeferred = false;
			}
			Activate(added);
		}

		public static void RunFrame()
		{
			Input.NextFrame();
			bool bMore = true;
			while (bMore)
			{
				bMore = false;
				foreach (MonoBehaviour mb in s_behaviours.ToArray())
				{
					if (mb.m_bLive && !mb.m_bStarted)
					{
						mb.m_bStarted = true;
						Send(mb, "Start");
						bMore = true;
					}
				}
			}
			SendToStarted("Update", null);
			RunCoroutines();
			SendToStarted("LateUpdate", null);
			// OnWillRenderObject reaches each started script whose object has an enabled Renderer,
			// with no camera or visibility test, while Unity sends it only when a camera renders
			// that object.
			SendToStarted("OnWillRenderObject", typeof(Renderer));
			SendToStarted("OnPostRender", typeof(Camera));
			// OnGUI is sent once per frame with no event, while Unity calls it at least twice per
			// frame: once for layout and once for each repaint or input event.
			SendToStarted("OnGUI", null);
			foreach (PendingDestroy pd in s_pendingDestroys.ToArray())
			{
				if (pd.m_fTime <= Time.s_fTime)
				{
					s_pendingDestroys.Remove(pd);
					DestroyNow(pd.m_obj);
				}
			}
			s_gameObjects.RemoveAll(go => go.m_bDestroyed);
			s_behaviours.RemoveAll(mb => mb.m_bDestroyed);
			Time.Advance();
			if (QuitRequested && !s_bQuitSent)
			{
				s_bQuitSent = true;
				SendToAll("OnApplicationQuit");
			}
		}

		public static void UnloadScene()
		{
			foreach (GameObject go in AllGameObjects)
			{
				if (go.m_transform.m_parent == null)
				{
					DestroyNow(go);
				}
			}
			s_gameObjects.RemoveAll(go => go.m_bDestroyed);
			s_behaviours.RemoveAll(mb => mb.m_bDestroyed);
		}

		// Sends an application message (OnApplicationPause(bool), OnApplicationFocus(bool), OnApplicationQuit) to every live script.
		public static void SendToAll(string message, params object[] args)
		{
			foreach (MonoBehaviour mb in s_behaviours.ToArray())
			{
				if (mb.m_bLive)
				{
					Send(mb, message, args);
				}
			}
		}

		public static void SetKey(KeyCode key, bool held)
		{
			Input.Set(Input.s_keys, (int)key, held);
		}

		public static void SetMouseButton(int button, bool held)
		{
			Input.Set(Input.s_mouse, button, held);
		}

		public static void SetMousePosition(float x, float y)
		{
			Input.s_mousePosition = new Vector3(x, y, 0f);
		}

		internal static void Register(GameObject go)
		{
			s_gameObjects.Add(go);
		}

		// Takes in components just created (AddComponent, Instantiate): Awake/OnEnable now, or at EndScene.
		internal static void Adopt(List<Component> comps)
		{
			foreach (Component c in comps)
			{
				if (c is Transform)
				{
					Register(c.m_gameObject);
				}
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null)
				{
					s_behaviours.Add(mb);
				}
				if (s_sceneAdded != null)
				{
					c.m_bDeferred = true;
					s_sceneAdded.Add(c);
				}
			}
			Activate(comps);
		}

		internal static void RefreshTree(GameObject go)
		{
			List<Component> comps = new List<Component>();
			CollectTree(go, comps);
			Activate(comps);
		}

		private static void CollectTree(GameObject go, List<Component> comps)
		{
			comps.AddRange(go.m_components);
			foreach (Transform child in go.m_transform.m_children)
			{
				CollectTree(child.m_gameObject, comps);
			}
		}

		private static void Activate(List<Component> comps)
		{
			foreach (Component c in comps)
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null && !mb.m_bAwoken && !mb.m_bDeferred && !mb.m_bDestroyed && mb.m_gameObject.activeInHierarchy)
				{
					mb.m_bAwoken = true;
					Send(mb, "Awake");
				}
			}
			foreach (Component c in comps)
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null)
				{
					Refresh(mb);
				}
			}
		}

		// Sends OnEnable/OnDisable when the script's live state (awake, enabled, active in hierarchy) changes.
		internal static void Refresh(MonoBehaviour mb)
		{
			bool bLive = mb.m_bAwoken && !mb.m_bDestroyed && !mb.m_bDeferred && mb.m_bEnabled && mb.m_gameObject.activeInHierarchy;
			if (bLive != mb.m_bLive)
			{
				mb.m_bLive = bLive;
				Send(mb, bLive ? "OnEnable" : "OnDisable");
			}
		}

		internal static void QueueDestroy(Object obj, float t)
		{
			if (!Object.IsNull(obj))
			{
				s_pendingDestroys.Add(new PendingDestroy { m_obj = obj, m_fTime = Time.s_fTime + t });
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if (Object.IsNull(obj))
			{
				return;
			}
			GameObject go = obj as GameObject;
			Component comp = obj as Component;
			if (go != null)
			{
				List<Component> comps = new List<Component>();
				CollectTree(go, comps);
				foreach (Component c in comps)
				{
					Disable(c);
				}
				foreach (Component c in comps)
				{
					c.m_bDestroyed = true;
					c.m_gameObject.m_bDestroyed = true;
				}
				if (go.m_transform.m_parent != null)
				{
					go.m_transform.m_parent.m_children.Remove(go.m_transform);
				}
			}
			else if (comp != null)
			{
				if (comp is Transform)
				{
					return;
				}
				Disable(comp);
				comp.m_bDestroyed = true;
				comp.m_gameObject.m_components.Remove(comp);
			}
			else
			{
				obj.m_bDestroyed = true;
			}
		}

		private static void Disable(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null && mb.m_bLive)
			{
				mb.m_bLive = false;
				Send(mb, "OnDisable");
			}
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			CoroutineState state = new CoroutineState { m_owner = owner, m_routine = routine };
			s_coroutines.Add(state);
			Step(state);
			return new Coroutine();
		}

		private static void RunCoroutines()
		{
			foreach (CoroutineState state in s_coroutines.ToArray())
			{
				if (state.m_owner.m_bDestroyed || !state.m_owner.m_gameObject.activeInHierarchy)
				{
					s_coroutines.Remove(state);
				}
				else if (state.m_iSteppedFrame != Time.s_iFrameCount && Time.s_fTime >= state.m_fResumeTime)
				{
					Step(state);
				}
			}
		}

		private static void Step(CoroutineState state)
		{
			state.m_iSteppedFrame = Time.s_iFrameCount;
			bool bMore;
			try
			{
				bMore = state.m_routine.MoveNext();
			}
			catch (Exception e)
			{
				Report(e);
				bMore = false;
			}
			if (!bMore)
			{
				s_coroutines.Remove(state);
				return;
			}
			WaitForSeconds wait = state.m_routine.Current as WaitForSeconds;
			// Only WaitForSeconds delays a routine here: any other yielded value, including a
			// Coroutine or an AsyncOperation, resumes it next frame, while Unity waits for that
			// coroutine or load to finish. The stepped-frame mark set above keeps a routine
			// started during Update from stepping again in the same frame.
			state.m_fResumeTime = wait != null ? Time.s_fTime + wait.m_fSeconds : 0f;
		}

		private static void SendToStarted(string message, Type requiredComponent)
		{
			foreach (MonoBehaviour mb in s_behaviours.ToArray())
			{
				if (mb.m_bLive && mb.m_bStarted && (requiredComponent == null || HasLiveComponent(mb.m_gameObject, requiredComponent)))
				{
					Send(mb, message);
				}
			}
		}

		private static bool HasLiveComponent(GameObject go, Type type)
		{
			Component c = go.GetComponent(type);
			Behaviour b = c as Behaviour;
			Renderer r = c as Renderer;
			return c != null && (b == null || b.m_bEnabled) && (r == null || r.enabled);
		}

		internal static object Invoke(MonoBehaviour mb, string message, params object[] args)
		{
			MethodInfo method = FindMethod(mb.GetType(), message, args.Length);
			if (method == null)
			{
				return null;
			}
			try
			{
				return method.Invoke(mb, args);
			}
			catch (TargetInvocationException e)
			{
				Report(e.InnerException);
				return null;
			}
		}

		private static void Send(MonoBehaviour mb, string message, params object[] args)
		{
			Invoke(mb, message, args);
		}

		// Finds a message method by name as Unity does: any visibility, declared by the script or a script base class.
		private static MethodInfo FindMethod(Type type, string name, int iParams)
		{
			MethodInfo found;
			if (s_methods.TryGetValue((type, name, iParams), out found))
			{
				return found;
			}
			for (Type t = type; found == null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				foreach (MethodInfo method in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (method.Name == name && method.GetParameters().Length == iParams)
					{
						found = method;
					}
				}
			}
			s_methods[(type, name, iParams)] = found;
			return found;
		}

		private static void Report(Exception e)
		{
			Print("Exception: " + e);
		}
	}
}
