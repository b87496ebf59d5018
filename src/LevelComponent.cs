using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using UnityEngine;

//================================================================================
// Name: LevelComponent
// Desc: One loaded TMX map (a stage, a dynamic component or a runner platform):
//       its tile layers, object groups, tile meshes and collision queries.
//       TMX units are pixels of 20x20 tiles; map units are twice that, y down.
//================================================================================
public class LevelComponent
{
	// Tiles per side of a square collectable bin
	private const int BIN_SIZE = 8;

	// Tiled keeps flip flags in the top bits of a gid
	private const uint GID_MASK = 0x1FFFFFFF;

	// A tileset tile's "kind" property and the GetPoint bits it adds, as the player reads them
	private static readonly Dictionary<string, uint> TILE_KINDS = new Dictionary<string, uint>
	{
		{ "jumpThrough", 1u << 3 },
		{ "bounce", 1u << 6 },
		{ "mud", 1u << 7 },
		{ "conveyorLeft", 1u << 8 },
		{ "conveyorRight", 1u << 9 },
		{ "slime", 1u << 12 },
		{ "web", 1u << 13 },
		{ "impale", 1u << 14 },
	};

	// The player is inside slime and web, not stopped by them
	private const uint KIND_ENTERED = (1u << 12) | (1u << 13);

	// Mud gives way under a standing player
	private const uint KIND_SINKING = 1u << 7;

	public string m_Name;
	public int m_MapWidth;
	public int m_MapHeight;
	public int m_TileWidth;
	public int m_TileHeight;
	public int m_BinSize;
	public int m_BinsWidth;
	public float m_TargetTime;
	public List<LevelComponentObjectGroup> m_ObjectGroups = new List<LevelComponentObjectGroup>();

	private class TileLayer
	{
		public string m_Name;
		public short[] m_Tiles;
	}

	private class TileSetInfo
	{
		public string m_Name;
		public int m_FirstGid;
		public int m_Columns;
		public int m_ImageWidth;
		public int m_ImageHeight;
	}

	private List<TileLayer> m_TileLayers = new List<TileLayer>();
	private List<TileSetInfo> m_TileSets = new List<TileSetInfo>();
	private Dictionary<eCollisionLayer, short[]> m_CollisionLayers = new Dictionary<eCollisionLayer, short[]>();
	private Dictionary<int, uint> m_TileKinds = new Dictionary<int, uint>();

	//============================================================================
	/// <summary>Constructor, parses the TMX text</summary>
	//============================================================================
	public LevelComponent(string Name, string TMXText)
	{
		m_Name = Name;

		XmlDocument Doc = new XmlDocument();
		Doc.LoadXml(TMXText);
		XmlElement MapNode = Doc.DocumentElement;

		m_MapWidth = GetInt(MapNode, "width", 0);
		m_MapHeight = GetInt(MapNode, "height", 0);
		m_TileWidth = GetInt(MapNode, "tilewidth", 20);
		m_TileHeight = GetInt(MapNode, "tileheight", 20);
		m_BinSize = BIN_SIZE;
		m_BinsWidth = (m_MapWidth + m_BinSize - 1) / m_BinSize;

		Dictionary<string, string> MapProperties = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
		ReadProperties(MapNode, MapProperties);
		string TargetTime;
		m_TargetTime = 60.0f;
		if (MapProperties.TryGetValue("targetTime", out TargetTime))
		{
			m_TargetTime = float.Parse(TargetTime, CultureInfo.InvariantCulture);
		}

		// Children in file order: tilesets, tile layers (drawn in order) and object groups
		foreach (XmlNode Child in MapNode.ChildNodes)
		{
			XmlElement Element = Child as XmlElement;
			if (Element == null)
			{
				continue;
			}

			switch (Element.Name)
			{
				case "tileset":
					ReadTileSet(Element);
					break;
				case "layer":
					ReadTileLayer(Element);
					break;
				case "objectgroup":
					ReadObjectGroup(Element);
					break;
			}
		}
	}

	//============================================================================
	/// <summary>Reads an embedded tileset and its tiles' kinds; its image is found by name in TileSetCache</summary>
	//============================================================================
	private void ReadTileSet(XmlElement Element)
	{
		TileSetInfo TileSet = new TileSetInfo();
		TileSet.m_Name = Element.GetAttribute("name");
		TileSet.m_FirstGid = GetInt(Element, "firstgid", 1);

		XmlElement Image = Element["image"];
		if (Image != null)
		{
			TileSet.m_ImageWidth = GetInt(Image, "width", m_TileWidth);
			TileSet.m_ImageHeight = GetInt(Image, "height", m_TileHeight);
		}
		else
		{
			TileSet.m_ImageWidth = m_TileWidth;
			TileSet.m_ImageHeight = m_TileHeight;
		}
		TileSet.m_Columns = GetInt(Element, "columns", TileSet.m_ImageWidth / m_TileWidth);
		if (TileSet.m_Columns < 1)
		{
			TileSet.m_Columns = 1;
		}

		foreach (XmlElement Tile in Element.GetElementsByTagName("tile"))
		{
			Dictionary<string, string> Properties = new Dictionary<string, string>();
			ReadProperties(Tile, Properties);
			string Kind;
			if (Properties.TryGetValue("kind", out Kind))
			{
				m_TileKinds[TileSet.m_FirstGid + GetInt(Tile, "id", 0)] = TILE_KINDS[Kind];
			}
		}

		m_TileSets.Add(TileSet);
	}

	//============================================================================
	/// <summary>Reads a CSV tile layer; a layer named like an eCollisionLayer collides</summary>
	//============================================================================
	private void ReadTileLayer(XmlElement Element)
	{
		TileLayer Layer = new TileLayer();
		Layer.m_Name = Element.GetAttribute("name");
		Layer.m_Tiles = new short[m_MapWidth * m_MapHeight];

		string[] Values = Element["data"].InnerText.Split(new char[] { ',', '\n', '\r', ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
		for (int Idx = 0; Idx < Values.Length && Idx < Layer.m_Tiles.Length; Idx++)
		{
			Layer.m_Tiles[Idx] = (short)(uint.Parse(Values[Idx], CultureInfo.InvariantCulture) & GID_MASK);
		}

		m_TileLayers.Add(Layer);

		if (Enum.IsDefined(typeof(eCollisionLayer), Layer.m_Name))
		{
			m_CollisionLayers[(eCollisionLayer)Enum.Parse(typeof(eCollisionLayer), Layer.m_Name)] = Layer.m_Tiles;
		}
	}

	//============================================================================
	/// <summary>Reads an object group into the generic level objects</summary>
	//============================================================================
	private void ReadObjectGroup(XmlElement Element)
	{
		LevelComponentObjectGroup Group = new LevelComponentObjectGroup();
		Group.m_Name = Element.GetAttribute("name");

		foreach (XmlNode Child in Element.ChildNodes)
		{
			XmlElement ObjectNode = Child as XmlElement;
			if (ObjectNode == null || ObjectNode.Name != "object")
			{
				continue;
			}

			LevelComponentObject NewObject = new LevelComponentObject();
			NewObject.m_Name = ObjectNode.GetAttribute("name");
			NewObject.m_Type = ObjectNode.GetAttribute("type");
			if (NewObject.m_Type.Length == 0)
			{
				NewObject.m_Type = "null";
			}
			NewObject.m_X = GetInt(ObjectNode, "x", 0);
			NewObject.m_Y = GetInt(ObjectNode, "y", 0);
			NewObject.m_Width = GetInt(ObjectNode, "width", 0);
			NewObject.m_Height = GetInt(ObjectNode, "height", 0);

			ReadProperties(ObjectNode, NewObject.m_Attributes);

			XmlElement Polyline = ObjectNode["polyline"];
			if (Polyline != null)
			{
				NewObject.m_Attributes["polyline"] = Polyline.GetAttribute("points");
			}

			Group.m_ObjectList.Add(NewObject);
		}

		// Collectables are binned by their centre (tile objects have y at the bottom), and the
		// map groups runs of equal bins, so the list is kept sorted by bin.
		if (Group.m_Name == "Collectables")
		{
			float BinW = m_BinSize * m_TileWidth;
			float BinH = m_BinSize * m_TileHeight;
			foreach (LevelComponentObject CurObject in Group.m_ObjectList)
			{
				int BinX = (int)Math.Floor((CurObject.m_X + m_TileWidth / 2f) / BinW);
				int BinY = (int)Math.Floor((CurObject.m_Y - m_TileHeight / 2f) / BinH);
				CurObject.m_BinIndex = BinX + BinY * m_BinsWidth;
			}
			Group.m_ObjectList = Group.m_ObjectList.OrderBy(CurObject => CurObject.m_BinIndex).ToList();
		}

		m_ObjectGroups.Add(Group);
	}

	private static void ReadProperties(XmlElement Element, Dictionary<string, string> Dest)
	{
		XmlElement Properties = Element["properties"];
		if (Properties == null)
		{
			return;
		}

		foreach (XmlNode Child in Properties.ChildNodes)
		{
			XmlElement Property = Child as XmlElement;
			if (Property == null || Property.Name != "property")
			{
				continue;
			}

			Dest[Property.GetAttribute("name")] = Property.GetAttribute("value");
		}
	}

	private static int GetInt(XmlElement Element, string Name, int Default)
	{
		string Value = Element.GetAttribute(Name);
		if (Value.Length == 0)
		{
			return Default;
		}
		return (int)Math.Round(double.Parse(Value, CultureInfo.InvariantCulture));
	}

	//============================================================================
	/// <summary>Builds the tile meshes under a new child of Parent, origin at the map's top-left</summary>
	//============================================================================
	public GameObject CreateMeshes(GameObject Parent, bool bGroupMeshes = false, Dictionary<int, LevelComponentGroup> Groups = null)
	{
		GameObject Root = new GameObject(m_Name);
		Root.transform.parent = Parent.transform;
		Root.transform.localPosition = Vector3.zero;

		float TileW = m_TileWidth * 2;
		float TileH = m_TileHeight * 2;
		int BinsHigh = (m_MapHeight + m_BinSize - 1) / m_BinSize;

		// One mesh per layer, tileset and bin, so each bin can be grouped for culling
		for (int LayerIdx = 0; LayerIdx < m_TileLayers.Count; LayerIdx++)
		{
			TileLayer Layer = m_TileLayers[LayerIdx];

			for (int SetIdx = 0; SetIdx < m_TileSets.Count; SetIdx++)
			{
				TileSetInfo TileSet = m_TileSets[SetIdx];
				int LastGid = (SetIdx + 1 < m_TileSets.Count) ? m_TileSets[SetIdx + 1].m_FirstGid : int.MaxValue;
				float UScale = (float)m_TileWidth / TileSet.m_ImageWidth;
				float VScale = (float)m_TileHeight / TileSet.m_ImageHeight;

				for (int BinY = 0; BinY < BinsHigh; BinY++)
				{
					for (int BinX = 0; BinX < m_BinsWidth; BinX++)
					{
						List<Vector3> Vertices = new List<Vector3>();
						List<Vector2> UVs = new List<Vector2>();
						List<int> Triangles = new List<int>();

						for (int Row = BinY * m_BinSize; Row < Math.Min((BinY + 1) * m_BinSize, m_MapHeight); Row++)
						{
							for (int Col = BinX * m_BinSize; Col < Math.Min((BinX + 1) * m_BinSize, m_MapWidth); Col++)
							{
								int Gid = Layer.m_Tiles[Col + Row * m_MapWidth];
								if (Gid == 0 || Gid < TileSet.m_FirstGid || Gid >= LastGid)
								{
									continue;
								}

								int TileIdx = Gid - TileSet.m_FirstGid;
								float U0 = (TileIdx % TileSet.m_Columns) * UScale;
								float V1 = 1.0f - (TileIdx / TileSet.m_Columns) * VScale;
								float X0 = Col * TileW;
								float Y0 = -Row * TileH;

								int Base = Vertices.Count;
								Vertices.Add(new Vector3(X0, Y0 - TileH, 0));
								Vertices.Add(new Vector3(X0, Y0, 0));
								Vertices.Add(new Vector3(X0 + TileW, Y0, 0));
								Vertices.Add(new Vector3(X0 + TileW, Y0 - TileH, 0));
								UVs.Add(new Vector2(U0, V1 - VScale));
								UVs.Add(new Vector2(U0, V1));
								UVs.Add(new Vector2(U0 + UScale, V1));
								UVs.Add(new Vector2(U0 + UScale, V1 - VScale));
								Triangles.AddRange(new int[] { Base, Base + 1, Base + 2, Base, Base + 2, Base + 3 });
							}
						}

						if (Vertices.Count == 0)
						{
							continue;
						}

						int BinIdx = BinX + BinY * m_BinsWidth;
						GameObject MeshObject = new GameObject(Layer.m_Name + "_" + TileSet.m_Name + "_" + BinIdx);
						MeshObject.transform.parent = Root.transform;
						// Later layers draw in front
						MeshObject.transform.localPosition = new Vector3(0, 0, -LayerIdx);

						Mesh TileMesh = new Mesh();
						TileMesh.vertices = Vertices.ToArray();
						TileMesh.uv = UVs.ToArray();
						TileMesh.triangles = Triangles.ToArray();
						TileMesh.RecalculateBounds();
						MeshObject.AddComponent<MeshFilter>().mesh = TileMesh;

						// A material of its own, as Map.Kill destroys every material under the root
						Material TileMaterial = new Material(Shader.Find("Unlit/Transparent"));
						TileMaterial.mainTexture = TileSetCache.GetTexture(TileSet.m_Name);
						MeshObject.AddComponent<MeshRenderer>().material = TileMaterial;

						if (bGroupMeshes && Groups != null)
						{
							LevelComponentGroup Group;
							if (!Groups.TryGetValue(BinIdx, out Group))
							{
								Group = new LevelComponentGroup();
								Groups.Add(BinIdx, Group);
							}
							Group.m_ObjectList.Add(MeshObject);
						}
					}
				}
			}
		}

		return Root;
	}

	//============================================================================
	/// <summary>Size in map units (40 per tile)</summary>
	//============================================================================
	public Vector2 GetSize()
	{
		return new Vector2(m_MapWidth * m_TileWidth * 2, m_MapHeight * m_TileHeight * 2);
	}

	public bool PointWithinBounds(float X, float Y)
	{
		Vector2 Size = GetSize();
		return X >= 0 && Y >= 0 && X < Size.x && Y < Size.y;
	}

	//============================================================================
	/// <summary>True when the square at X,Y of side Size overlaps the map</summary>
	//============================================================================
	public bool IsBoxWithinBounds(float X, float Y, float Size)
	{
		Vector2 MapSize = GetSize();
		return !(X > MapSize.x || X + Size < 0 || Y > MapSize.y || Y + Size < 0);
	}

	//============================================================================
	/// <summary>Tile gid at a point in map units, 0 when empty or outside</summary>
	//============================================================================
	public short GetTile(float X, float Y, eCollisionLayer LayerIdx)
	{
		return GetTileAt((int)Math.Floor(X / (m_TileWidth * 2)), (int)Math.Floor(Y / (m_TileHeight * 2)), LayerIdx);
	}

	public void GetTiles(int TileX, int TileY, eCollisionLayer LayerIdx, ref short[] DestTiles, int NumTiles)
	{
		for (int Idx = 0; Idx < NumTiles; Idx++)
		{
			DestTiles[Idx] = GetTileAt(TileX + Idx, TileY, LayerIdx);
		}
	}

	private short GetTileAt(int TileX, int TileY, eCollisionLayer LayerIdx)
	{
		short[] Tiles;
		if (TileX < 0 || TileY < 0 || TileX >= m_MapWidth || TileY >= m_MapHeight || !m_CollisionLayers.TryGetValue(LayerIdx, out Tiles))
		{
			return 0;
		}
		return Tiles[TileX + TileY * m_MapWidth];
	}

	//============================================================================
	/// <summary>Collision flags at a point: bit 0 when empty (also outside the map), else
	/// the layer's own bit (its value), plus the bits of the tile's kind. Slime and web keep
	/// bit 0, as the player moves inside them; the top IgnorePixelOffset units of a mud tile
	/// are empty, so a player standing on it sinks.</summary>
	//============================================================================
	public uint GetPoint(float X, float Y, eCollisionLayer LayerIdx, float IgnorePixelOffset = 0f)
	{
		short Tile = GetTile(X, Y, LayerIdx);
		uint Kind = GetKind(Tile);
		uint Result;
		if (Tile == 0 || ((Kind & KIND_SINKING) != 0 && Y % (m_TileHeight * 2) < IgnorePixelOffset))
		{
			Result = 1u;
		}
		else
		{
			Result = (((Kind & KIND_ENTERED) != 0) ? 1u : (1u << (int)LayerIdx)) | Kind;
		}

		// Damage tiles kill whoever touches them (an impaling one holds them); the player tests that on the foreground
		short DamageTile = GetTile(X, Y, eCollisionLayer.Damage);
		if (LayerIdx == eCollisionLayer.Foreground && DamageTile != 0)
		{
			Result |= (1u << (int)eCollisionLayer.Damage) | GetKind(DamageTile);
		}

		return Result;
	}

	private uint GetKind(short Tile)
	{
		uint Kind;
		m_TileKinds.TryGetValue(Tile, out Kind);
		return Kind;
	}
}
