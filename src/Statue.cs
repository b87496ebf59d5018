using UnityEngine;

/// <summary>
/// Same launch cycle as SpringEnemy, with no ring visuals and no wind-up pause.
/// </summary>
public class Statue : Enemy
{
	// Statue Variables
	protected float m_Delay;
	protected float m_CurrentDelay;
	protected float m_BlobYVel;
	protected float m_TimeOffset;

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
		// The first wait is shortened by timeOffset as a fraction of the delay, clamped at zero.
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
		UpdateStatue(BaseMap, CurPlayer, PlayerBBox);
		BaseMap.AddEnemyPosition(m_XY);
		return false;
	}

	void UpdateStatue(Map BaseMap, Player CurPlayer, BBox PlayerBBox)
	{
		// update spring animation.
		float FrameTime = 1.0f/60.0f;	// hard coded 60 frames per second
		m_AnimFrame += FrameTime*5.0f;

		// Update spring bounce animation
		float DestY = m_XY.y;
		
		// Update Spring animation and collision in the game world.
		if (m_CurrentDelay <= 0.0f)
		{	
			// Starting at -10.5 and gaining 0.4 a frame, it climbs about 26 frames, then drops
			// back to m_StartY.
			DestY += m_BlobYVel; 
			m_BlobYVel += 0.4f;

			if (DestY >= m_StartY)
			{
				DestY = m_StartY;
				m_CurrentDelay = m_Delay;	
				m_BlobYVel = 0.0f;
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
		}
		// assign spring position.
		m_XY.x = m_StartX;
		m_XY.y = DestY;

		// Check for intersection with player
		BBox StatueBounds = new BBox(m_XY.x+10.0f, m_XY.y-40.0f+10.0f, 18.0f, 30.0f);

		if (PlayerBBox.IsIntersecting(StatueBounds) == true)
		{
			CurPlayer.SetPlayerKilled(eKilledReason.Enemy, null);
		}
		
		// springs are always facing the same direction
		m_bFacingRight = false;
	}
}
