using UnityEngine;

/// <summary>
/// Floor hazard that waits `delay` seconds, then launches up and falls back to its start height,
/// stretching rings below it.
/// </summary>
public class SpringEnemy : Enemy
{
	// Spring Variables
	protected float m_Delay;
	protected float m_CurrentDelay;
	protected float m_BlobYVel;
	protected float m_TimeOffset;
	protected float m_RingOffset;

	public override void Create(GameObject ObjectRoot, LevelComponentObject ObjectInfo, string pfbName)
	{
		base.Create(ObjectRoot, ObjectInfo, pfbName);
		
		// NON DEFAULT
		m_Delay = ObjectInfo.GetAttributeFloat("delay", 2.0f);
		m_TimeOffset = ObjectInfo.GetAttributeFloat("timeOffset", 0.0f);
		InitDefaultValues();
	}

	void InitDefaultValues()
	{
		m_NumAnimFrames = 1;
		m_FrameU = 0;
		m_FrameV = 0;
		m_bFacingRight = false;
		m_RingOffset = 20.0f;
		// timeOffset is a fraction of the delay: delay 2 and offset 0.25 give a first wait of 1.5
		// s; results below zero clamp to 0.
		m_CurrentDelay = m_Delay - m_TimeOffset*m_Delay;
		if (m_CurrentDelay < 0.0f)
		{
			m_CurrentDelay = 0.0f;
		}
		m_BlobYVel = 0.0f;
	}
	
	public override bool Reset(Map BaseMap)
	{
		base.Reset(BaseMap);
		InitDefaultValues();
		return false;
	}

	public override bool UpdateObject(Map BaseMap, Player CurPlayer, BBox PlayerBBox)
	{
		UpdateSpring(BaseMap, CurPlayer, PlayerBBox);
		BaseMap.AddEnemyPosition(m_XY);
		return false;
	}

	void UpdateSpring(Map BaseMap, Player CurPlayer, BBox PlayerBBox)
	{
		// update spring animation.
		float FrameTime = 1.0f/60.0f;	// hard coded 60 frames per second
		m_AnimFrame += FrameTime*5.0f;

		// Update spring bounce animation
		float DestY = m_XY.y;
		
		// Update Spring animation and collision in the game world.
		if (m_CurrentDelay <= 0.0f)
		{	
			m_CurrentDelay -= FrameTime;
			// For about 0.117 s after launch the blob stays put while the rings stretch up to 33,
			// then it moves.
			if (m_CurrentDelay < -0.117f)
			{
				// Launch speed -10.5 with +0.4 per frame goes up about 26 frames, then falls back
				// to m_StartY, which resets the delay.
				DestY += m_BlobYVel; 
				m_BlobYVel += 0.4f;

				if (DestY >= m_StartY)
				{
					DestY = m_StartY;
					m_CurrentDelay = m_Delay;	
					m_BlobYVel = 0.0f;
				}
				// update stretching visual part of the spring.
				Helpers.DeltaTend(ref m_RingOffset, 20.0f, 2.5f, FrameTime);
			}
			else
			{
				Helpers.DeltaTend(ref m_RingOffset, 20.0f+13.0f, 23.5f, FrameTime);
			}	
		}
		else
		{
			m_CurrentDelay -= FrameTime;
			
			if (m_CurrentDelay < 0.0f)
			{
				m_CurrentDelay = 0.0f;
				m_BlobYVel = -10.5f;
			}
			// "stretching" visual spring 
			float DestBounce = (m_CurrentDelay - 0.3f)/(m_Delay - 0.3f);
			if (DestBounce < 0.0f)
			{
				DestBounce = 0.0f;
			}
			DestBounce *=20.0f;
			// update stretching visual part of the spring
			Helpers.DeltaTend(ref m_RingOffset, DestBounce, 7.5f, FrameTime);
		}
	
		// assign spring position.
		m_XY.x = m_StartX;
		m_XY.y = DestY;
	
		// children are the rings that wind around the "blob" 
		foreach (Transform child in m_GameObject.transform)
		{
			child.localPosition = new Vector3(0.0f, m_RingOffset - 2.0f, -0.4f);
		}
		
		// Check for intersection with player
		BBox SpringBounds = new BBox(m_XY.x+14.0f, m_XY.y-40.0f+2.0f, 12.0f, 38.0f);
		if (PlayerBBox.IsIntersecting(SpringBounds) == true)
		{
			CurPlayer.SetPlayerKilled(eKilledReason.Enemy, null);
		}
		
		// springs are always facing the same direction
		m_bFacingRight = false;
	}
}
