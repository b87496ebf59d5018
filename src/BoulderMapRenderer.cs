/*
 * Draws the current map after the game camera renders, as immediate-mode GL textured quads of 48
 * units per cell. Each cell's texture is picked from an 8 by 8 atlas by its type value, and cells
 * outside a window around the camera are skipped.
 */
using UnityEngine;

public class BoulderMapRenderer : MonoBehaviour
{
	public Camera m_GameCamera;
	public Material m_matTiles;
	public BoulderMap m_CurrentMap;

	// Use this for initialization
	void Start ()
	{
	}


	void OnPostRender()
	{
		if( m_CurrentMap == null )
			return;

		// The tile material's first pass must be bound before GL.Begin so the quads are drawn with
		// the atlas.
		m_matTiles.SetPass(0);
		GL.Begin(GL.QUADS);

		// These starting UVs are replaced for every cell inside the loop.
		float u0 = 0.0f, u1 = 1.0f/16.0f, v0 = 14.0f/16.0f, v1 = 1.0f;
		float z = 0.0f, Alpha2 = 1.0f;
		GL.Color(new Color(1, 1, 1, Alpha2));

		float TileSize = 48.0f;
		Vector3 v0Pos = new Vector3(0,0,z), v1Pos = new Vector3(0,0,z), v2Pos = new Vector3(0,0,z), v3Pos = new Vector3(0,0,z);
		
		// Limit to on-screen area
		Vector3 ScreenPos = m_GameCamera.transform.position;
		// Shifts the camera position to the top-left corner of the visible window, 300 units left
		// and 300 units up.
		ScreenPos.x -= 300.0f;
		ScreenPos.y += 300.0f;
    
        for(int y = 0; y < m_CurrentMap.m_Height; ++y)
        {
			for(int x = 0; x < m_CurrentMap.m_Width; ++x)
			{
				// Row-major index: cell (3, 2) on a 10-wide map is 3 + 2 * 10 = 23.
				int ID = x + y * m_CurrentMap.m_Width;
			
				BoulderMapObject Obj = m_CurrentMap.m_MapData[ID];
				
				// Type value 10 gives atlas index 9, so u = 1 and v = 1: u0 = 0.125, u1 = 0.25, v0
				// = 0.875, v1 = 0.75.
				int u = (((int)Obj.m_Type-1) % 8);
				int v = (((int)Obj.m_Type-1) / 8);
				u0 = ( (1.0f/8.0f) * u );
				u1 = u0 + (1.0f/8.0f);
				v0 = 1.0f - ( (1.0f/8.0f) * v );
				v1 = v0 - (1.0f/8.0f);
				
				float TempX = x;
				float TempY = y;

				v0Pos.x = TempX * TileSize;
				// Y is negated so that higher rows are placed further down the screen.
				v0Pos.y = -TempY * TileSize;
                
                if( v0Pos.x < ScreenPos.x )                    continue;
                if( v0Pos.y > ScreenPos.y )                    continue;
                // The window is 570 units wide and tall (480 + 90), measured from the top-left
                // corner.
                if( v0Pos.x > (ScreenPos.x + 480.0f+90.0f) )  continue;
                if( v0Pos.y < (ScreenPos.y - 480.0f-90.0f) )  continue;
                
				v1Pos.x = (TempX + 1) * TileSize;
				v1Pos.y = -TempY * TileSize;
				
				v2Pos.x = (TempX + 1) * TileSize;
				// The top edge is one tile above v0Pos, at (-y + 1) * 48.
				v2Pos.y = (-TempY + 1) * TileSize;
				
				v3Pos.x = TempX * TileSize;
				v3Pos.y = (-TempY + 1) * TileSize;
				
				// Corners are emitted counter-clockwise from the bottom-left, with v1 on the
				// bottom row and v0 on the top row.
				GL.TexCoord2(u0, v1);
				GL.Vertex(v0Pos);
				GL.TexCoord2(u1, v1);
				GL.Vertex(v1Pos);
				GL.TexCoord2(u1, v0);
				GL.Vertex(v2Pos);
				GL.TexCoord2(u0, v0);
				GL.Vertex(v3Pos);
			}
		}
		
		GL.End();
	}
}
