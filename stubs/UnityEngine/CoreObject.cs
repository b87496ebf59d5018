// Stand-in for UnityEngine.Object: Unity's null semantics, name, Instantiate (deep copy), Destroy, DestroyImmediate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Equality and the bool conversion treat a destroyed object as null, and Instantiate copies a
	/// GameObject tree, then points references inside it at the copies.
	/// </summary>
	public class Object
	{
		internal bool m_bDestroyed;
		internal string m_name = "";

		public string name
		{
			get
			{
				Component comp = this as Component;
				return comp != null && comp.m_gameObject != null ? comp.m_gameObject.m_name : m_name;
			}
			set
			{
				Component comp = this as Component;
				if (comp != null && comp.m_gameObject != null)
				{
					comp.m_gameObject.m_name = value;
				}
				else
				{
					m_name = value;
				}
			}
		}

		internal static bool IsNull(Object o)
		{
			return (object)o == null || o.m_bDestroyed;
		}

		public static bool operator ==(Object x, Object y)
		{
			bool bXNull = IsNull(x);
			bool bYNull = IsNull(y);
			if (bXNull || bYNull)
			{
				return bXNull && bYNull;
			}
			return ReferenceEquals(x, y);
		}

		public static bool operator !=(Object x, Object y)
		{
			return !(x == y);
		}

		public static implicit operator bool(Object exists)
		{
			return !IsNull(exists);
		}

		public override bool Equals(object other)
		{
			Object o = other as Object;
			return (other == null || o != null) && this == o;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		/// <summary>
		/// The type is written without its namespace, unlike Unity, which gives e.g. "Cube
		/// (UnityEngine.GameObject)".
		/// </summary>
		public override string ToString()
		{
			return name + " (" + GetType().Name + ")";
		}

		public static Object Instantiate(Object original)
		{
			return Clone(original, false, new Vector3(), Quaternion.identity);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Clone(original, true, position, rotation);
		}

		public static void Destroy(Object obj)
		{
			EngineHost.QueueDestroy(obj, 0f);
		}

		public static void Destroy(Object obj, float t)
		{
			EngineHost.QueueDestroy(obj, t);
		}

		public static void DestroyImmediate(Object obj)
		{
			EngineHost.DestroyNow(obj);
		}

		private static Object Clone(Object original, bool bPlace, Vector3 position, Quaternion rotation)
		{
			Component comp = original as Component;
			GameObject go = comp != null ? comp.m_gameObject : original as GameObject;
			if (go == null)
			{
				Object copy = (Object)original.MemberwiseClone();
				copy.m_name = original.m_name + "(Clone)";
				return copy;
			}
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			List<Component> copies = new List<Component>();
			GameObject root = CopyTree(go, null, map, copies);
			root.m_name = go.m_name + "(Clone)";
			Transform src = go.m_transform;
			Transform dst = root.m_transform;
			dst.m_localPosition = bPlace ? position : src.position;
			dst.m_localRotation = bPlace ? rotation : src.rotation;
			dst.m_localScale = src.lossyScale;
			foreach (Component c in copies)
			{
				if (!(c is Transform))
				{
					RemapFields(c, map);
				}
			}
			EngineHost.Adopt(copies);
			return comp != null ? map[comp] : root;
		}

		private static GameObject CopyTree(GameObject src, Transform parent, Dictionary<Object, Object> map, List<Component> copies)
		{
			GameObject go = new GameObject(src.m_name, false);
			go.m_bActiveSelf = src.m_bActiveSelf;
			go.m_tag = src.m_tag;
			map[src] = go;
			foreach (Component sc in src.m_components)
			{
				// MemberwiseClone copies every field, private and unserialized ones too, and
				// leaves nested plain objects shared, unlike Unity, which copies only serialized
				// fields and gives the others their initial values.
				Component c = (Component)sc.MemberwiseClone();
				c.m_gameObject = go;
				c.m_bDeferred = false;
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null)
				{
					mb.m_bAwoken = false;
					mb.m_bStarted = false;
					mb.m_bLive = false;
				}
				Transform t = c as Transform;
				if (t != null)
				{
					go.m_transform = t;
					t.m_parent = parent;
					t.m_children = new List<Transform>();
					if (parent != null)
					{
						parent.m_children.Add(t);
					}
				}
				go.m_components.Add(c);
				map[sc] = c;
				copies.Add(c);
			}
			foreach (Transform child in src.m_transform.m_children)
			{
				CopyTree(child.m_gameObject, go.m_transform, map, copies);
			}
			return go;
		}

		// Fields pointing inside the copied hierarchy are pointed at the copies; arrays and lists are copied.
		private static void RemapFields(Component c, Dictionary<Object, Object> map)
		{
			for (Type type = c.GetType(); type != typeof(Component); type = type.BaseType)
			{
				foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					object value = field.GetValue(c);
					Object o = value as Object;
					Array array = value as Array;
					IList list = value as IList;
					if (o != null)
					{
						Object mapped;
						if (map.TryGetValue(o, out mapped))
						{
							field.SetValue(c, mapped);
						}
					}
					else if (array != null && array.Rank == 1)
					{
						Array copy = (Array)array.Clone();
						RemapList(copy, map);
						field.SetValue(c, copy);
					}
					else if (list != null && value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>))
					{
						IList copy = (IList)Activator.CreateInstance(value.GetType(), list);
						RemapList(copy, map);
						field.SetValue(c, copy);
					}
				}
			}
		}

		private static void RemapList(IList list, Dictionary<Object, Object> map)
		{
			for (int i = 0; i < list.Count; i++)
			{
				Object o = list[i] as Object;
				Object mapped;
				if (o != null && map.TryGetValue(o, out mapped))
				{
					list[i] = mapped;
				}
			}
		}
	}
}
