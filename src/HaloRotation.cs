/*
 * Spins its object about the z axis, adding m_Speed degrees per second to m_Rotation each frame.
 */
using UnityEngine;

public class HaloRotation : MonoBehaviour {

	public float m_Rotation;
	public float m_Speed;
	private Vector3 m_RotationVec = new Vector3(0.0f, 0.0f, 0.0f);
	
	// Update is called once per frame
	public void Update () 
	{
		m_Rotation += Time.deltaTime * m_Speed;
		m_RotationVec.z = m_Rotation;

		transform.eulerAngles = m_RotationVec;
	}
}
