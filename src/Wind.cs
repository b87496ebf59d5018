using UnityEngine;
/// <summary>
/// Pushes the player along its direction while they are inside it. The push is added to the
/// player's velocity every frame; strength is per frame, 0.5 by default (gravity is 0.4).
/// </summary>
public class Wind : Trigger
{
	protected Vector2 m_WindDirection;
	
	//------------------------------------------------
	// Create
	//------------------------------------------------
	
	public override void Create(GameObject ObjectRoot, LevelComponentObject ObjectInfo)
	{
		base.Create(ObjectRoot, ObjectInfo);
		
		float Strength = ObjectInfo.GetAttributeFloat("strength", 0.5f);
		
		// Y grows downward, so up is negative
		switch (m_Direction)
		{
			case eDirection.right:
				m_WindDirection = new Vector2(Strength, 0.0f);
				break;
			case eDirection.left:
				m_WindDirection = new Vector2(-Strength, 0.0f);
				break;
			case eDirection.up:
				m_WindDirection = new Vector2(0.0f, -Strength);
				break;
			case eDirection.down:
				m_WindDirection = new Vector2(0.0f, Strength);
				break;
		}
	}
	
	//------------------------------------------------
	// GetWindDirection()
	//------------------------------------------------
	
	public Vector2 GetWindDirection()
	{
		return m_WindDirection;
	}
}
