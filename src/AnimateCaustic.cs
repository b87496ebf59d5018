/*
 * Cycles the caustic material's texture at 60 frames per second.
 */
using UnityEngine;

class AnimateCaustic : MonoBehaviour
{
    public Texture2D[] m_Textures;
    public Material m_CausticMaterial;
    private float m_Timer = 0f;
    void Update()
    {
        m_Timer += Time.deltaTime;
        // The & 127 wraps the frame to 0..127, so m_Textures needs at least 128 entries.
        int FrameNum = ((int)(m_Timer * 60f)) & 127;
        m_CausticMaterial.mainTexture = m_Textures[FrameNum];
    }
}
