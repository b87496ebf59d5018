/*
 * Drives a ground enemy that walks left and right at a fixed 60 Hz step and turns around when it
 * finds a wall, no floor ahead or floor just overhead; it can also jump up steps and ride a moving
 * platform. Create reads the level attributes and sets the start state through InitDefaultValues.
 * PostCreate then looks below the spawn point for a platform to ride. Each active frame,
 * UpdateObject runs UpdateSnake, while UpdateInactiveObject only carries the snake along with its
 * platform. If the player overlaps the body box or the head box, the player is killed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class Snake : Enemy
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
	protected bool m_CanJump;
	protected bool m_IsJumping;
	protected float m_JumpingLandY;
	protected float m_JumpingAccel;
	/// <summary>
	/// Holds the single platform found under the spawn point in PostCreate; null means the snake
	/// rides nothing, and Reset does not change it.
	/// </summary>
	private List<DynamicComponent> m_NearbyPlatforms;

	public override void Create(GameObject ObjectRoot, LevelComponentObject ObjectInfo, string pfbName)
	{
		base.Create(ObjectRoot, ObjectInfo, pfbName);

		m_DynamicCollision = ObjectInfo.GetAttributeBool("dynamicCollision", false);
		m_CanJump = ObjectInfo.GetAttributeBool("canJump", false);

		// DIRECTION
		try
		{
			// Parsing ignores case; a name that matches neither member throws, is logged and
			// leaves the snake facing right.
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
		m_NumAnimFrames = 6;
		m_FrameU = 0;
		m_FrameV = 0;
		m_IsJumping = false;
		m_WaitTimer = 0.0f;
		// A random phase keeps the walk cycles of different snakes out of step.
		m_AnimFrame = UnityEngine.Random.Range(0.0f, 100.0f);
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
		m_RenderDirection = m_Direction;
	}

	public override void PostCreate(Map BaseMap)
	{
		// If we have marked this for dynamic collision check our spawn point
		if (m_DynamicCollision == true)
		{
			DynamicComponent CollidedComponent = null;
			// Spawn point should be at our feet.
			for (float CheckPos = 1.0f; CheckPos < 60.0f; CheckPos += 3.0f)
			{
				// Probes at x+20, from 1 to 58 pixels below the spawn in 3-pixel steps; the first
				// point with the floor bit records the dynamic component that GetPoint reported.
				uint CollisionState = BaseMap.GetPoint(m_XY.x + 20.0f, m_XY.y + CheckPos, ref CollidedComponent, eCollisionLayer.Foreground, null);
				// State 2 is a floor, state 1 would be a top of a wall or something sticking up
				if ((CollisionState & 2) != 0)
				{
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
		UpdateSnake(BaseMap, CurPlayer, PlayerBBox);
		BaseMap.AddEnemyPosition(m_XY);
		return false;
	}

	void UpdateSnake(Map BaseMap, Player CurPlayer, BBox PlayerBBox)
	{
		float FrameTime = 1.0f/60.0f;	// hard coded 60 frames per second
		
		float DestX = m_XY.x;
		float DestY = m_XY.y;
		float RunAnim = 1.0f;
		if (m_CanJump == true)
		{
			// With canJump the snake moves 75*1.8 = 135 px/s, or 2.25 px per frame instead of
			// 1.25, and its walk cycle speeds up by the same ratio.
			RunAnim = 1.8f;
		}
		const float MOVE_SPEED = 75.0f;
		if (m_Direction > 0)
		{
			DestX += (MOVE_SPEED*RunAnim)*FrameTime;
		}
		else
		{
			DestX -= (MOVE_SPEED*RunAnim)*FrameTime;
		}

		m_AnimFrame += FrameTime*12.0f*RunAnim;

		if (m_NearbyPlatforms != null)
		{
			// Platform motion is added to both the current and the destination position, so the
			// probes below test where the platform is now.
			Vector2 MoveStep = m_NearbyPlatforms[0].GetMovementLastUpdate();
			m_XY += MoveStep;
			DestX += MoveStep.x;
			DestY += MoveStep.y;
		}
					
		// When not jumping, a wall bit one pixel below the feet moves the snake 1 pixel in +y and
		// skips movement and the player checks for that frame.
		if (m_IsJumping == false && (BaseMap.GetPoint(m_NearbyPlatforms, m_XY.x+20.0f, m_XY.y+1.0f, eCollisionLayer.Foreground) & 1) != 0)
		{
			m_XY.y += 1.0f;				
		}
		else
		{
			// Check if we can turnabout
			if (m_WaitTimer <= 0.0f)
			{
				if (m_IsJumping == true)
				{
					// The jump arc starts at -10.8 for a big jump; the next step is -10.8*0.98+0.4
					// = -10.184, and so on until it turns positive. The jump ends once DestY
					// passes the take-off Y, where it is clamped. X keeps advancing, and no wall
					// or floor checks run during the jump.
					DestY += m_JumpingAccel;
					m_JumpingAccel = m_JumpingAccel*0.98f;
					m_JumpingAccel += 0.4f;
					if (DestY > m_JumpingLandY)
					{
						DestY = m_JumpingLandY;
						m_IsJumping = false;
					}
					m_XY.x = DestX;
					m_XY.y = DestY;
					m_OverrideAnimFrame = 5;
				}
				else
				{
					m_OverrideAnimFrame = -1;
					// Say we can move to destination.
					bool AllowMove = false;

					// Check we're on the ground
					for (int SubPixel = -3; SubPixel < 3; SubPixel++)
					{
						float StoredY = DestY + SubPixel;
						// Snaps to the first offset from -3 to +2 that has the floor bit. If none
						// is found, AllowMove stays false and a turn starts below.
						if ( (BaseMap.GetPoint(m_NearbyPlatforms, DestX+20.0f, StoredY, eCollisionLayer.Foreground) & 2) != 0 && !AllowMove)
						{
							DestY = StoredY;
							AllowMove = true;
							break;
						}
					}
				
					const int CHECK_OFFSET = 14;
					// The wall probe sits 14 pixels ahead in the walking direction and 9 pixels
					// below DestY.
					int FeetOffset = m_Direction*CHECK_OFFSET;

					// Check if the postion has a wall
					if ((BaseMap.GetPoint(m_NearbyPlatforms, DestX+20.0f+FeetOffset, DestY+9.0f, eCollisionLayer.Foreground) & 1) != 0)
					{
						// A jump happens only if, at 14*8.3 = 116.2 pixels ahead, there is wall 3
						// above DestY and floor 3 below it. Floor at 14*5.5 = 77 pixels ahead
						// selects the small jump.
						AllowMove = false;
						// check for climbing cliffs (and not moving along the ground)
						if (m_CanJump == true && (BaseMap.GetPoint(m_NearbyPlatforms, DestX+20.0f+FeetOffset*8.3f, DestY-3.0f, eCollisionLayer.Foreground) & 1) != 0 
						    && (BaseMap.GetPoint(m_NearbyPlatforms, DestX+20.0f+FeetOffset*8.3f, DestY+3.0f, eCollisionLayer.Foreground) & 2) != 0)
						{
							AllowMove = true;
							m_IsJumping = true;
							m_JumpingLandY = DestY;
							if ((BaseMap.GetPoint(m_NearbyPlatforms, DestX+20.0f+FeetOffset*5.5f, DestY+3.0f, eCollisionLayer.Foreground) & 2) != 0)
							{
								m_JumpingAccel = -6.9f; // small jump;	
							}
							else
							{
								m_JumpingAccel = -10.8f; // big jump;
							}
						}
					}

					// check there's floor
					if (AllowMove)
					{
						// A floor bit 16 pixels above the current Y at the leading edge (DestX+38
						// heading right, DestX+2 heading left) cancels the move and starts the 0.4
						// s turn wait.
						if (m_Direction > 0)
						{
							// We're heading right
							if ( (BaseMap.GetPoint(DestX+38.0f, m_XY.y-16.0f, eCollisionLayer.Foreground) & 2) != 0 )
							{
								AllowMove = false;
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
			}
			else
			{
				// During the first 0.2 s of the wait, frames rise with (0.4-t)*30, clamped to 5,
				// so t=0.3 gives frame 9. During the last 0.2 s the sprite already faces the new
				// way and frames fall with t*30, so t=0.1 gives frame 9 again. At 0 the direction
				// flips.
				m_WaitTimer -= FrameTime;
				int ColAnim = 0;
				 
				if (m_WaitTimer <= 0.0f)
				{
					m_WaitTimer = 0.0f;
					m_Direction = -m_Direction;
					m_RenderDirection = m_Direction;
					m_OverrideAnimFrame = -1;
					m_AnimFrame = 0.0f;
				}
				else if (m_WaitTimer < 0.2f)
				{
					m_RenderDirection = -m_Direction;
					ColAnim = (int)(m_WaitTimer*5.0f*6.0f);
					if (ColAnim > 5)
					{
						ColAnim = 5;
					}
					m_OverrideAnimFrame = 6 + ColAnim;
				}
				else if (m_WaitTimer <= 0.4f)
				{
					ColAnim = (int)((0.4f-m_WaitTimer)*5.0f*6.0f);
					if (ColAnim > 5)
					{
						ColAnim = 5;
					}
					m_OverrideAnimFrame = 6 + ColAnim;
				}
				else
				{
					m_OverrideAnimFrame = -1;
				}
			}

			// Check for intersection with player
			BBox SnakeBBox = new BBox(m_XY.x+2.0f, m_XY.y-8.0f, 34.0f, 8.0f);
			if (PlayerBBox.IsIntersecting(SnakeBBox) == true)
			{
				CurPlayer.SetPlayerKilled(eKilledReason.Enemy, null);
			}
			else
			{
				// check for player touching the head.
				float BBoxOffset = 2.0f;
				// m_bFacingRight still holds last frame's value here, since it is refreshed only
				// at the end of the method. The head box sits at the front end: x+26 facing right,
				// x+2 facing left.
				if (m_bFacingRight == true)
				{
					BBoxOffset = 26.0f;
				}
				BBox DamageBBox = new BBox(m_XY.x+BBoxOffset, m_XY.y-34.0f, 10.0f, 34.0f);
				if (PlayerBBox.IsIntersecting(DamageBBox) == true)
				{
					CurPlayer.SetPlayerKilled(eKilledReason.Enemy, null);
				}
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

	public override bool UpdateInactiveObject(Map BaseMap, Player CurPlayer, BBox PlayerBBox)
	{
		if (m_NearbyPlatforms != null)
		{
			// The snake keeps riding its platform while inactive, so it is still on it when
			// updates resume.
			m_XY += m_NearbyPlatforms[0].GetMovementLastUpdate();
		}
		return false;
	}
}
