/*
 * Drives a "_Timer" shader value, advancing at 0.59 per second, on every material of this object's
 * renderer.
 */
using UnityEngine;

class AnimateWaterDistortion : MonoBehaviour
{
    private float m_Timer = 0f;
    private Material[] m_MatList = null;
    void Update()
    {
        m_Timer += Time.deltaTime * 0.59f;

        if(m_MatList == null)
        {
            Renderer R = renderer;
            // Fetched once; renderer.materials returns this renderer's own material instances.
            m_MatList = R.materials;
        }
        int Count = m_MatList.Length;
        for (int i = 0; i < Count;i++ )
        {
            Material M = m_MatList[i];
            M.SetFloat("_Timer", m_Timer);
        }
    }
}
