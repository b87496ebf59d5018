/*
 * Builds a flat grid mesh centred on the object's origin once in Awake, then feeds the render
 * material a running timer and a wave amplitude every frame. Setters push the amplitude, the timer
 * and a screen-space centre straight into the material.
 */
using UnityEngine;
using System.Collections.Generic;

public class SpriteSplitMesh : MonoBehaviour {
	
	public bool m_bDampenAmplitude = false;
	public float m_Width;
	public float m_Height;
	public int m_XTiles;
	public int m_YTiles;

    // split divisions used for high powered devices
    public int m_XTilesHD;
    public int m_YTilesHD;

	public Material m_RenderMaterial;
	public MeshFilter m_MeshFilter;
	private Mesh m_Mesh;
	private float m_Timer = 0.0f;
	public float m_Amplitude;
	public bool m_bDisableObject = true;
	
	void Awake()
	{

       

        // for high powered devices override material split
        // to match cliff side more closely
	    if (Helpers.IsHighPowered())
	    {
	        // The tile counts are swapped before any vertex counts are derived from them, so the
	        // whole grid uses the HD split.
	        m_XTiles = m_XTilesHD;
	        m_YTiles = m_YTilesHD;
	    }

		List<int> Triangles =  new List<int>();

        // There is one more vertex than tiles on each axis; 4x2 tiles give 5x3 = 15 vertices and
        // 16 triangles, or 48 indices.
        var numX = m_XTiles + 1;
        var numY = m_YTiles + 1;
        var numPoints = (numY * numX);

		List<Vector3> verts = new List<Vector3>(numPoints);
		List<Vector2> uvs = new List<Vector2>(numPoints);
		
		for(int y = 0; y < numY; y++)
		{
			for(int x = 0; x < numX; x++)
			{
				// Positions span -Width/2 to +Width/2 and -Height/2 to +Height/2, and UVs span 0
				// to 1 across the same grid.
				verts.Add (new Vector3(((float)x / (float)m_XTiles) * m_Width - (m_Width/2.0f), ((float)y / (float)m_YTiles) * m_Height - (m_Height/2.0f), 0.0f));
				uvs.Add(new Vector2((float) x / ((float)m_XTiles), (float) y / ((float)m_YTiles)));
				
				// Index of this vertex in the row-major list; the vertex above it is numX further
				// on.
				int tris = x + (y * numX);
				
				// Only vertices that have a right and an upper neighbour start a cell; both
				// triangles of a cell share the same winding.
				if(x < m_XTiles &&
				   y < m_YTiles)
				{
					Triangles.Add(tris + 0);
					Triangles.Add (tris + 1);
					Triangles.Add (tris + numX + 0);
					
					Triangles.Add (tris + 1);
					Triangles.Add(tris + numX + 1);
					Triangles.Add (tris + numX + 0);
				}
			}
		}
		
		m_Mesh = new Mesh();

		m_Mesh.vertices = verts.ToArray();
		m_Mesh.uv = uvs.ToArray();
		m_Mesh.triangles = Triangles.ToArray();
		
		m_Mesh.RecalculateNormals();
		m_Mesh.RecalculateBounds();
		m_Mesh.Optimize ();
		
		m_MeshFilter.mesh = m_Mesh;
		
		// The mesh is built first, so it is ready whenever something activates the object later.
		if(m_bDisableObject)
			gameObject.SetActive(false);
	}
	
	void Update () 
	{
		m_Timer += Time.deltaTime;
		
		// The material receives the amplitude before this frame's damping, so the damped value
		// reaches it on the next frame.
		m_RenderMaterial.SetFloat("_Timer", m_Timer);
		m_RenderMaterial.SetFloat("_Amplitude", m_Amplitude);
		
		if(m_bDampenAmplitude)
		{
			// Each frame removes about deltaTime of the remaining amplitude, roughly 1.7% per
			// frame at 60 fps, so it decays smoothly toward zero.
			m_Amplitude = Mathf.Lerp(m_Amplitude, 0.0f, Time.deltaTime);
		}
	}

    public void SetAmplitude(float InAmplitude)
    {
        m_Amplitude = InAmplitude;
		m_RenderMaterial.SetFloat("_Amplitude", m_Amplitude);
    }
   
    public void SetTimer(float InTimer)
    {
        m_Timer = InTimer;
		m_RenderMaterial.SetFloat("_Timer", m_Timer);
    }

    public void SetCentre(Vector3 ScreenPos)
    {
        m_RenderMaterial.SetFloat("_OffsetX", ScreenPos.x);
        m_RenderMaterial.SetFloat("_OffsetY", ScreenPos.y);
    }
}
