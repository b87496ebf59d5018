using UnityEngine;

/// <summary>
/// Turns the haze camera on while a haze object is being drawn and off a second after it was last
/// seen.
/// </summary>
class HeatHazeFXUpdater : MonoBehaviour
{
    public Camera m_HeatHazeCamera;
    /// <summary>
    /// The static timer is shared, so any visible haze object keeps all the haze cameras on.
    /// </summary>
    static float m_TimeSinceActivation = 0;
    void OnWillRenderObject()
    {
        if(m_HeatHazeCamera != null)
        {
            m_HeatHazeCamera.enabled = true;
            m_TimeSinceActivation = 1.0f;
        }
    }
    void Update()
    {
        m_TimeSinceActivation -= Time.deltaTime;
        if(m_TimeSinceActivation <= 0)
        {
            m_TimeSinceActivation = 0;
            if(m_HeatHazeCamera != null)
            {
                m_HeatHazeCamera.enabled = false;
            }
        }
    }
}
