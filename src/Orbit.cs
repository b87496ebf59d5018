/*
 * Moves an enemy round a circle centred on its start point at a constant angular speed, and kills
 * the player on touching it. Create converts the angle and speed attributes from degrees to
 * radians, InitDefaultValues places the enemy at the start angle, and each update recomputes the
 * position from the angle and then advances it.
 */
using UnityEngine;

/////////////////////////////////////////////////////////////////////////////////
// Class Declarations
/////////////////////////////////////////////////////////////////////////////////
public class Orbit : Enemy
{
	///////////////////////////////////////////////
	// Data
	///////////////////////////////////////////////
	
	protected float m_StartAngle;
	protected float m_Angle;
	protected float m_Speed;
	protected float m_Radius;

	///////////////////////////////////////////////
	// Functions
	///////////////////////////////////////////////	
	public override void Create( GameObject ObjectRoot, LevelComponentObject ObjectInfo, string pfbName )
	{
		base.Create( ObjectRoot, ObjectInfo, pfbName );
		
		m_StartAngle = ObjectInfo.GetAttributeFloat( "angle", 0.0f ) * Mathf.Deg2Rad;
		m_Radius = ObjectInfo.GetAttributeFloat( "radius", 60.0f );
		m_Speed = ObjectInfo.GetAttributeFloat( "speed", 180.0f ) * Mathf.Deg2Rad;
		
		InitDefaultValues();
	}
	
	/////////////////////////////////////////////
	private void InitDefaultValues()
	{
		m_Angle = m_StartAngle;

		m_NumAnimFrames = 1;
		m_FrameU = 0;
		m_FrameV = 0;

		// Angle 0 puts the enemy m_Radius units toward negative y from the centre, and 90° puts it
		// m_Radius units toward positive x.
		float OffsetX = Mathf.Sin( m_Angle ) * m_Radius;
		float OffsetY = -Mathf.Cos( m_Angle ) * m_Radius;

		OffsetX += m_StartX;
		OffsetY += m_StartY;
        
		m_XY.x = OffsetX;
		m_XY.y = OffsetY;
	}
	
	/////////////////////////////////////////////
	public override bool Reset( Map BaseMap )
	{
		base.Reset( BaseMap );
												
		InitDefaultValues();
		
		return false;
	}
	
	/////////////////////////////////////////////
	public override void PostCreate( Map BaseMap )
	{
		base.PostCreate( BaseMap );
	}
	
	/////////////////////////////////////////////
	public override bool UpdateObject( Map BaseMap, Player CurPlayer, BBox PlayerBBox )
	{
		UpdateOrbit( BaseMap, CurPlayer, PlayerBBox );
		
		return false;
	}
	
	/////////////////////////////////////////////
	private void UpdateOrbit( Map BaseMap, Player CurPlayer, BBox PlayerBBox )
	{
		float dt = 1.0f / 60.0f;

		m_AnimFrame += dt * 5.0f;

		// The position uses the angle from before this frame's step, so the drawn point trails
		// m_Angle by one step.
		float OffsetX = Mathf.Sin( m_Angle ) * m_Radius;
		float OffsetY = -Mathf.Cos( m_Angle ) * m_Radius;

		OffsetX += m_StartX;
		OffsetY += m_StartY;
        
		// The default 180°/s is π rad/s: 3° per frame, so one loop takes 2 s.
		m_Angle += m_Speed * dt;

		float PIDouble = 2.0f * Mathf.PI;

		//Wrap
		if( m_Angle < 0 )
		{
			// One add or subtract keeps the angle within 0 to 2π, as long as one step is smaller
			// than 2π.
			m_Angle += PIDouble;
		}

		if( m_Angle > PIDouble )
		{
			m_Angle -= PIDouble;
		}

		//Now modify enemy position
		m_XY.x = OffsetX;
		m_XY.y = OffsetY;

		{			
			//Rough collision - don't need subpixel precision here
			BCircle EnemyHit = new BCircle( m_XY.x + 18, m_XY.y - 40 + 20, 14.0f );
			
			// Hit circle of radius 14, centred 18 right of and 20 above the position.
			if( PlayerBBox.IsIntersecting( EnemyHit ) )
			{
				CurPlayer.SetPlayerKilled( eKilledReason.Enemy );					
			}
		}

		m_bFacingRight = false;
	}	
}
