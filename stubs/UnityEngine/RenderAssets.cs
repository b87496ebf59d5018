// Stand-in for Unity's asset classes: TextAsset, Texture, Texture2D (real pixels, PNG through BigGustave), RenderTexture, Material, Shader, Mesh.
using System;
using System.Collections.Generic;
using System.Text;
using BigGustave;

namespace UnityEngine
{
	public enum TextureFormat
	{
		ARGB32 = 5,
	}

	public enum FilterMode
	{
		Point = 0,
	}

	public enum RenderTextureFormat
	{
		ARGB32 = 0,
	}

	public class TextAsset : Object
	{
		private byte[] m_bytes;

		// The real Unity has no public constructor; the stand-in's Resources.Load makes text assets with this one.
		public TextAsset(string name, byte[] bytes)
		{
			this.name = name;
			m_bytes = bytes;
		}

		public byte[] bytes { get { return m_bytes; } }

		public string text { get { return Encoding.UTF8.GetString(m_bytes).TrimStart('\uFEFF'); } }
	}

	public class Texture : Object
	{
		internal int m_width;
		internal int m_height;

		public virtual int width { get { return m_width; } }
		public virtual int height { get { return m_height; } }
		public FilterMode filterMode { get; set; }
	}

	public sealed class Texture2D : Texture
	{
		private Color[] m_pixels;

		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			// The format and mipmap arguments are ignored: every texture is kept as one Color per
			// pixel without mipmaps, and the pixels start as default Color values (0, 0, 0, 0).
			Resize(width, height);
		}

		private void Resize(int width, int height)
		{
			m_width = width;
			m_height = height;
			m_pixels = new Color[width * height];
		}

		// Unity's default wrap mode (Repeat) for coordinates outside the texture; y = 0 is the bottom row
		private int Index(int x, int y)
		{
			x %= m_width;
			y %= m_height;
			return (y < 0 ? y + m_height : y) * m_width + (x < 0 ? x + m_width : x);
		}

		public Color GetPixel(int x, int y)
		{
			return m_pixels[Index(x, y)];
		}

		public void SetPixel(int x, int y, Color color)
		{
			m_pixels[Index(x, y)] = color;
		}

		public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
		{
			Color[] colors = new Color[blockWidth * blockHeight];
			for (int j = 0; j < blockHeight; j++)
			{
				// Rows are copied straight out of the flat array with no bounds check and no
				// wrapping. A block that crosses the right edge therefore reads from the start of
				// the next row, while Unity reports the rectangle as out of bounds.
				Array.Copy(m_pixels, (y + j) * m_width + x, colors, j * blockWidth, blockWidth);
			}
			return colors;
		}

		public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
		{
			for (int j = 0; j < blockHeight; j++)
			{
				Array.Copy(colors, j * blockWidth, m_pixels, (y + j) * m_width + x, blockWidth);
			}
		}

		// The pixels held are the texture; there is no GPU copy to update.
		public void Apply()
		{
		}

		// Nothing is rendered, so the render target holds blank (transparent black) pixels.
		public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
		{
			for (int j = 0; j < (int)source.height && destY + j < m_height; j++)
			{
				for (int i = 0; i < (int)source.width && destX + i < m_width; i++)
				{
					m_pixels[(destY + j) * m_width + destX + i] = new Color(0f, 0f, 0f, 0f);
				}
			}
		}

		public bool LoadImage(byte[] data)
		{
			Png png;
			try
			{
				// Only PNG data is decoded here, while Unity's LoadImage also reads JPG. Any data
				// that BigGustave rejects gives false and leaves the texture unchanged.
				png = Png.Open(data, (IChunkVisitor)null);
			}
			catch (Exception)
			{
				return false;
			}
			Resize(png.Width, png.Height);
			for (int y = 0; y < m_height; y++)
			{
				for (int x = 0; x < m_width; x++)
				{
					Pixel p = png.GetPixel(x, m_height - 1 - y);
					m_pixels[y * m_width + x] = new Color32(p.R, p.G, p.B, png.HasAlphaChannel ? p.A : (byte)255);
				}
			}
			return true;
		}

		public byte[] EncodeToPNG()
		{
			PngBuilder builder = PngBuilder.Create(m_width, m_height, true);
			for (int y = 0; y < m_height; y++)
			{
				for (int x = 0; x < m_width; x++)
				{
					Color32 c = m_pixels[y * m_width + x];
					builder.SetPixel(new Pixel(c.r, c.g, c.b, c.a, false), x, m_height - 1 - y);
				}
			}
			return builder.Save(null);
		}
	}

	public sealed class RenderTexture : Texture
	{
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
		{
			m_width = width;
			m_height = height;
		}

		public static RenderTexture active { get; set; }

		public bool Create()
		{
			return true;
		}

		public void DiscardContents(bool discardColor, bool discardDepth)
		{
		}

		public void Release()
		{
		}
	}

	public sealed class Shader : Object
	{
		/// <summary>
		/// Any name yields a new shader, while Unity's Shader.Find returns null for a shader it
		/// cannot find.
		/// </summary>
		public static Shader Find(string name)
		{
			Shader shader = new Shader();
			shader.name = name;
			return shader;
		}
	}

	public class Material : Object
	{
		private Dictionary<string, float> m_floats = new Dictionary<string, float>();
		private Dictionary<string, Color> m_colors = new Dictionary<string, Color>();
		private Dictionary<string, Texture> m_textures = new Dictionary<string, Texture>();
		private Dictionary<string, Vector2> m_textureOffsets = new Dictionary<string, Vector2>();
		private Dictionary<string, Matrix4x4> m_matrices = new Dictionary<string, Matrix4x4>();
		internal Renderer m_owner;

		public Material(Shader shader)
		{
			this.shader = shader;
		}

		public Material(Material source)
		{
			name = source.name;
			shader = source.shader;
			m_floats = new Dictionary<string, float>(source.m_floats);
			m_colors = new Dictionary<string, Color>(source.m_colors);
			m_textures = new Dictionary<string, Texture>(source.m_textures);
			m_textureOffsets = new Dictionary<string, Vector2>(source.m_textureOffsets);
			m_matrices = new Dictionary<string, Matrix4x4>(source.m_matrices);
		}

		public Shader shader { get; set; }

		public Color color
		{
			get
			{
				Color c;
				return m_colors.TryGetValue("_Color", out c) ? c : Color.white;
			}
			set { m_colors["_Color"] = value; }
		}

		public Texture mainTexture
		{
			get
			{
				Texture t;
				return m_textures.TryGetValue("_MainTex", out t) ? t : null;
			}
			set { m_textures["_MainTex"] = value; }
		}

		// Nothing is drawn, so every pass is ready.
		public bool SetPass(int pass)
		{
			return true;
		}

		public void SetFloat(string propertyName, float value)
		{
			m_floats[propertyName] = value;
		}

		public void SetMatrix(string propertyName, Matrix4x4 matrix)
		{
			m_matrices[propertyName] = matrix;
		}

		public void SetTexture(string propertyName, Texture texture)
		{
			m_textures[propertyName] = texture;
		}

		public void SetTextureOffset(string propertyName, Vector2 offset)
		{
			m_textureOffsets[propertyName] = offset;
		}
	}

	public sealed class Mesh : Object
	{
		private Vector3[] m_vertices = new Vector3[0];
		private Vector2[] m_uv = new Vector2[0];
		private int[] m_triangles = new int[0];
		private Vector3[] m_normals = new Vector3[0];
		internal Bounds m_bounds;

		// Arrays are copied in and out, as Unity does.
		public Vector3[] vertices
		{
			get { return (Vector3[])m_vertices.Clone(); }
			set
			{
				m_vertices = (Vector3[])value.Clone();
				RecalculateBounds();
			}
		}

		public Vector2[] uv
		{
			get { return (Vector2[])m_uv.Clone(); }
			set { m_uv = (Vector2[])value.Clone(); }
		}

		public int[] triangles
		{
			get { return (int[])m_triangles.Clone(); }
			set { m_triangles = (int[])value.Clone(); }
		}

		public int subMeshCount { get; set; }

		public void Clear()
		{
			m_vertices = new Vector3[0];
			m_uv = new Vector2[0];
			m_triangles = new int[0];
			m_normals = new Vector3[0];
			m_bounds = new Bounds();
		}

		// Vertex order for the GPU cache: nothing to reorder here.
		public void Optimize()
		{
		}

		public void RecalculateBounds()
		{
			if (m_vertices.Length == 0)
			{
				m_bounds = new Bounds();
				return;
			}
			Vector3 min = m_vertices[0];
			Vector3 max = m_vertices[0];
			foreach (Vector3 v in m_vertices)
			{
				min = new Vector3(Math.Min(min.x, v.x), Math.Min(min.y, v.y), Math.Min(min.z, v.z));
				max = new Vector3(Math.Max(max.x, v.x), Math.Max(max.y, v.y), Math.Max(max.z, v.z));
			}
			m_bounds = new Bounds((min + max) * 0.5f, max - min);
		}

		public void RecalculateNormals()
		{
			m_normals = new Vector3[m_vertices.Length];
			for (int i = 0; i + 2 < m_triangles.Length; i += 3)
			{
				Vector3 a = m_vertices[m_triangles[i]];
				Vector3 e1 = m_vertices[m_triangles[i + 1]] - a;
				Vector3 e2 = m_vertices[m_triangles[i + 2]] - a;
				Vector3 n = new Vector3(e1.y * e2.z - e1.z * e2.y, e1.z * e2.x - e1.x * e2.z, e1.x * e2.y - e1.y * e2.x);
				for (int k = 0; k < 3; k++)
				{
					m_normals[m_triangles[i + k]] += n;
				}
			}
			for (int i = 0; i < m_normals.Length; i++)
			{
				m_normals[i].Normalize();
			}
		}
	}
}
