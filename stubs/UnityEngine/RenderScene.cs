// Stand-in for Unity's scene rendering classes: MeshFilter, Renderer, MeshRenderer, LineRenderer, Camera, Light, GL, Graphics, GUI (they keep values and draw nothing).
using System;

namespace UnityEngine
{
	public enum CameraClearFlags
	{
		SolidColor = 2,
		Depth = 3,
	}

	public sealed class MeshFilter : Component
	{
		public Mesh mesh { get; set; }
	}

	public class Renderer : Component
	{
		private Material[] m_materials = new Material[0];

		public bool enabled { get; set; } = true;

		// Reading material(s) gives this renderer its own copy the first time, as Unity does.
		public Material material
		{
			get
			{
				if (m_materials.Length == 0 || m_materials[0] == null)
				{
					return null;
				}
				if (m_materials[0].m_owner != this)
				{
					Material[] mats = (Material[])m_materials.Clone();
					mats[0] = Instance(mats[0]);
					m_materials = mats;
				}
				return m_materials[0];
			}
			set
			{
				Material[] mats = m_materials.Length == 0 ? new Material[1] : (Material[])m_materials.Clone();
				mats[0] = value;
				m_materials = mats;
			}
		}

		public Material[] materials
		{
			get
			{
				Material[] mats = (Material[])m_materials.Clone();
				for (int i = 0; i < mats.Length; i++)
				{
					if (mats[i] != null && mats[i].m_owner != this)
					{
						mats[i] = Instance(mats[i]);
					}
				}
				m_materials = mats;
				return (Material[])mats.Clone();
			}
			set { m_materials = (Material[])value.Clone(); }
		}

		private Material Instance(Material source)
		{
			Material copy = new Material(source);
			copy.name = source.name + " (Instance)";
			copy.m_owner = this;
			return copy;
		}

		// World-space box around the mesh of this object's MeshFilter.
		public Bounds bounds
		{
			get
			{
				MeshFilter filter = GetComponent<MeshFilter>();
				Transform t = transform;
				if (filter == null || filter.mesh == null)
				{
					return new Bounds(t.position, Vector3.zero);
				}
				Bounds local = filter.mesh.m_bounds;
				Vector3 scale = t.lossyScale;
				Quaternion rotation = t.rotation;
				Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
				Vector3 max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
				for (int i = 0; i < 8; i++)
				{
					Vector3 corner = local.center + new Vector3((i & 1) != 0 ? local.extents.x : -local.extents.x,
						(i & 2) != 0 ? local.extents.y : -local.extents.y, (i & 4) != 0 ? local.extents.z : -local.extents.z);
					Vector3 p = t.position + rotation * new Vector3(corner.x * scale.x, corner.y * scale.y, corner.z * scale.z);
					min = new Vector3(Math.Min(min.x, p.x), Math.Min(min.y, p.y), Math.Min(min.z, p.z));
					max = new Vector3(Math.Max(max.x, p.x), Math.Max(max.y, p.y), Math.Max(max.z, p.z));
				}
				return new Bounds((min + max) * 0.5f, max - min);
			}
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public sealed class LineRenderer : Renderer
	{
		private Vector3[] m_positions = new Vector3[0];
		private Color m_startColor = Color.white;
		private Color m_endColor = Color.white;

		public void SetColors(Color start, Color end)
		{
			m_startColor = start;
			m_endColor = end;
		}

		public void SetVertexCount(int count)
		{
			Array.Resize(ref m_positions, count);
		}

		public void SetPosition(int index, Vector3 position)
		{
			m_positions[index] = position;
		}
	}

	public sealed class Camera : Behaviour
	{
		public CameraClearFlags clearFlags { get; set; }
		public Color backgroundColor { get; set; }
		public RenderTexture targetTexture { get; set; }
		public bool orthographic { get; set; }
		public float nearClipPlane { get; set; } = 0.3f;
		public float orthographicSize { get; set; } = 5f;

		// Nothing is drawn.
		public void Render()
		{
		}

		private float PixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
		private float PixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }

		// Orthographic projection: the view is 2 * orthographicSize high, centred on the camera, looking along its z.
		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			// Unlike Unity, which uses the camera's own projection, orthographic is not read here,
			// so a perspective camera gets this same mapping too. With orthographicSize 5 on the
			// 960x640 screen, viewport x 1 lands 0.5 * 10 * 1.5 = 7.5 units right of the camera.
			float h = orthographicSize * 2f;
			Vector3 local = new Vector3((position.x - 0.5f) * h * PixelWidth / PixelHeight, (position.y - 0.5f) * h, position.z);
			return transform.position + transform.rotation * local;
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			float h = orthographicSize * 2f;
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			return new Vector3(local.x / (h * PixelWidth / PixelHeight) + 0.5f, local.y / h + 0.5f, local.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			return ViewportToWorldPoint(new Vector3(position.x / PixelWidth, position.y / PixelHeight, position.z));
		}
	}

	public sealed class Light : Behaviour
	{
		public Color color { get; set; }
		public float range { get; set; }
	}

	// Immediate-mode drawing: nothing is drawn, so nothing is kept.
	public sealed class GL
	{
		public const int QUADS = 7;

		public static void Begin(int mode)
		{
		}

		public static void End()
		{
		}

		public static void Color(Color c)
		{
		}

		public static void TexCoord2(float x, float y)
		{
		}

		public static void Vertex(Vector3 v)
		{
		}
	}

	public sealed class Graphics
	{
		/// <summary>
		/// Draws nothing, unlike Unity, which queues the mesh to be drawn this frame.
		/// </summary>
		public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Material material, int layer, Camera camera)
		{
		}
	}

	public class GUI
	{
		// Clicked when the mouse button comes up inside the button (GUI space: y down from the top of the screen).
		public static bool Button(Rect position, string text)
		{
			// Unlike Unity, a press that began elsewhere also counts, and the call works outside
			// OnGUI, where Unity throws.
			Vector3 mouse = Input.mousePosition;
			float y = Screen.height - mouse.y;
			return Input.GetMouseButtonUp(0) && mouse.x >= position.x && mouse.x < position.x + position.width
				&& y >= position.y && y < position.y + position.height;
		}
	}
}
