using System.Collections.Generic;
using UnityEngine;

//================================================================================
// Name: TileSetCache
// Desc: The tileset images level meshes draw with, loaded once per tileset name
//       from Resources/Maps/Tilesets/iOS/<name>_iOS (null while the art is missing)
//================================================================================
public static class TileSetCache
{
	private static Dictionary<string, Texture2D> m_Textures = new Dictionary<string, Texture2D>();

	public static Texture2D GetTexture(string Name)
	{
		Texture2D Tex;
		if (!m_Textures.TryGetValue(Name, out Tex))
		{
			Tex = Helpers.GetTexture("Maps/Tilesets/iOS/" + Name + "_iOS", false);
			m_Textures.Add(Name, Tex);
		}
		return Tex;
	}

	//============================================================================
	/// <summary>Forgets every cached tileset</summary>
	//============================================================================
	public static void Reset()
	{
		m_Textures.Clear();
	}
}
