// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour (Unity 4 shortcuts, enabled, StartCoroutine).
using System;
using System.Collections;

namespace UnityEngine
{
	/// <summary>
	/// Each Unity 4 shortcut property looks up a component on the owning GameObject; changing
	/// enabled notifies the engine host only for a MonoBehaviour.
	/// </summary>
	public class Component : Object
	{
		internal GameObject m_gameObject;
		internal bool m_bDeferred;

		public GameObject gameObject
		{
			get { return m_gameObject; }
		}

		public Transform transform
		{
			get { return m_gameObject != null ? m_gameObject.m_transform : null; }
		}

		public Renderer renderer
		{
			get { return GetComponent<Renderer>(); }
		}

		public Camera camera
		{
			get { return GetComponent<Camera>(); }
		}

		public AudioSource audio
		{
			get { return GetComponent<AudioSource>(); }
		}

		public ParticleSystem particleSystem
		{
			get { return GetComponent<ParticleSystem>(); }
		}

		public Rigidbody2D rigidbody2D
		{
			get { return GetComponent<Rigidbody2D>(); }
		}

		public Collider2D collider2D
		{
			get { return GetComponent<Collider2D>(); }
		}

		public bool active
		{
			set { m_gameObject.SetActive(value); }
		}

		public Component GetComponent(Type type)
		{
			return m_gameObject != null ? m_gameObject.GetComponent(type) : null;
		}

		public T GetComponent<T>() where T : Component
		{
			return (T)GetComponent(typeof(T));
		}

		public T[] GetComponentsInChildren<T>() where T : Component
		{
			return m_gameObject.GetComponentsInChildren<T>();
		}
	}

	public class Behaviour : Component
	{
		internal bool m_bEnabled = true;

		public bool enabled
		{
			get { return m_bEnabled; }
			set
			{
				if (m_bEnabled == value)
				{
					return;
				}
				m_bEnabled = value;
				MonoBehaviour mb = this as MonoBehaviour;
				if (mb != null)
				{
					EngineHost.Refresh(mb);
				}
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool m_bAwoken;
		internal bool m_bStarted;
		internal bool m_bLive;

		public Coroutine StartCoroutine(string methodName)
		{
			IEnumerator routine = (IEnumerator)EngineHost.Invoke(this, methodName);
			return EngineHost.StartCoroutine(this, routine);
		}
	}
}
