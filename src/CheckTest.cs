using UnityEngine;

/// <summary>
/// Each release of the S key moves this object 4 units further along local x.
/// </summary>
class CheckTest : MonoBehaviour
{
    private float m_XOff;
    void Update()
    {
        if (Input.GetKeyUp(KeyCode.S))
        {
            m_XOff += 4f;
            transform.localPosition = new Vector3(m_XOff, 0f, 0f);
        }
    }
}
