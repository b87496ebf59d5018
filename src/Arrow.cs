/*
 * Runs a single Enemy as one of two kinds chosen by m_Type: an "arrow" launcher or an
 * "arrowInstance" projectile. The launcher counts down and, when the player is near, spawns a
 * projectile by filling a new LevelComponentObject with its own attributes and handing it to
 * Map.SpawnEnemy; the projectile's Create reads those attributes back. Each projectile moves in a
 * straight line at a fixed 1/60 s step and kills the player on contact. It asks to be removed once
 * a sampled foreground point lacks the eBLOCK bit, playing a distance-scaled sound.
 */
using UnityEngine;
using System;

public class Arrow : Enemy
{
    /// <summary>
    /// The declaration order matters: InitDefaultValues uses (int)direction as the sprite column,
    /// so right, left, up and down pick columns 0 to 3.
    /// </summary>
    protected enum eDirection
    {
        right,
        left,
        up,
        down,
    }

	protected eDirection		m_ArrowSpawnDirection;
	/// <summary>
	/// Launcher's reload time in seconds, from "spawnDelay".
	/// </summary>
	protected float				m_ArrowSpawnCountdown;
	/// <summary>
	/// Initial countdown from "timeOffset"; it lets launchers in one level fire out of step, and
	/// Reset restores it.
	/// </summary>
	protected float				m_StartArrowCurrentTimer;
	protected float				m_ArrowCurrentTimer;
	protected float				m_ArrowSpawnVelocity;
	protected Vector2			m_ArrowVel;
	protected float				m_ArrowRotation;
	protected float				m_ArrowTimer;
	protected bool				m_DynamicCollision;
	
	
	public override void Create( GameObject ObjectRoot, LevelComponentObject ObjectInfo, string pfbName )
	{
		base.Create( ObjectRoot, ObjectInfo, pfbName );
		
		try
		{
			// Enum.Parse ignores case here. A name it cannot parse is logged and falls back to
			// right.
			m_ArrowSpawnDirection = (eDirection)System.Enum.Parse(typeof(eDirection), ObjectInfo.GetAttributeString( "spawnDirection", "right" ), true);
		}
		catch
		{
			Debug.Log("Warning: Arrow direction type not recognised - " + ObjectInfo.GetAttributeString( "spawnDirection", "right" ) );
			m_ArrowSpawnDirection = eDirection.right;
		}
		
		m_ArrowSpawnCountdown				 = ObjectInfo.GetAttributeFloat( "spawnDelay", 1.0f );
		m_ArrowSpawnVelocity				 = ObjectInfo.GetAttributeFloat( "spawnVelocity", 1.0f );
		m_StartArrowCurrentTimer			 = ObjectInfo.GetAttributeFloat( "timeOffset", 0.0f );
		m_DynamicCollision					 = ObjectInfo.GetAttributeBool( "dynamicCollision", false );

		
		// Only projectiles are shifted by +20 in X and -20 in Y from their start point, before
		// InitDefaultValues copies the start point into m_XY.
		switch( m_Type )
		{
			case eType.arrowInstance:
            {
				m_StartX +=20;
				m_StartY -=20;
				break;
            }
		}
		
		
		InitDefaultValues();
	}
	
	private void InitDefaultValues()
	{
		m_ArrowCurrentTimer	= m_StartArrowCurrentTimer;
		
		switch( m_Type )
		{
			case eType.arrowInstance:
            {
				m_NumAnimFrames = 1;
				m_FrameU = 0 + (int)m_ArrowSpawnDirection;
				m_FrameV = 0;
				
				m_RenderSprite.anchor = SpriteRoot.ANCHOR_METHOD.MIDDLE_CENTER;
				m_XY = new Vector2( m_StartX, m_StartY );	
				break;
            }

			case eType.arrow:
				m_NumAnimFrames = 0;
				m_FrameU = -1;
				m_FrameV = -1;
				
				m_RenderSprite.anchor = SpriteRoot.ANCHOR_METHOD.MIDDLE_CENTER;
	            break;
		}
		
		m_ArrowTimer = 0.0f;
		m_bFacingRight = false;
	}

	/// <summary>
	/// Only launchers are reinitialised here. The method returns true for a projectile and false
	/// for a launcher.
	/// </summary>
	public override bool Reset( Map BaseMap )
	{
		base.Reset( BaseMap );
		
		if( m_Type == eType.arrow )
		{
			InitDefaultValues();
		}
		else
			return true;

		return false;
	}
	
	/// <summary>
	/// Returns true only when a projectile should be removed; a launcher always returns false.
	/// </summary>
	public override bool UpdateObject( Map BaseMap, Player CurPlayer, BBox PlayerBBox )
	{
		bool bKill = false;
		
		switch( m_Type )
		{
			case eType.arrow:
				UpdateArrow( BaseMap, CurPlayer, PlayerBBox );
				break;
				
			case eType.arrowInstance:
				bKill = UpdateArrowInstance( BaseMap, CurPlayer, PlayerBBox );
				break;
		}
		
		return bKill;
	}
	
	private bool UpdateArrowInstance( Map BaseMap, Player CurPlayer, BBox PlayerBBox )
	{
		bool bKillArrow = false;
		float deltaTime				= 1.0f / 60.0f;
		
      	m_ArrowTimer				+= deltaTime;
		
		float X						= m_XY.x;
		float Y						= m_XY.y;
		// Each update moves the projectile spawnVelocity * 8 units along its direction; a negative
		// velocity reverses it. With velocity 1 it passes the 42-unit threshold below on the 6th
		// update, since 5*8=40 and 6*8=48.
		float Speed					= 8f;

		switch( m_ArrowSpawnDirection )
		{
			case eDirection.left:
            {
				Y					+= m_ArrowSpawnVelocity * 0.0f;
				X					+= m_ArrowSpawnVelocity * -Speed;
				
				// No wall test happens until the projectile is more than 42 units from its start.
				if( Mathf.Abs( X - m_StartX ) > 42 )
				{
					if( m_DynamicCollision == true )
					{
						// The probe sits 20 units behind the current position, toward the
						// launcher. Dynamic collision uses the three-argument GetPoint; otherwise
						// the overload with null and 0 is used.
						if( (BaseMap.GetPoint( X+20, Y, eCollisionLayer.Foreground ) & (uint)(CollisionSet.eBLOCK) ) == 0 )
						{
							bKillArrow = true;
						}
					}
					else
					{
						if( ( BaseMap.GetPoint(null, X+20, Y, eCollisionLayer.Foreground, 0.0f ) & (uint)(CollisionSet.eBLOCK) ) == 0 )
						{
							bKillArrow = true;
						}
					}
				}
				
				break;
            }
			
			
			case eDirection.right:
            {
				Y					+= m_ArrowSpawnVelocity * 0.0f;
				X					+= m_ArrowSpawnVelocity * Speed;
				
				if( Mathf.Abs( X - m_StartX ) > 42 )
				{
					if( m_DynamicCollision == true )
					{
						if( (BaseMap.GetPoint( X-20, Y, eCollisionLayer.Foreground ) & (uint)(CollisionSet.eBLOCK) ) == 0 )
						{
							bKillArrow = true;
						}
					}
					else
					{
						if( ( BaseMap.GetPoint(null, X-20, Y, eCollisionLayer.Foreground, 0.0f ) & (uint)(CollisionSet.eBLOCK) ) == 0 )
						{
							bKillArrow = true;
						}
					}
				}
				
				break;
            }
			
			case eDirection.up:
            {
				Y					+= m_ArrowSpawnVelocity * -Speed;
				X					+= m_ArrowSpawnVelocity * 0.0f;
				
				if( Mathf.Abs( Y - m_StartY ) > 42)
				{
					if( m_DynamicCollision == true )
					{
						if( (BaseMap.GetPoint( X, Y+20, eCollisionLayer.Foreground ) & (uint)(CollisionSet.eBLOCK) ) == 0 )
						{
							bKillArrow = true;
						}
					}
					else
					{
						if( ( BaseMap.GetPoint(null, X, Y+20, eCollisionLayer.Foreground, 0.0f ) & (uint)(CollisionSet.eBLOCK) ) == 0  )
						{
							bKillArrow = true;
						}
					}
				}
				
				break;
            }
			
			
			case eDirection.down:
            {
				Y					+= m_ArrowSpawnVelocity * Speed;
				X					+= m_ArrowSpawnVelocity * 0.0f;
				
				if( Mathf.Abs( Y - m_StartY ) > 42)
				{
					if( m_DynamicCollision == true )
					{
						if( (BaseMap.GetPoint( X, Y-20, eCollisionLayer.Foreground ) & (uint)(CollisionSet.eBLOCK) ) == 0 )
						{
							bKillArrow = true;
						}
					}
					else
					{
						if( ( BaseMap.GetPoint(null, X, Y-20, eCollisionLayer.Foreground, 0.0f ) & (uint)(CollisionSet.eBLOCK) ) == 0  )
						{
							bKillArrow = true;
						}
					}
				}
				
				break;
            }
		}	
		
		m_XY.x = X;
		m_XY.y = Y;
		
      	// The hit box is 40x6 centred on m_XY for horizontal flight, or 6x40 for vertical flight.
      	// The player is still killed on the frame the projectile is removed.
      	if( (m_ArrowSpawnDirection == eDirection.left) || (m_ArrowSpawnDirection == eDirection.right) )
		{
			BBox ArrowBBox = new BBox( m_XY.x - 20, m_XY.y - 3, 40,6 );
			
			if( PlayerBBox.IsIntersecting( ArrowBBox ) )
			{
				CurPlayer.SetPlayerKilled( eKilledReason.Enemy );
			}
		}
		
      	if( (m_ArrowSpawnDirection == eDirection.up) || (m_ArrowSpawnDirection == eDirection.down) )
		{
			BBox ArrowBBox = new BBox( m_XY.x - 3, m_XY.y - 20, 6, 40 );
			
			if( PlayerBBox.IsIntersecting( ArrowBBox ) )
			{
				CurPlayer.SetPlayerKilled( eKilledReason.Enemy );
			}
		}
		


		
		if (bKillArrow)
		{
			float distanceSqr 			= Helpers.Vector2DistanceSqr(CurPlayer.GetPosition(),m_XY);
			
			// The volume falls off linearly: 0 units gives 1, 300 gives 0.5 and 600 or more gives
			// 0. The 0.01 cutoff mutes sounds beyond about 594 units.
			float vol 					= 1f - Mathf.Clamp(Mathf.Sqrt(distanceSqr), 0f, 600f) / 600f;
			if (vol > 0.01f)
			{
				SoundFXManager.instance.PlaySound("ArrowHitWall", vol, true);
			}
		}
		
		return bKillArrow;
	}
	
	private void UpdateArrow( Map BaseMap, Player CurPlayer, BBox PlayerBBox )
	{
      	float deltaTime			= 1.0f / 60.0f;
      	
		// A timeOffset of 0 does not fire at once: the timer must first drop below zero. After
		// each shot it reloads to spawnDelay.
		if( m_ArrowCurrentTimer < 0.0f )
		{
			m_ArrowCurrentTimer = m_ArrowSpawnCountdown;
			
			float distanceSqr = Helpers.Vector2DistanceSqr(CurPlayer.GetPosition(),m_XY);
			// 6502500 is 2550 squared, so projectiles spawn only within 2550 units of the player.
			// The timer reloads even when nothing spawns.
			if (distanceSqr < 6502500f)
			{
  				LevelComponentObject NewArrow 			= new LevelComponentObject();
  			
				// The new projectile's position is this launcher's start position halved.
				NewArrow.m_X							= m_StartX / 2;
				NewArrow.m_Y							= m_StartY / 2;
				NewArrow.SetAttributeString( "type", "arrowInstance" );
				NewArrow.SetAttributeFloat( "spawnVelocity", m_ArrowSpawnVelocity );
				// The direction is written as its integer value, which Enum.Parse in Create also
				// accepts.
				NewArrow.SetAttributeInt( "spawnDirection", (int)m_ArrowSpawnDirection );
				NewArrow.SetAttributeBool( "dynamicCollision", m_DynamicCollision);
				
				BaseMap.SpawnEnemy( NewArrow );

				float vol = 1f - Mathf.Clamp(Mathf.Sqrt(distanceSqr), 0f, 600f) / 600f;
				if (vol > 0.01f)
				{
					SoundFXManager.instance.PlaySound("ArrowFired", vol, true);
					
					// The smoke puff appears only when the sound was audible and
					// Helpers.IsHighPowered is true.
					if (Helpers.IsHighPowered())
					{
						// The map Y is negated for the transform, and the puff is set at depth
						// 450.
						Vector3				vPos		= new Vector3( m_XY.x+20, -(m_XY.y-20), 450);
						GameObject			Obj			= GamePrefabStore.instance.CreatePrefab( "pfbFXGenericSmokePuff" );
						float				zRot		= 0f;
						float				xOffset		= 0f;
						float				yOffset		= 0f;
						
						// The puff moves 10 units toward the firing direction and is rotated about
						// Z to match it.
						switch( m_ArrowSpawnDirection )
						{
							case eDirection.left:
				            {
								zRot		= 90f;
								xOffset		= -10f;
								break;
				            }
							case eDirection.right:
				            {
								zRot		= -90f;
								xOffset		= 10f;
								break;
				            }
							
							case eDirection.up:
				            {
								yOffset 	= 10f;
								zRot		= 0f;
								break;
				            }
							
							case eDirection.down:
				            {
								yOffset 	= -10f;
								zRot		= 180f;
								break;
				            }
            			}
						
						vPos.x += xOffset;
						vPos.y += yOffset;
						
						Obj.transform.position = vPos;
						Obj.transform.eulerAngles = new Vector3( 0f, 0f, zRot );
					}
				}
			}
		}
		else
		{
			m_ArrowCurrentTimer -= deltaTime;
		}
 	}            
}
