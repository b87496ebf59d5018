/*
 * Runs two kinds of enemy from one class, chosen by m_Type: a walking knight and the axe it
 * throws. The knight patrols a floor, pauses and turns at ledges and walls, and throws when it
 * sees the player ahead. To throw, the knight builds a LevelComponentObject of type
 * knightAxeInstance and hands it to BaseMap.SpawnEnemy, so each axe passes through Create and
 * InitDefaultValues like a placed object. Create reads attributes, PostCreate finds the platform
 * under a dynamic-collision knight, and UpdateObject sends each fixed 1/60 s step to
 * UpdateKnightAxe or UpdateAxeInstance, whose result reports when an axe should be destroyed.
 */
using UnityEngine;
using System.Collections.Generic;

/////////////////////////////////////////////////////////////////////////////////
// Class Declarations
/////////////////////////////////////////////////////////////////////////////////
public class KnightAxe : Enemy
{
	/// <summary>
	/// Parsed case-insensitively from the spawnDirection attribute; right becomes m_Direction 1 and
	/// left becomes -1.
	/// </summary>
	protected enum eDirection
	{
		right = 0,
		left
	};

	///////////////////////////////////////////////
	// Data
	///////////////////////////////////////////////
	protected eDirection	m_SpawnDirection;
	
	/// <summary>
	/// Seconds left of a 0.4 s turn pause; while it is above zero the knight does not walk or look
	/// for the player.
	/// </summary>
	private float			m_WaitTimer;
	/// <summary>
	/// For a knight, counts down 0.6 s through a throw, and the axe is released as it crosses 0.3;
	/// for an axe instance it counts up the time in flight.
	/// </summary>
	private float			m_AxeTimer;
	/// <summary>
	/// Cooldown after a throw: a new throw can start only once this has run down to zero or below.
	/// </summary>
	private float			m_AxeTimeout;
	
	/// <summary>
	/// Facing used for drawing; during a turn it flips before m_Direction does, so the last turn
	/// frames already show the new facing.
	/// </summary>
	private int				m_RenderDirection;

	protected bool m_DynamicCollision;
	/// <summary>
	/// Holds the single platform found by PostCreate, or stays null when dynamic collision is off
	/// or no floor was found, in which case null is passed to GetPoint.
	/// </summary>
	private List<DynamicComponent> m_NearbyPlatforms;

	/// <summary>
	/// Multiplies the axe's base speed of 8 units per frame; spawned axes get 0.4, giving 3.2 units
	/// per frame.
	/// </summary>
	protected float			m_AxeSpawnVelocity;

	/// <summary>
	/// Seconds the player has stayed inside the sight box without a break; any frame out of sight
	/// sets it back to zero.
	/// </summary>
	protected float m_PlayerVisibleTimer;
	protected Vector2 m_AxeVel;
	/// <summary>
	/// Axe spin in degrees, written to the transform's Z rotation each update.
	/// </summary>
	protected float m_AxeRotation;

	///////////////////////////////////////////////
	// Functions
	///////////////////////////////////////////////	
	public override void Create( GameObject ObjectRoot, LevelComponentObject ObjectInfo, string pfbName )
	{
		base.Create( ObjectRoot, ObjectInfo, pfbName );

		//Dynamic collision checks vertical movement before knight moves.
		m_DynamicCollision = ObjectInfo.GetAttributeBool( "dynamicCollision", false );	

		try
		{
			// A value other than right or left makes Enum.Parse throw, and the catch falls back to
			// right.
			m_SpawnDirection = (eDirection)System.Enum.Parse( typeof( eDirection ), ObjectInfo.GetAttributeString( "spawnDirection", "right" ), true );
		}
		catch
		{
			//Enum type not recognised
			Debug.Log( "Warning: Enemy direction type not recognised - " + ObjectInfo.GetAttributeString( "spawnDirection", "right" ) );
			m_SpawnDirection = eDirection.right;
		}

		m_AxeSpawnVelocity = ObjectInfo.GetAttributeFloat( "spawnVelocity", 1.0f );
		m_DynamicCollision = ObjectInfo.GetAttributeBool( "dynamicCollision", false );	
		
		switch( m_Type )
		{
			// Must run before InitDefaultValues, which copies the shifted start into m_XY for an
			// axe.
			case eType.knightAxeInstance:
			{
				m_StartX += 20;
				m_StartY -= 20;

				break;
			}
		}
		
		InitDefaultValues();
	}
	
	/////////////////////////////////////////////
	private void InitDefaultValues()
	{
		m_NumAnimFrames = 8;
		m_FrameU = 0;
		m_FrameV = 0;

		m_WaitTimer = 0.0f;
		// Random start phase so knights placed together don't animate in step.
		m_AnimFrame = Random.Range( 0.0f, 100.0f );

		m_AxeTimer = 0.0f;

		m_AxeRotation = Random.Range( 0.0f, 360.0f );

		m_PlayerVisibleTimer = 0.0f;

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

		switch( m_Type )
		{
			// An axe uses one sprite cell at column 8 with a middle-centre anchor, so the Z
			// rotation set in UpdateAxeInstance spins it about its centre.
			case eType.knightAxeInstance:
			{
				m_NumAnimFrames = 1;
				m_FrameU = 8;
				m_FrameV = 0;

				m_RenderSprite.anchor = SpriteRoot.ANCHOR_METHOD.MIDDLE_CENTER;
				m_XY = new Vector2( m_StartX, m_StartY );

				break;
			}
		}

		// Clearing both timers means a knight starts or resets with no throw in progress and no
		// cooldown.
		m_AxeTimer = 0.0f;
		m_AxeTimeout = 0.0f;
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
				uint StandingState = BaseMap.GetPoint( m_XY.x + 20, m_XY.y + CheckRange, ref FloorComponent );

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
		// Knights reinitialise and return false; any other type, such as a spawned axe, returns
		// true without reinitialising.
		base.Reset( BaseMap );
		
		switch( m_Type )
		{
			case eType.knightAxe:
			{
				InitDefaultValues();
				break;
			}
			
			default:
			{ 
				return true;
			}
		}
		
		return false;
	}
	
	/////////////////////////////////////////////
	public override bool UpdateObject( Map BaseMap, Player CurPlayer, BBox PlayerBBox )
	{
		bool DestroyAfterMove = false;

		// Only knights report their position through AddEnemyPosition; axes return the destroy
		// flag instead.
		switch( m_Type )
		{
			case eType.knightAxe:
			{
				UpdateKnightAxe( BaseMap, CurPlayer, PlayerBBox );
				BaseMap.AddEnemyPosition( m_XY );
				break;
			}
			
			case eType.knightAxeInstance:
			{
				DestroyAfterMove = UpdateAxeInstance( BaseMap, CurPlayer, PlayerBBox );
				break;
			}
		}

		return DestroyAfterMove;
	}

	/////////////////////////////////////////////
	private void UpdateKnightAxe( Map BaseMap, Player CurPlayer, BBox PlayerBBox )
	{
		// Fixed step: every speed and timer assumes 60 updates a second, so 95 units/s is about
		// 1.58 units per frame.
		float dt = 1.0f / 60.0f;
		float StartX = m_XY.x;
		float StartY = m_XY.y;
		float MoveDist = 95.0f;

		if( m_Direction > 0 )
		{
			StartX += MoveDist * dt;
		}
		else
		{
			StartX -= MoveDist * dt;
		}

		m_AnimFrame += dt * 17.0f;

		// Carries the knight with its platform's last movement before any collision test, and
		// shifts the candidate position by the same amount.
		if( m_NearbyPlatforms != null )
		{
			Vector2 movement = m_NearbyPlatforms[0].GetMovementLastUpdate();

			m_XY += movement;

			StartX += movement.x;
			StartY += movement.y;
		}

		//isEmpty
		if( ( BaseMap.GetPoint( m_NearbyPlatforms, m_XY.x + 20, m_XY.y + 1) & (uint)eCollisionState.Empty ) != 0 )
		{
			// Nothing under the feet: fall one unit this frame and skip walking, throwing and the
			// hit test.
			m_XY.y += 1;
		}
		else
		{
			if( m_AxeTimer > 0.0f )
			{
				// Maps the 0.6 s countdown to throw frames 0 to 5: at m_AxeTimer 0.45 it gives
				// (int)(0.15 × 16.66) = 2, and once the timer is below 0.3 the result is capped at
				// 5.
				m_OverrideAnimFrame = (int)( ( 0.6f - m_AxeTimer ) * 1.666f * 10.0f );

				if( m_OverrideAnimFrame > 5 )
				{
					m_OverrideAnimFrame = 5;
				}

				m_FrameV = 1;

				float LastAxeTimer = m_AxeTimer;
				m_AxeTimer -= dt;

				// The timer only falls during a throw, so it crosses 0.3 on one frame and each
				// throw spawns one axe.
				if( LastAxeTimer > 0.3f && m_AxeTimer <= 0.3f )
				{
					m_PlayerVisibleTimer = 0.0f;
					m_AxeTimeout = 0.75f;
					float DistToPlayer = Helpers.Vector2DistanceSqr( CurPlayer.GetPosition(), m_XY );
					// Volume falls linearly with distance: 300 units gives 0.5 and 600 or more
					// gives 0, so the 0.01 threshold mutes throws beyond about 594 units.
					float Volume = 1.0f - Mathf.Clamp( Mathf.Sqrt( DistToPlayer ), 0, 600 ) / 600.0f;

					if( Volume > 0.01f )
					{
						SoundFXManager.instance.PlaySound( "AxeThrow", Volume );
					}

					//Instance axe
					LevelComponentObject AxeInstanceObject = new LevelComponentObject();
					
					if( m_bFacingRight )
					{
						// Spawns 20 units ahead on the facing side; the sum is truncated to int
						// and then halved by integer division, e.g. x 101 facing right gives 121 /
						// 2 = 60.
						AxeInstanceObject.m_X = (int)( m_XY.x + 20.0f ) / 2;
					}
					else
					{
						AxeInstanceObject.m_X = (int)( m_XY.x - 20.0f ) / 2;
					}
					
					AxeInstanceObject.m_Y = (int)m_XY.y / 2;
					
					AxeInstanceObject.SetAttributeString( "type", "knightAxeInstance" );
					// The axe gets speed factor 0.4 and dynamicCollision false, so its wall test
					// passes a null platform list.
					AxeInstanceObject.SetAttributeFloat( "spawnVelocity", 0.4f );
					AxeInstanceObject.SetAttributeInt( "spawnDirection", m_bFacingRight ? (int)eDirection.right : (int)eDirection.left );
					AxeInstanceObject.SetAttributeBool( "dynamicCollision", false );
					
					BaseMap.SpawnEnemy( AxeInstanceObject );
				}
			}
			else
			{
				m_OverrideAnimFrame = -1;
				
				m_FrameV = 0;

				// The cooldown only runs down while no throw is in progress.
				m_AxeTimeout -= dt;
				
				//Only stand clear when facing correct direction!
				if( m_WaitTimer <= 0 )
				{
					//Rediscover platform in case we've collided with wall - rediscover sensor.
					bool bFoundFloor = false;
					
					// Scans heights StartY-3 to StartY+2; the first standable one at the feet
					// becomes StartY. At each height a point 14 units ahead and 6 lower is also
					// probed, and if it is empty the floor found so far is cancelled, so a drop
					// ahead stops the walk.
					int StartValue = - 3;
					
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
					
					// Wall test 16 units above the feet just past the front edge: x+38 when moving
					// right, x+2 when moving left; anything standable there blocks the way.
					if( bFoundFloor )
					{
						//Still standing clear?
						if( m_Direction > 0 )
						{
							//isStandable
							if( ( BaseMap.GetPoint( StartX + 38, m_XY.y - 16 ) & (uint)eCollisionState.Standable ) != 0 )
							{
								bFoundFloor = false;
								m_WaitTimer = 0.4F;
							}
						}
						else
						{
							//isStandable
							if( ( BaseMap.GetPoint( StartX + 2, m_XY.y - 16 ) & (uint)eCollisionState.Standable ) != 0 )
							{
								bFoundFloor = false;
								m_WaitTimer = 0.4F;
							}
						}
					}
					else
					{
						// No usable floor: start the 0.4 s turn pause, and leave the position
						// unchanged this frame.
						m_WaitTimer = 0.4F;
					}
					
					if( bFoundFloor )
					{
						m_XY.x = StartX;
						m_XY.y = StartY;
					}
	
					//Check for player.
					BBox Visibility = new BBox();
					
					// The sight box lies on the side the knight faces, starting at its front edge
					// at floor height.
					if( m_Direction < 0 )
					{
						Visibility.Set( StartX - 260.0f, StartY, 240.0f, -20.0f );
					}
					else
					{
						Visibility.Set( StartX + 20.0f, StartY, 260.0f, -20.0f );
					}
					
					if( Visibility.IsIntersecting( PlayerBBox ) && !CurPlayer.IsKilled() )
					{
						m_PlayerVisibleTimer += dt;
					}
					else
					{
						m_PlayerVisibleTimer = 0;
					}
					
					// The player must stay in sight longer than 0.06 s, four consecutive frames at
					// 1/60 s, and the cooldown must have expired.
					if( m_PlayerVisibleTimer > 0.06f && m_AxeTimeout <= 0.0f )
					{
						m_PlayerVisibleTimer = 0;
						m_AxeTimer = 0.6f;
					}
				}
				else
				{                    
					m_WaitTimer -= dt;
					
					//Reset knight to standing frame for directional change.
					if( m_WaitTimer <= 0 )
					{
						// When the pause ends the walking direction flips and the walk cycle
						// restarts from frame 0.
						m_WaitTimer = 0;
						m_Direction = -m_Direction;
						m_RenderDirection = m_Direction;
						
						m_OverrideAnimFrame = -1;
						m_AnimFrame = 0.0f;						
					}
					else if ( m_WaitTimer < 0.1f )
                    {
                        // Counting down from 0.4 the pause shows frames 9, 10 and 11 with the old
                        // facing, then 10 and 9 with the sprite flipped for the last 0.17 s.
                        m_RenderDirection = -m_Direction;
                        m_OverrideAnimFrame = 9;
                    }
                    else if( m_WaitTimer < 0.17f )
					{
                        m_RenderDirection = -m_Direction;
                        m_OverrideAnimFrame = 10;
					}
                    else if (m_WaitTimer < 0.25f)
                    {                        
                        m_OverrideAnimFrame = 11;
                    }
                    else if( m_WaitTimer < 0.32f )
					{                        
                        m_OverrideAnimFrame = 10;
					}
					else if( m_WaitTimer < 0.38f )
					{                        
						m_OverrideAnimFrame = 9;
					}
					else
					{						
						m_OverrideAnimFrame = -1;
					}
				}
			}

			//Now check kill state.
			//Rough collision - don't need subpixel precision here
			BBox EnemyHit = new BBox( m_XY.x + 9, m_XY.y - 37, 17, 37 );

			// The hit box is 17 wide and 37 tall above the feet, and is only tested while the
			// knight is on the ground.
			if( PlayerBBox.IsIntersecting( EnemyHit ) )
			{
				CurPlayer.SetPlayerKilled( eKilledReason.Enemy );					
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
		// Follows the platform only while m_bGravityPositive is set and a platform was found; the
		// method always returns false.
		if( m_bGravityPositive && m_NearbyPlatforms != null )
		{
			m_XY += m_NearbyPlatforms[0].GetMovementLastUpdate();
		}

		return false;
	}

	/////////////////////////////////////////////
	private bool UpdateAxeInstance( Map BaseMap, Player CurPlayer, BBox PlayerBBox )
	{
		bool DestroyAfterMove = false;
		float dt = 1.0f / 60.0f;

		m_AxeTimer += dt;

		float StartX = m_XY.x;
		float StartY = m_XY.y;
		float TransSpeed = 8.0f;
		
		switch( m_SpawnDirection )
		{
			case eDirection.left:
			{
				// Left-moving axes spin at +1080°/s and right-moving ones at -1080°/s, three turns
				// a second.
				m_AxeRotation += dt * 360.0f * 3.0f;

				StartX += m_AxeSpawnVelocity * -TransSpeed;
				StartY += m_AxeSpawnVelocity * 0.0f; 
				
				// No wall test until the axe is more than 42 units from its start, e.g. after 14
				// frames at 3.2 units per frame.
				if( Mathf.Abs( StartX - m_StartX ) > 42.0f )
				{
					// Any point that is not empty, 20 units behind the axe's position, ends its
					// flight; only the platform argument passed to GetPoint differs between the
					// two branches.
					if( m_DynamicCollision )
					{
						//isEmpty
						if( ( BaseMap.GetPoint( StartX + 20, StartY ) & (uint)eCollisionState.Empty ) == 0 )
						{
							DestroyAfterMove = true;
						}
					}
					else
					{
						//isEmpty
						if( ( BaseMap.GetPoint( null, StartX + 20, StartY ) & (uint)eCollisionState.Empty ) == 0 )
						{
							DestroyAfterMove = true;
						}
					}
				}
				
				break;
			}
			
			case eDirection.right:
			{
				m_AxeRotation -= dt * 360.0f * 3.0f;

				StartX += m_AxeSpawnVelocity * TransSpeed;
				StartY += m_AxeSpawnVelocity * 0.0f; 
				
				if( Mathf.Abs( StartX - m_StartX ) > 42.0f )
				{
					if( m_DynamicCollision )
					{
						//isEmpty
						if( ( BaseMap.GetPoint( StartX - 20, StartY ) & (uint)eCollisionState.Empty ) == 0 )
						{
							DestroyAfterMove = true;
						}
					}
					else
					{
						//isEmpty
						if( ( BaseMap.GetPoint( null, StartX - 20, StartY ) & (uint)eCollisionState.Empty ) == 0 )
						{
							DestroyAfterMove = true;
						}
					}
				}
				
				break;
			}
		}

		m_GameObject.transform.eulerAngles = new Vector3( 0, 0, m_AxeRotation );

		//Now modify enemy position
		m_XY.x = StartX;
		m_XY.y = StartY;

		if( m_SpawnDirection == eDirection.left || m_SpawnDirection == eDirection.right )
		{
			//Very rough
			BCircle Apex = new BCircle( m_XY.x, m_XY.y, 15.0f );
			
			// Kill circle of radius 15 around the axe, tested after this frame's move.
			if( PlayerBBox.IsIntersecting( Apex ) )
			{
				CurPlayer.SetPlayerKilled( eKilledReason.Enemy );
			}
		}

		// True tells UpdateObject's caller the axe should be destroyed.
		return DestroyAfterMove;
	}
}
