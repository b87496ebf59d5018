// Stand-in for UnityEngine.GameObject: components, activation, Find, the Unity 4 shortcuts.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Components live in one list and lookups skip destroyed ones; activity is read up the parent
	/// chain.
	/// </summary>
	public sealed class GameObject : Object
	{
		internal List<Component> m_components = new List<Component>();
		internal Transform m_transform;
		internal bool m_bActiveSelf = true;
		internal string m_tag = "Untagged";

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name) : this(name, true)
		{
		}

		internal GameObject(string name, bool bWithTransform)
		{
			m_name = name;
			if (bWithTransform)
			{
				m_transform = new Transform();
				m_transform.m_gameObject = this;
				m_components.Add(m_transform);
				EngineHost.Register(this);
			}
		}

		public Transform transform
		{
			get { return m_transform; }
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		public Renderer renderer
		{
			get { return (Renderer)GetComponent(typeof(Renderer)); }
		}

		public Camera camera
		{
			get { return (Camera)GetComponent(typeof(Camera)); }
		}

		public Rigidbody2D rigidbody2D
		{
			get { return (Rigidbody2D)GetComponent(typeof(Rigidbody2D)); }
		}

		public string tag
		{
			get { return m_tag; }
			// Any string is accepted as a tag here, unlike Unity, which throws for a tag that is
			// not defined.
			set { m_tag = value; }
		}

		public bool activeSelf
		{
			get { return m_bActiveSelf; }
		}

		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = m_transform; t != null; t = t.m_parent)
				{
					if (!t.m_gameObject.m_bActiveSelf)
					{
						return false;
					}
				}
				return !m_bDestroyed;
			}
		}

		public bool active
		{
			get { return activeInHierarchy; }
			set { SetActive(value); }
		}

		public void SetActive(bool value)
		{
			if (m_bActiveSelf == value)
			{
				return;
			}
			m_bActiveSelf = value;
			EngineHost.RefreshTree(this);
		}

		public Component AddComponent(Type componentType)
		{
			Component c = (Component)Activator.CreateInstance(componentType, true);
			c.m_gameObject = this;
			m_components.Add(c);
			EngineHost.Adopt(new List<Component> { c });
			return c;
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in m_components)
			{
				if (!c.m_bDestroyed && type.IsAssignableFrom(c.GetType()))
				{
					return c;
				}
			}
			return null;
		}

		public T GetComponent<T>() where T : Component
		{
			return (T)GetComponent(typeof(T));
		}

		public Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			List<Component> found = new List<Component>();
			Collect(type, includeInactive, found);
			return found.ToArray();
		}

		public T[] GetComponentsInChildren<T>() where T : Component
		{
			List<Component> found = new List<Component>();
			Collect(typeof(T), false, found);
			return found.ConvertAll(c => (T)c).ToArray();
		}

		private void Collect(Type type, bool includeInactive, List<Component> found)
		{
			if (m_bDestroyed || (!includeInactive && !activeInHierarchy))
			{
				return;
			}
			foreach (Component c in m_components)
			{
				if (!c.m_bDestroyed && type.IsAssignableFrom(c.GetType()))
				{
					found.Add(c);
				}
			}
			foreach (Transform child in m_transform.m_children)
			{
				child.m_gameObject.Collect(type, includeInactive, found);
			}
		}

		/// <summary>
		/// Only the exact name is compared, so a path such as "A/B" finds nothing here, unlike
		/// Unity, which searches by hierarchy path.
		/// </summary>
		public static GameObject Find(string name)
		{
			foreach (GameObject go in EngineHost.AllGameObjects)
			{
				if (go.m_name == name && go.activeInHierarchy)
				{
					return go;
				}
			}
			return null;
		}
	}
}
