using UnityEngine;

/// <summary>
/// Bobs m_toggleSprite between y=0 and y=6.
/// </summary>
public class CharmMenuItem : MonoBehaviour {

	public GameObject m_toggleSprite;
	
	private float m_Rotation;
	private float m_RotationSpeed;

	Vector3 m_toggleSpritePos = new Vector3(0.0f, 0.0f, 0.0f);

	// Use this for initialization
	void Start () {
		m_Rotation = 0.0f;
		
		// Each item gets a random speed, in degrees per second, so that items do not move in step.
		m_RotationSpeed = Random.Range(270.0f, 400.0f);
	}
	
	// Update is called once per frame
	void Update () 
	{
		// m_Rotation advances by m_RotationSpeed degrees per second.
		m_Rotation = (m_Rotation + m_RotationSpeed * Time.deltaTime) % 360.0f;
		m_toggleSpritePos.y = 3.0f + Mathf.Sin (m_Rotation * Mathf.Deg2Rad) * 3.0f;
		m_toggleSprite.transform.localPosition = m_toggleSpritePos;
	}
}
