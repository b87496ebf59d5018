/*
 * Enemy that walks back and forth along the floor. Each active update moves it 1/60 second forward
 * and snaps it onto a surface within a few pixels of its feet. When a wall, a gap or a blocking
 * point overhead is found, it waits 0.4 seconds, plays a turn animation and reverses. With canJump
 * it can leap to a landing point at the same height further ahead. With dynamicCollision,
 * PostCreate picks a dynamic component just below its start as the platform it rides, and that
 * platform's movement is applied every frame whether the map is active or not.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class Zombie : Enemy
{
    protected enum eDirection
    {
        right,
        left
    }

    protected eDirection m_SpawnDirection;

    float m_WaitTimer;
    /// <summary>
    /// Facing used for drawing. It flips partway through the turn wait, ahead of m_Direction, which
    /// only flips when the wait ends.
    /// </summary>
    int m_RenderDirection;

    protected bool   m_DynamicCollision;
    protected bool   m_CanJump;
    protected bool	 m_IsJumping;
    /// <summary>
    /// Y at takeoff; a jump ends as soon as the zombie drops back below it.
    /// </summary>
    protected float  m_JumpingLandY;
    protected float	 m_JumpingAccel;

    /// <summary>
    /// Null unless dynamicCollision found a platform; when set it holds a single component and is
    /// passed to the GetPoint calls that accept a list.
    /// </summary>
    List<DynamicComponent> m_NearbyPlatforms;

    public override void Create(GameObject ObjectRoot, LevelComponentObject ObjectInfo, string pfbName)
    {
        base.Create(ObjectRoot, ObjectInfo, pfbName);

        m_DynamicCollision = ObjectInfo.GetAttributeBool("dynamicCollision", false);
        m_CanJump = ObjectInfo.GetAttributeBool("canJump", false);

        try
        {
            // Case-insensitive; unknown values are logged and fall back to right.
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

        m_IsJumping = false;
        m_WaitTimer = 0.0f;
        // A random start frame keeps neighbouring zombies out of step.
        m_AnimFrame = UnityEngine.Random.Range(0f, 100f);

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

    
    public override void PostCreate( Map BaseMap )
    {
        if (m_DynamicCollision)
        {
            DynamicComponent DynamicComponentObject = null;

            // Probes 20 points below the X + 20 column, at Y + 1, 4, … 58, and keeps the component
            // at the first point with bit 2u set as the only platform.
            for (float DynY = 1f; DynY < 60f; DynY += 3f)
            {
                // grab any dynamic components nearby
                uint Flags = BaseMap.GetPoint(m_XY.x + 20f, m_XY.y + DynY, ref DynamicComponentObject, eCollisionLayer.Foreground, null);

                // collision surface?
                if ((Flags & 2u) != 0)
                {
                    m_NearbyPlatforms = new List<DynamicComponent>();
                    m_NearbyPlatforms.Add(DynamicComponentObject);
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

    public override bool UpdateObject( Map BaseMap, Player CurPlayer, BBox PlayerBBox )
    {
        UpdateZombie( BaseMap, CurPlayer, PlayerBBox );
        // Each active update reports the zombie's position to the map.
        BaseMap.AddEnemyPosition(m_XY);

        return false;
    }

    void UpdateZombie(Map BaseMap, Player CurPlayer, BBox PlayerBBox)
    {
        float deltaTime = 1.0f / 60.0f;

        float PosX = m_XY.x;
        float PosY = m_XY.y;
        float ZombieSpeed = 1.0f;

        if(m_CanJump)
            ZombieSpeed = 1.8f;

        // 75 pixels per second, or 135 for a zombie that can jump, which also animates 1.8 times
        // faster.
        float Speed = 75.0f * ZombieSpeed;

        if (m_Direction > 0)
        {
            PosX += (Speed * deltaTime);
        }
        else
        {
            PosX -= (Speed * deltaTime);
        }

        m_AnimFrame += deltaTime * 12.0f * ZombieSpeed;

        // Deal with being on a moving platform
        if (m_NearbyPlatforms != null)
        {
            // Platform motion shifts both the committed position and the candidate position, so
            // the later snap and commit keep the ride.
            Vector2 Movement = m_NearbyPlatforms[0].GetMovementLastUpdate();
            m_XY += Movement;
            PosX += Movement.x;
            PosY += Movement.y;
        }
        
        // Deal with gravity
        if (!m_IsJumping && ((BaseMap.GetPoint(m_NearbyPlatforms, m_XY.x + 20.0f, m_XY.y + 1.0f, eCollisionLayer.Foreground, 0f) & 1u) != 0))
        {
            // While bit 1u is set one pixel below the feet and no jump is in progress, the zombie
            // drops 1 pixel per update and neither walks, turns nor checks the player.
            m_XY.y += 1.0f;
        }
        else
        {
            if (m_WaitTimer <= 0.0f)
            {
                if (m_IsJumping)
                {
                    PosY += m_JumpingAccel;
                    m_JumpingAccel *= 0.98f;
                    // Upward speed decays and gravity adds 0.4 per update; e.g. -6.9 becomes -6.9
                    // × 0.98 + 0.4 = -6.362 after one step.
                    m_JumpingAccel += 0.4f;

                    // The zombie lands at its takeoff height, so a jump only crosses a gap to
                    // ground at the same level.
                    if (PosY > m_JumpingLandY)
                    {
                        PosY = m_JumpingLandY;
                        m_IsJumping = false;
                    }

                    m_XY.x = PosX;
                    m_XY.y = PosY;
                    m_OverrideAnimFrame = 5;
                }
                else
                {
                    m_OverrideAnimFrame = -1;

                    // find the platform below
                    bool bFoundPlatform = false;
                    int SearchRange = 3;
                    // Tries offsets -3 to 2 from the top down and snaps to the first one with bit
                    // 2u, letting the zombie follow small steps.
                    for (int i = -SearchRange; i < SearchRange; i++)
                    {
                        float TestY = PosY + i;

                        if ((BaseMap.GetPoint(m_NearbyPlatforms, PosX + 20.0f, TestY, eCollisionLayer.Foreground, 0f) & 2u) != 0)
                        {
                            if (bFoundPlatform == false)
                            {
                                PosY = TestY;
                                bFoundPlatform = true;
                                break;
                            }
                        }
                    }

                    // Check either the wall ahead or if we reach the end of a platform
                    float AheadOffset = m_Direction * 14.0f;
                    // Probe 14 pixels ahead and 9 below the feet; bit 1u there turns the zombie
                    // unless a jump is possible.
                    if ((BaseMap.GetPoint(m_NearbyPlatforms, PosX + 20.0f + AheadOffset, PosY + 9.0f, eCollisionLayer.Foreground, 0f) & 1u) != 0)
                    {
                        bFoundPlatform = false;

                        // A jump needs, 116.2 pixels ahead (8.3 × 14), bit 1u 3 pixels above the
                        // feet and bit 2u 3 pixels below.
                        if (m_CanJump && (BaseMap.GetPoint(m_NearbyPlatforms, PosX + 20.0f + (AheadOffset * 8.3f), PosY - 3.0f, eCollisionLayer.Foreground, 0f) & 1u) != 0 && (BaseMap.GetPoint(m_NearbyPlatforms, PosX + 20.0f + (AheadOffset * 8.3f), PosY + 3.0f, eCollisionLayer.Foreground, 0f) & 2u) != 0)
                        {
                            bFoundPlatform = true;
                            m_IsJumping = true;
                            m_JumpingLandY = PosY;

                            // If 77 pixels ahead (5.5 × 14) also has bit 2u, the weaker -6.9
                            // impulse is used; otherwise -10.8.
                            if ((BaseMap.GetPoint(m_NearbyPlatforms, PosX + 20.0f + (AheadOffset * 5.5f), PosY + 3.0f, eCollisionLayer.Foreground, 0f) & 2u) != 0)
                            {
                                m_JumpingAccel = -6.9f;
                            }
                            else
                            {
                                m_JumpingAccel = -10.8f;
                            }
                        }
                    }
                    
                    // if we were able to find a platform below, let's see if we're still on it next time
                    if (bFoundPlatform)
                    {
                        if (m_Direction > 0)
                        {
                            // Overhead probe 16 pixels above the feet at the leading edge, X + 38
                            // when moving right or X + 2 when moving left; bit 2u there starts a
                            // turn.
                            if ((BaseMap.GetPoint(PosX + 38.0f, m_XY.y - 16.0f, eCollisionLayer.Foreground) & 2u) != 0)
                            {
                                bFoundPlatform = false;
                                m_WaitTimer = 0.4f;
                            }
                        }
                        else
                        {
                            if ((BaseMap.GetPoint(PosX + 2.0f, m_XY.y - 16.0f, eCollisionLayer.Foreground) & 2u) != 0)
                            {
                                bFoundPlatform = false;
                                m_WaitTimer = 0.4f;
                            }
                        }
                    }
                    else
                    {
                        // Finding no ground also starts the 0.4 second turn wait, during which the
                        // position is held.
                        m_WaitTimer = 0.4f;
                    }

                    if (bFoundPlatform)
                    {
                        // The candidate move is committed only when the zombie still has ground
                        // and nothing blocks it overhead.
                        m_XY.x = PosX;
                        m_XY.y = PosY;
                    }
                }
            }
            else
            {
                // Turn timeline over 0.4 seconds: frames 9, 10, 11, 10, 9 are forced, and the
                // drawn facing flips once under 0.17 seconds remain. At zero the walk direction
                // reverses and the walk cycle restarts.
                m_WaitTimer -= deltaTime;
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

            // The hit box is 17 by 34 pixels, reaching from 34 pixels above the feet down to them
            // and starting 9 pixels in from X. A hit kills the player and switches the sprite to
            // row 1, which InitDefaultValues restores to row 0 on Reset.
            BBox ZombieBBox = new BBox(m_XY.x + 9, m_XY.y - 34, 17, 34);
            if (PlayerBBox.IsIntersecting(ZombieBBox))
            {
                CurPlayer.SetPlayerKilled(eKilledReason.Enemy, null);
                m_FrameV = 1;
            }
        }

        // Facing comes from m_RenderDirection rather than m_Direction, so the turn animation can
        // show the new facing early.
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
        // Deal with being on a moving platform, even if we're inactive
        if (m_NearbyPlatforms != null)
        {
            // Riding continues while the map is inactive so the zombie stays on its platform; no
            // walking happens here.
            Vector2 Movement = m_NearbyPlatforms[0].GetMovementLastUpdate();
            m_XY += Movement;
        }

        return false;
    }
}
