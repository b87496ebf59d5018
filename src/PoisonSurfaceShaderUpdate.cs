/*
 * Each time the object is about to render, reads wave height matrices for this object's offset
 * from WaterSurface and writes them, together with the caustic texture, into the surface material.
 * It also sets two WaterSurface fields on every render.
 */
using UnityEngine;

class PoisonSurfaceShaderUpdate : MonoBehaviour
{
	
	public int m_WaveOffset;
	public Material m_SurfaceMaterial;
	Material m_CausticMaterial;

	void Start(){
		m_CausticMaterial = GamePrefabStore.instance.GetMaterial("Caustic");
	}
    Matrix4x4 m_OutMat = new Matrix4x4();
    Matrix4x4 m_OutMat2 = new Matrix4x4();

	void OnWillRenderObject()
	{
		// Fetched again here if Start's lookup returned null.
		if( m_CausticMaterial == null) {
			m_CausticMaterial = GamePrefabStore.instance.GetMaterial("Caustic");
		}
        WaterSurface.instance.GetHeightMatrix(m_WaveOffset, ref m_OutMat, ref m_OutMat2);
		WaterSurface.instance.m_FrameSkip = 0;
		WaterSurface.instance.m_RandomWave = 2;
        m_SurfaceMaterial.SetMatrix("_WaveOffsets", m_OutMat);
		m_SurfaceMaterial.SetMatrix("_WaveOffsets2", m_OutMat2);
		m_SurfaceMaterial.SetTexture("_CausticTex", m_CausticMaterial.mainTexture);
	}

}
