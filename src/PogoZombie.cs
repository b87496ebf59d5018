/*
 * Drives a zombie that bounces along a floor on a pogo stick, reverses at drops and walls, and
 * kills the player on contact. It keeps two positions: m_InternalXY is the walking position used
 * for every floor and wall test, and m_XY is the drawn and hit-tested position, the same point
 * lifted by a sine hop of up to 90 units. PostCreate finds the platform below for dynamic
 * collision, and both the active and inactive updates carry the zombie with that platform.
 */
using UnityEngine;
using System.Collections.Generic;

/////////////////////////////////////////////////////////////////////////////////
// Class Declarations
/////////////////////////////////////////////////////////////////////////////////
public class PogoZombie : Enemy
{
	protected enum eDirection
	{
		right = 0,
		left
	};

	///////////////////////////////////////////////
	// Data
	///////////////////////////////////////////////
	protected eDirection	m_SpawnDirection;

	private float			m_WaitTimer;
	
	private int				m_RenderDirection;

	protected bool m_DynamicCollision;
	/// <summary>
	/// Only the fractional part sets the starting hop phase, e.g. 1.25 starts a quarter of the way
	/// through a hop.
	/// </summary>
	protected float m_TimeOffset;

	private Vector2 m_InternalXY;
	/// <summary>
	/// Hop phase from 0 to 1: 0 is on the ground and 0.5 the top of the hop.
	/// </summary>
	protected float m_JumpingRot;
	private List<DynamicComponent> m_NearbyPlatforms;

	///////////////////////////////////////////////
	// Functions
	///////////////////////////////////////////////	
	public override void Create( GameObject ObjectRoot, LevelComponentObject ObjectInfo, string pfbName )
	{
		base.Create( ObjectRoot, ObjectInfo, pfbName );
		
		m_DynamicCollision = ObjectInfo.GetAttributeBool( "dynamicCollision", false );	
		m_TimeOffset = ObjectInfo.GetAttributeFloat( "timeOffset", 0 );	
		m_InternalXY = m_XY;
		
		try
		{
			m_SpawnDirection = (eDirection)System.Enum.Parse( typeof( eDirection ), ObjectInfo.GetAttributeString( "spawnDirection", "right" ), true );
		}
		catch
		{
			//Enum type not recognised
			Debug.Log( "Warning: Enemy direction type not recognised - " + ObjectInfo.GetAttributeString( "spawnDirection", "right" ) );
			m_SpawnDirection = eDirection.right;
		}
		
		InitDefaultValues();
	}
	
	/////////////////////////////////////////////
	private void InitDefaultValues()
	{
		// Rebuilds the walking position from m_XY, here and in Create.
		m_InternalXY = m_XY;
		m_NumAnimFrames = 1;
		m_FrameU = 0;
		m_FrameV = 2;
		
		m_WaitTimer = 0.0f;
		
		m_JumpingRot = m_TimeOffset % 1.0f;
		
		m_AnimFrame = Random.Range( 0.0f, 100.0f );

		if( m_SpawnDirection == eDirection.right )
		{
			m_bFacingRight = true;
			m_Direction = 1;
		}
		else
		{
			m_Direction = -1;
			m_bFacingRight = false;
		}

		m_RenderDirection = m_Direction;
	}
	
	/////////////////////////////////////////////
	public override void PostCreate( Map BaseMap )
	{
		if( m_DynamicCollision )
		{
			DynamicComponent FloorComponent = null;

			//Get component range.
			for( float CheckRange = 1; CheckRange < 60; CheckRange += 3 )
			{
				// Probes from the walking position, 1 to 58 units below a point 20 to its right,
				// in steps of 3.
				uint StandingState = BaseMap.GetPoint( m_InternalXY.x + 20, m_InternalXY.y + CheckRange, ref FloorComponent );

				//isStandable
				if( ( StandingState & (uint)eCollisionState.Standable ) != 0 )
				{
					m_NearbyPlatforms = new List<DynamicComponent>();
					m_NearbyPlatforms.Add( FloorComponent );
					
					//Found range
					break;
				}
			}
		}
	}
	
	/////////////////////////////////////////////
	public override bool Reset( Map BaseMap )
	{
		base.Reset( BaseMap );
												
		InitDefaultValues();
		
		return false;
	}
	
	/////////////////////////////////////////////
	public override bool UpdateObject( Map BaseMap, Player CurPlayer, BBox PlayerBBox )
	{
		UpdatePogoZombie( BaseMap, CurPlayer, PlayerBBox );
		BaseMap.AddEnemyPosition( m_XY );
		
		return false;
	}
	
	/////////////////////////////////////////////
	private void UpdatePogoZombie( Map BaseMap, Player CurPlayer, BBox PlayerBBox )
	{
		float dt = 1.0f / 60.0f;
		float StartX = m_InternalXY.x;
		float StartY = m_InternalXY.y;
		float PogoSpeed = 1.0f;
		// 75 units/s is 1.25 units per frame at the fixed step.
		float MoveDist = 75.0f * PogoSpeed;
		
		if( m_Direction > 0 )
		{
			StartX += MoveDist * dt;
		}
		else
		{
			StartX -= MoveDist * dt;
		}

		m_AnimFrame += dt * 12.0f * PogoSpeed;
		// 0.85 hops per second, so one hop lasts about 1.18 s.
		m_JumpingRot += dt * 0.85f;
		m_JumpingRot %= 1.0f;

		if( m_NearbyPlatforms != null )
		{
			Vector2 movement = m_NearbyPlatforms[0].GetMovementLastUpdate();
			
			m_InternalXY += movement;
			
			StartX += movement.x;
			StartY += movement.y;
		}

		//isEmpty
		if( ( BaseMap.GetPoint( m_NearbyPlatforms, m_InternalXY.x + 20, m_InternalXY.y + 1) & (uint)eCollisionState.Empty ) != 0 )
		{
			// While falling only the walking position moves; m_XY and the hit test are left
			// unchanged that frame.
			m_InternalXY.y += 1;
		}
		else
		{
			m_OverrideAnimFrame = -1;
			
			//Rediscover platform in case we've collided with wall - rediscover sensor.
			bool bFoundFloor = false;
			
			int StartValue = - 3;
			
			// Same floor and drop scan as the knight, around heights StartY-3 to StartY+2.
			for( int v = StartValue; v < 3; v++ )
			{
				float CheckHeight = StartY + v;

				//isStandable
				if( ( BaseMap.GetPoint( m_NearbyPlatforms, StartX + 20, CheckHeight ) & (uint)eCollisionState.Standable ) != 0 && !bFoundFloor )
				{
					StartY = CheckHeight;
					bFoundFloor = true;
				}
				
				float CheckFront = m_Direction * 14.0f;

				//isEmpty
				if( ( BaseMap.GetPoint( m_NearbyPlatforms, StartX + 20 + CheckFront, CheckHeight + 6 ) & (uint)eCollisionState.Empty ) != 0 )
				{
					//Only found if not standing inside another component - need a clear line.
					bFoundFloor = false;
				}
			}
			
			if( bFoundFloor )
			{
				//Still standing clear?
				if( m_Direction > 0 )
				{
					//isStandable
					if( ( BaseMap.GetPoint( StartX + 38, m_InternalXY.y - 16 ) & (uint)eCollisionState.Standable ) != 0 )
					{
						bFoundFloor = false;
						m_Direction = -m_Direction;
						m_RenderDirection = m_Direction;
					}
				}
				else
				{
					//isStandable
					if( ( BaseMap.GetPoint( StartX + 2, m_InternalXY.y - 16 ) & (uint)eCollisionState.Standable ) != 0 )
					{
						bFoundFloor = false;
						m_Direction = -m_Direction;
						m_RenderDirection = m_Direction;
					}
				}
			}
			else
			{
                // With no usable floor the zombie reverses at once, with no pause, and its
                // position is left unchanged this frame.
                m_Direction = -m_Direction;
                m_RenderDirection = m_Direction;
			}
			
			if( bFoundFloor )
			{
				m_InternalXY.x = StartX;
				m_InternalXY.y = StartY;
			}
			
			m_XY.x = m_InternalXY.x;
			// Hop lift is sin(rot × 3.141) × 90: rot 0.5 lifts 90 units and rot 0.25 about 63.6.
			m_XY.y = m_InternalXY.y - Mathf.Sin( m_JumpingRot * 3.141f ) * 90.0f;
			
			{			
				//Rough collision - don't need subpixel precision here
				BBox EnemyHit = new BBox( m_XY.x + 9, m_XY.y - 34, 17, 34 );

				// The 17 × 34 hit box follows the drawn position, so it rises and falls with the
				// hop.
				if( PlayerBBox.IsIntersecting( EnemyHit ) )
				{
					CurPlayer.SetPlayerKilled( eKilledReason.Enemy );					
				}
			}
		}
		
		//Can reverse direction so handle flipping outside axeattack
		if( m_RenderDirection > 0 )
		{
			m_bFacingRight = true;
		}
		else
		{
			m_bFacingRight = false;
		}
	}
	
	/////////////////////////////////////////////
	public override bool UpdateInactiveObject( Map BaseMap, Player CurPlayer, BBox PlayerBBox )
	{
		if( m_NearbyPlatforms != null )
		{
			// Moves both m_XY and m_InternalXY, so the next active update recomputes m_XY
			// from a logical position that followed the platform.
			Vector2 movement = m_NearbyPlatforms[0].GetMovementLastUpdate();
			m_XY += movement;
			m_InternalXY += movement;
		}

		return false;
	}	
}
