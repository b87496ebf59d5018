/*
 * Animates a surface material. Update advances a timer for the shader. Before each render,
 * OnWillRenderObject fetches two wave matrices from the shared WaterSurface instance, using
 * m_WaveOffset plus a bucket taken from the parent's x-position, and passes them to the material.
 */
using UnityEngine;

class LavaSurfaceShaderUpdate : MonoBehaviour {
    #region Public Variables

    public int m_WaveOffset;
    public Material m_SurfaceMaterial;

    #endregion

    #region Private Variables

    float m_Timer;

    Matrix4x4 m_OutMat = new Matrix4x4();
    Matrix4x4 m_OutMat2 = new Matrix4x4();

    #endregion
    #region Unity Functions

    void Start () {
	}

	void Update () {
		// ウォーターの中に潜って泳ぐやつとプールの水の面のノイズうねりアニメを作る
        m_Timer += Time.deltaTime * 0.59f;
        m_SurfaceMaterial.SetFloat("_Timer", m_Timer);
	}

	void OnWillRenderObject () {
        // 水の波
        int index = 0;
        if( transform.parent != null)
        {
            // Each 20 units of parent x shifts the bucket by one. The cast truncates toward zero,
            // so x=45 gives 2 and x=-45 gives -2.
            index = (int)(transform.parent.localPosition.x / 20.0f); 
        }
        WaterSurface.instance.GetHeightMatrix((m_WaveOffset+index), ref m_OutMat, ref m_OutMat2);
        // These settings are written on the shared instance before every render.
        WaterSurface.instance.m_FrameSkip = 1;
        WaterSurface.instance.m_RandomWave = 1.45f;
        // ウォーターの水面表示用のmaterialに渡す
        m_SurfaceMaterial.SetMatrix("_WaveOffsets", m_OutMat);
        m_SurfaceMaterial.SetMatrix("_WaveOffsets2", m_OutMat2);
	}

    #endregion
}
