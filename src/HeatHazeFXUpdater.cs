using UnityEngine;

/// <summary>
/// Keeps the heat-haze camera on while this object is being rendered and switches it off once a
/// second passes without a render. The countdown is static, so every instance shares it.
/// </summary>
class HeatHazeFXUpdater : MonoBehaviour
{
    public Camera m_HeatHazeCamera;
    static float m_ActiveTimeLeft = 0;
    void OnWillRenderObject()
    {
        if(m_HeatHazeCamera != null)
        {
            m_HeatHazeCamera.enabled = true;
            m_ActiveTimeLeft = 1.0f;
        }
    }
    void Update()
    {
        m_ActiveTimeLeft -= Time.deltaTime;
        if(m_ActiveTimeLeft <= 0)
        {
            m_ActiveTimeLeft = 0;
            if(m_HeatHazeCamera != null)
            {
                m_HeatHazeCamera.enabled = false;
            }
        }
    }
}
