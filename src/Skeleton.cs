using System;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Walking enemy that patrols a ledge, pauses and turns at walls, drops or low ceilings, and can
/// ride the platform found under its spawn point.
/// </summary>
public class Skeleton : Enemy
{
	protected enum eDirection
	{
					right,
					left
	}

	protected eDirection m_SpawnDirection;

	private float m_WaitTimer;

	private int m_RenderDirection;

	protected bool m_DynamicCollision;
	private List<DynamicComponent> m_NearbyPlatforms;

	public override void Create(GameObject ObjectRoot, LevelComponentObject ObjectInfo, string pfbName)
	{
		base.Create(ObjectRoot, ObjectInfo, pfbName);

		// When set, PostCreate looks under the spawn point for a floor component so the skeleton
		// can ride it.
		m_DynamicCollision = ObjectInfo.GetAttributeBool("dynamicCollision", false);

		// DIRECTION
		try
		{
			// Parsing ignores case, so "Left" and "left" both match; any other text falls back to
			// facing right.
			m_SpawnDirection = (eDirection)Enum.Parse(typeof(eDirection), ObjectInfo.GetAttributeString("spawnDirection", "right"), true);
		}
		catch
		{
			Debug.Log("Warning: Enemy direction type not recognised - " + ObjectInfo.GetAttributeString("spawnDirection", "right"));
			m_SpawnDirection = eDirection.right;
		}
		InitDefaultValues();
	}

	void InitDefaultValues()
	{
		m_NumAnimFrames = 8;
		m_FrameU = 0;
		m_FrameV = 0;
		m_WaitTimer = 0.0f;
		// A random start frame keeps several skeletons from walking in step.
		m_AnimFrame =
				UnityEngine.Random.Range(0.0f, 100.0f);

		if (m_SpawnDirection == eDirection.right)
		{
			m_bFacingRight = true;
			m_Direction = 1;
		}
		else
		{
			m_Direction = -1;
			m_bFacingRight = false;
		}
		// The render direction follows the walk direction except during the turn animation, when
		// it flips early.
		m_RenderDirection = m_Direction;
	}

	/// <summary>
	/// Probes downward from 1 to 58 pixels in 3-pixel steps below the feet, and keeps only the
	/// first component that reports a floor.
	/// </summary>
	public override void PostCreate(Map BaseMap)
	{
		// If we have marked this for dynamic collision check our spawn point
		if (m_DynamicCollision == true)
		{
			DynamicComponent CollidedComponent = null;
			// Spawn point should be at our feet.
			for (float CheckPos = 1.0f; CheckPos < 60.0f; CheckPos += 3.0f)
			{
				uint CollisionState = BaseMap.GetPoint(m_XY.x + 20.0f, m_XY.y + CheckPos, ref CollidedComponent, eCollisionLayer.Foreground, null);
				// State 2 is a floor, state 1 would be a top of a wall or something sticking up
				if ((CollisionState & 2) != 0)
				{
					// The list is created only when a floor is found; if it stays null, the update
					// skips platform riding.
					m_NearbyPlatforms = new List<DynamicComponent>();
					m_NearbyPlatforms.Add(CollidedComponent);
					break;
				}
			}
		}
	}

	public override bool Reset(Map BaseMap)
	{
		base.Reset(BaseMap);
		InitDefaultValues();
		return false;
	}

	public override bool UpdateObject(Map BaseMap, Player CurPlayer, BBox PlayerBBox)
	{
		// Gravity decides which way down is: positive gravity uses the +Y checks, negative gravity
		// the mirrored ones.
		if (m_bGravityPositive)
		{
			UpdateSkeleton(BaseMap, CurPlayer, PlayerBBox);
		}
		else
		{
			UpdateSkeletonNegativeGravity(BaseMap, CurPlayer, PlayerBBox);
		}
		// The position is registered every frame, whichever gravity branch ran.
		BaseMap.AddEnemyPosition(m_XY);
		return false;
	}

	void UpdateSkeleton(Map BaseMap, Player CurPlayer, BBox PlayerBBox)
	{
		// Movement is per frame, not scaled by delta time: 95 * (1/60) is about 1.58 pixels a
		// frame.
		float FrameTime = 1.0f/60.0f;	// hard coded 60 frames per second
		
		float DestX = m_XY.x;
		float DestY = m_XY.y;
		const float MOVE_SPEED = 95.0f;
		if (m_Direction > 0)
		{
			DestX += MOVE_SPEED*FrameTime;
		}
		else
		{
			DestX -= MOVE_SPEED*FrameTime;
		}

		m_AnimFrame += FrameTime*17.0f;

		if (m_NearbyPlatforms != null)
		{
			// The platform's last move is added to both the current and the target position, so
			// the ground checks below use coordinates that ride with the platform.
			Vector2 MoveStep = m_NearbyPlatforms[0].GetMovementLastUpdate();
			m_XY += MoveStep;
			DestX += MoveStep.x;
			DestY += MoveStep.y;
		}
			
		// Player can jump on top of us, so treat our 'feet' like a wall here.
		if ((BaseMap.GetPoint(m_NearbyPlatforms, m_XY.x+20.0f, m_XY.y+1.0f, eCollisionLayer.Foreground) & 1) != 0)
		{
			// While a solid point sits just below the feet, the skeleton is pushed down one pixel
			// a frame and does nothing else, including the player check.
			m_XY.y += 1.0f;				
		}
		else
		{
			// Check if we can turnabout
			if (m_WaitTimer <= 0.0f)
			{
				// Say we can move to destination.
				bool AllowMove = false;

				// Check we're on the ground
				for (int SubPixel = -3; SubPixel < 3; SubPixel++)
				{
					// Tries offsets -3 to +2 around the target Y and snaps to the first one that
					// has floor, so small slopes are followed.
					float StoredY = DestY + SubPixel;
					if ( (BaseMap.GetPoint(m_NearbyPlatforms, DestX+20.0f, StoredY, eCollisionLayer.Foreground) & 2) != 0 && !AllowMove)
					{
						DestY = StoredY;
						AllowMove = true;
						break;
					}
				}
			
				const int CHECK_OFFSET = 14;
				// The wall probe sits 14 pixels ahead of centre in the walking direction, 9 pixels
				// below the feet.
				int FeetOffset = m_Direction*CHECK_OFFSET;

				// Check if the position has a wall.
				if ((BaseMap.GetPoint(m_NearbyPlatforms, DestX+20.0f+FeetOffset, DestY+9.0f, eCollisionLayer.Foreground) & 1) != 0)
				{
					AllowMove = false;
				}

				// check there's floor
				if (AllowMove)
				{
					if (m_Direction > 0)
					{
						// We're heading right
						if ( (BaseMap.GetPoint(DestX+38.0f, m_XY.y-16.0f, eCollisionLayer.Foreground) & 2) != 0 )
						{
							AllowMove = false;
							// A floor bit found 16 pixels above, just past the leading edge,
							// blocks the way and also starts the 0.4 s turn.
							m_WaitTimer = 0.4f;
						}
					}
					else
					{
						// Heading left
						if ( (BaseMap.GetPoint(DestX+2.0f, m_XY.y-16.0f, eCollisionLayer.Foreground) & 2) != 0 )
						{
							AllowMove = false;
							m_WaitTimer = 0.4f;
						}
					}
				}
				else
				{
					// wait to let the animation play.
					m_WaitTimer = 0.4f;
				}
				
				// apply update
				if (AllowMove)
				{
					m_XY.x = DestX;
					m_XY.y = DestY;
				}
			}
			else
			{
				m_WaitTimer -= FrameTime;
				if (m_WaitTimer <= 0.0f)
				{
					// The turn finishes when the timer runs out: direction flips and the walk
					// cycle restarts from frame 0.
					m_WaitTimer = 0.0f;
					m_Direction = -m_Direction;
					m_RenderDirection = m_Direction;
					m_OverrideAnimFrame = -1;
					m_AnimFrame = 0.0f;
				}
				else if (m_WaitTimer < 0.1f)
				{
					// In the last 0.17 s the sprite already faces the new way, so frames 9-11-10-9
					// play as a turn.
					m_RenderDirection = -m_Direction;
					m_OverrideAnimFrame = 9;
				}
				else if (m_WaitTimer < 0.17f)
				{
					m_RenderDirection = -m_Direction;
					m_OverrideAnimFrame = 10;
				}
				else if (m_WaitTimer < 0.25f)
				{
					m_OverrideAnimFrame = 11;
				}
				else if (m_WaitTimer < 0.32f)
				{
					m_OverrideAnimFrame = 10;
				}
				else if (m_WaitTimer < 0.38f)
				{
					m_OverrideAnimFrame = 9;
				}
				else
				{
					m_OverrideAnimFrame = -1;
				}
			}

			// Check for intersection with player
			BBox SkullBounds = new BBox(m_XY.x+9.0f, m_XY.y-34.0f, 18.0f-1.0f, 34.0f);
			if (PlayerBBox.IsIntersecting(SkullBounds) == true)
			{
				CurPlayer.SetPlayerKilled(eKilledReason.Enemy, null);
			}
		}


		// set if we should be facing right or not.
		if (m_RenderDirection > 0)
		{
			m_bFacingRight = true;
		}
		else
		{
			m_bFacingRight = false;
		}
	}

	/// <summary>
	/// Mirror of UpdateSkeleton for negative gravity: Y checks are flipped, and it does not ride
	/// platforms.
	/// </summary>
	void UpdateSkeletonNegativeGravity(Map BaseMap, Player CurPlayer, BBox PlayerBBox)
	{
		float FrameTime = 1.0f/60.0f;	// hard coded 60 frames per second
		
		float DestX = m_XY.x;
		float DestY = m_XY.y;
		const float MOVE_SPEED = 95.0f;
		if (m_Direction > 0)
		{
			DestX += MOVE_SPEED*FrameTime;
		}
		else
		{
			DestX -= MOVE_SPEED*FrameTime;
		}

		m_AnimFrame += FrameTime*17.0f;
			
		// Player can jump on top of us, so treat our 'feet' like a wall here.
		if ((BaseMap.GetPoint(null, m_XY.x+20.0f, m_XY.y-1.0f, eCollisionLayer.Foreground) & 1) != 0)
		{
			m_XY.y -= 1.0f;				
		}
		else
		{
			// Check if we can turnabout
			if (m_WaitTimer <= 0.0f)
			{
				// Say we can move to destination.
				bool AllowMove = false;

				// Check we're on the ground
				for (int SubPixel = 3; SubPixel > -3; SubPixel--)
				{
					float StoredY = DestY + SubPixel;
					if ( (BaseMap.GetPoint(null, DestX+20.0f, StoredY, eCollisionLayer.Foreground) & 2) != 0 && !AllowMove)
					{
						DestY = StoredY;
						AllowMove = true;
					}
					
					const int CHECK_OFFSET = 14;
					int FeetOffset = m_Direction*CHECK_OFFSET;

					// Check if the position has a wall.
					if ((BaseMap.GetPoint(null, DestX+20.0f+FeetOffset, StoredY-6.0f, eCollisionLayer.Foreground) & 1) != 0)
					{
						AllowMove = false;
					}
				}

				// check there's floor
				if (AllowMove)
				{
					if (m_Direction > 0)
					{
						// We're heading right
						if ( (BaseMap.GetPoint(DestX+38.0f, m_XY.y+16.0f, eCollisionLayer.Foreground) & 2) != 0 )
						{
							AllowMove = false;
							m_WaitTimer = 0.4f;
						}
					}
					else
					{
						// Heading left
						if ( (BaseMap.GetPoint(DestX+2.0f, m_XY.y+16.0f, eCollisionLayer.Foreground) & 2) != 0 )
						{
							AllowMove = false;
							m_WaitTimer = 0.4f;
						}
					}
				}
				else
				{
					// wait to let the animation play.
					m_WaitTimer = 0.4f;
				}
				
				// apply update
				if (AllowMove)
				{
					m_XY.x = DestX;
					m_XY.y = DestY;
				}
			}
			else
			{
				m_WaitTimer -= FrameTime;
				if (m_WaitTimer <= 0.0f)
				{
					m_WaitTimer = 0.0f;
					m_Direction = -m_Direction;
					m_RenderDirection = m_Direction;
					m_OverrideAnimFrame = -1;
					m_AnimFrame = 0.0f;
				}
				else if (m_WaitTimer < 0.1f)
				{
					m_RenderDirection = -m_Direction;
					m_OverrideAnimFrame = 9;
				}
				else if (m_WaitTimer < 0.17f)
				{
					m_RenderDirection = -m_Direction;
					m_OverrideAnimFrame = 10;
				}
				else if (m_WaitTimer < 0.25f)
				{
					m_OverrideAnimFrame = 11;
				}
				else if (m_WaitTimer < 0.32f)
				{
					m_OverrideAnimFrame = 10;
				}
				else if (m_WaitTimer < 0.38f)
				{
					m_OverrideAnimFrame = 9;
				}
				else
				{
					m_OverrideAnimFrame = -1;
				}
			}

			// Check for intersection with player
			BBox SkullBounds = new BBox(m_XY.x+9.0f, m_XY.y, 18.0f-1.0f, 34.0f);
			if (PlayerBBox.IsIntersecting(SkullBounds) == true)
			{
				CurPlayer.SetPlayerKilled(eKilledReason.Enemy, null);
			}
		}


		// set if we should be facing right or not.
		if (m_RenderDirection > 0)
		{
			m_bFacingRight = true;
		}
		else
		{
			m_bFacingRight = false;
		}
	}

	/// <summary>
	/// While inactive, only a skeleton under positive gravity keeps riding its platform, so it does
	/// not fall behind it.
	/// </summary>
	public override bool UpdateInactiveObject(Map BaseMap, Player CurPlayer, BBox PlayerBBox)
	{
		if (m_bGravityPositive)
		{
			if (m_NearbyPlatforms != null)
			{
				m_XY += m_NearbyPlatforms[0].GetMovementLastUpdate();
			}
		}
		return false;
	}
}
