/*
 * Moves an enemy along one of three closed curves around its start point and kills the player on
 * touching a small box there. The curve is picked by a static path index shared by every
 * OrbitEight: releasing A, S or D during any instance's update sets it to 0, 1 or 2, which
 * switches all instances at once. Each update evaluates the chosen curve at m_Angle, adds the
 * start point and then advances the angle by m_Speed.
 */
using UnityEngine;

/////////////////////////////////////////////////////////////////////////////////
// Class Declarations
/////////////////////////////////////////////////////////////////////////////////
public class OrbitEight : Enemy
{
	///////////////////////////////////////////////
	// Data
	///////////////////////////////////////////////
	
	protected float m_StartAngle;
	/// <summary>
	/// Path shape comes from the shared static m_PathIndex, not from these fields. m_Radius, m_EightX and
	/// m_EightY do not shape the path drawn by the update.
	/// </summary>
	protected float m_Angle;
	protected float m_Speed;
	protected float m_Radius;
	protected int m_EightX;
	protected int m_EightY;

	/// <summary>
	/// One value for every instance; InitDefaultValues never touches it, so it keeps its value
	/// through Reset.
	/// </summary>
	private static int m_PathIndex = 0;
	
	///////////////////////////////////////////////
	// Functions
	///////////////////////////////////////////////	
	public override void Create( GameObject ObjectRoot, LevelComponentObject ObjectInfo, string pfbName )
	{
		base.Create( ObjectRoot, ObjectInfo, pfbName );
		
		m_StartAngle = ObjectInfo.GetAttributeFloat( "angle", 0.0f ) * Mathf.Deg2Rad;
		m_Radius = ObjectInfo.GetAttributeFloat( "radius", 60.0f );
		m_Speed = ObjectInfo.GetAttributeFloat( "speed", 180.0f ) * Mathf.Deg2Rad;
		
		m_EightX = ObjectInfo.GetAttributeInt( "eightX", 2 );
		m_EightY = ObjectInfo.GetAttributeInt( "eightY", 1 );
		
		InitDefaultValues();
	}
	
	/////////////////////////////////////////////
	private void InitDefaultValues()
	{
		m_Angle = m_StartAngle;

		m_NumAnimFrames = 1;
		m_FrameU = 0;
		m_FrameV = 0;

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
		UpdateOrbitEight( BaseMap, CurPlayer, PlayerBBox );
		
		return false;
	}
	
	/////////////////////////////////////////////
	private void UpdateOrbitEight( Map BaseMap, Player CurPlayer, BBox PlayerBBox )
	{		
		if(Input.GetKeyUp(KeyCode.A)) m_PathIndex = 0;
		if(Input.GetKeyUp(KeyCode.S)) m_PathIndex = 1;
		if(Input.GetKeyUp(KeyCode.D)) m_PathIndex = 2;
		
		// Keeps the index within 0 to 2.
		m_PathIndex %= 3;
		
		float dt = 1.0f / 60.0f;

		m_AnimFrame += dt * 5.0f;
		
		float outerR = 4f;
		float rollR = 1.8f;
		float penD = 1.2f;
		float cscale = 15f;
		
		// After scaling, outerR is 60, rollR 27 and penD 18, so the inner frequency (60 - 27) / 27
		// is 11/9.
		outerR *= cscale;
		rollR *= cscale;
		penD *= cscale;
		
		// 8
		float OffsetX = (outerR - rollR) * Mathf.Cos(m_Angle) 
				+ penD * Mathf.Cos((outerR - rollR) / rollR * m_Angle);
		// Path 0: x = 33cos a + 18cos(11a/9), y = 60sin a - 18sin(11a/9); y swings wider than x.
		// With the 11/9 ratio the curve closes after a grows by 18π, 18 s at the default 180°/s.
		float OffsetY = outerR * Mathf.Sin(m_Angle)
				- penD * Mathf.Sin((outerR - rollR) / rollR * m_Angle);
		
		// Circle of Life
		if(m_PathIndex == 1) {
			// Path 1 uses 33 for both axes, so the same rosette loops evenly, with the same 18π
			// period.
			OffsetX = (outerR - rollR) * Mathf.Cos(m_Angle) 
					+ penD * Mathf.Cos((outerR - rollR) / rollR * m_Angle);
			OffsetY = (outerR - rollR) * Mathf.Sin(m_Angle)
					- penD * Mathf.Sin((outerR - rollR) / rollR * m_Angle);
		}
		
		
		
		// +
		float plusWidth = 60f;
		float plusHeight = 30f;
		float plusA = m_Angle;
		if(m_PathIndex == 2) {
			// Path 2: x = 30 + 30cos a + 30cos 2a, y = 30sin a + 30sin 2a, repeating every 2π; at
			// a = 0 it gives (90, 0).
			OffsetX = plusWidth / 2 + plusHeight * Mathf.Cos(plusA) 
					+ plusWidth / 2 * Mathf.Cos(2 * plusA);
			OffsetY = plusHeight * Mathf.Sin(plusA)
					+ plusWidth / 2 * Mathf.Sin(2 * plusA);
		}
		
		
		// combine
		OffsetX += m_StartX;
		OffsetY += m_StartY;
		
		// The angle is never wrapped; every curve above is periodic in it.
		m_Angle += m_Speed * dt;
		
		//Now modify enemy position
		m_XY.x = OffsetX;
		m_XY.y = OffsetY;

		{			
			//Rough collision - don't need subpixel precision here
			BBox EnemyHit = new BBox( m_XY.x + 15, m_XY.y - 40 + 15, 12, 12 );
			
			// The hit box is 12 × 12, offset 15 right of and 25 above the position.
			if( PlayerBBox.IsIntersecting( EnemyHit ) )
			{
				CurPlayer.SetPlayerKilled( eKilledReason.Enemy );					
			}
		}

		m_bFacingRight = false;
	}	
}
