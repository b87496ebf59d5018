using UnityEngine;

// Note: array is shorter for caustic edges so need some slightly different logic to other types

internal class WaterSurfaceShaderUpdate : MonoBehaviour
{
	public int m_WaveOffset = 0;
	public Material m_SurfaceMaterial;

    private Material m_CausticMaterial;
    private Matrix4x4 m_OutMat = new Matrix4x4();
    private Matrix4x4 m_OutMat2 = new Matrix4x4();

	// Use this for initialization
	void Start () 
	{
        // GamePrefabStore may not be ready yet; OnWillRenderObject tries again.
        m_CausticMaterial = GamePrefabStore.instance.GetMaterial("Caustic");
	}
	
    void OnWillRenderObject()
    {
		if (null == m_CausticMaterial)
		{
			m_CausticMaterial = GamePrefabStore.instance.GetMaterial("Caustic");
		}

        // This runs every time the object is about to render, so the shader always receives the
        // current heights.
        WaterSurface.instance.GetHeightMatrix(m_WaveOffset, ref m_OutMat, ref m_OutMat2);
        // This forces the shared simulation to step every frame and resets its random wave
        // strength whenever water is drawn.
        WaterSurface.instance.m_FrameSkip = 0; // never skip
        WaterSurface.instance.m_RandomWave = 0.5f;
        m_SurfaceMaterial.SetMatrix("_WaveOffsets",m_OutMat);
        m_SurfaceMaterial.SetMatrix("_WaveOffsets2",m_OutMat2);
        
        m_SurfaceMaterial.SetTexture("_CausticTex", m_CausticMaterial.mainTexture);
        
    }

}
