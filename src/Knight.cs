/*
 * Moves a walking enemy back and forth along the ground. When a step finds no footing or meets a
 * blocking probe, the knight waits 0.4 s, plays turn frames and reverses. With dynamicCollision
 * set, PostCreate looks under the spawn point for a dynamic component; its movement from the last
 * update then carries the knight, both in UpdateObject and in UpdateInactiveObject. The gravity
 * flag selects one of two update methods whose vertical probes mirror each other. Every active
 * update reports the position to the map.
 */
using System.Collections.Generic;
using UnityEngine;

public class Knight : Enemy
{
    protected eDirection m_SpawnDirection;
    protected enum eDirection
    {
        right,
        left
    }
    private float m_WaitTimer;
    /// <summary>
    /// Facing used for drawing. It can differ from m_Direction during the last 0.17 s of a wait, so
    /// the sprite turns before the walk direction flips.
    /// </summary>
    private int m_RenderDirection;
    protected bool m_DynamicCollision;
    /// <summary>
    /// Holds the single dynamic component found under the spawn, or stays null. The
    /// positive-gravity update passes it to GetPoint and reads its last movement.
    /// </summary>
    private List<DynamicComponent> m_NearbyPlatforms;

    public override void Create(GameObject ObjectRoot, LevelComponentObject ObjectInfo, string pfbName)
    {
        base.Create(ObjectRoot, ObjectInfo, pfbName);
        m_DynamicCollision = ObjectInfo.GetAttributeBool("dynamicCollision", false);

        try
        {
            // Parsing ignores case, so "Left" works; any value that does not parse logs a warning
            // and falls back to right.
            m_SpawnDirection = (eDirection)System.Enum.Parse(typeof(eDirection), ObjectInfo.GetAttributeString("spawnDirection", "right"), true);
        }
        catch
        {
            Debug.Log("Warning: Enemy direction type not recognised - " + ObjectInfo.GetAttributeString("spawnDirection", "right"));
            m_SpawnDirection = eDirection.right;
        }
        InitDefaultValues();
    }

    private void InitDefaultValues()
    {
        m_NumAnimFrames = 8;
        m_FrameU = 0;
        m_FrameV = 0;
        m_WaitTimer = 0.0f;
        // A random start frame gives each knight its own walk-cycle phase.
        m_AnimFrame = Random.Range(0.0f, 100.0f);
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
        if (m_DynamicCollision)
        {
            DynamicComponent OnDynamicComponent = null;
            // Twenty probes at x+20, from y+1 to y+58 in steps of 3. The first with flag 0x0002
            // records the component that GetPoint returned through the ref; if none hits, the list
            // stays null.
            for (float colY = 1.0f; colY < 60.0f; colY += 3.0f)
            {
                uint thePoint = BaseMap.GetPoint(m_XY.x + 20.0f, m_XY.y + colY, ref OnDynamicComponent, eCollisionLayer.Foreground);
                if ((thePoint & 0x0002) != 0)
                {
                    m_NearbyPlatforms = new List<DynamicComponent>();
                    m_NearbyPlatforms.Add(OnDynamicComponent);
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

    public override bool UpdateObject(Map BaseMap, Player CurPlayer, BBox PlayerBBox)        // return true to destroy
    {
        if (m_bGravityPositive)
        {
            UpdateKnight(BaseMap, CurPlayer, PlayerBBox);
        }
        else
        {
            UpdateKnightNegativeGravity(BaseMap, CurPlayer, PlayerBBox);
        }
        BaseMap.AddEnemyPosition(m_XY);
        return false;
    }

    private void UpdateKnight(Map BaseMap, Player CurPlayer, BBox PlayerBBox)
    {
        float DeltaTime = 1.0f / 60.0f;
        float MoveX = m_XY.x;
        float MoveY = m_XY.y;
        // 95 units per second is about 1.58 units per fixed frame; the walk animation here runs at
        // 17 frames per second.
        float MoveSpeed = 95.0f;
        if (m_Direction > 0)
        {
            MoveX += MoveSpeed * DeltaTime;
        }
        else
        {
            MoveX -= MoveSpeed * DeltaTime;
        }
        m_AnimFrame += DeltaTime * 17.0f;        // play the animation back at normal speed

        if (m_NearbyPlatforms != null)
        {
            // The platform's last movement is added both to m_XY and to the tentative move, so the
            // fall test and the step probes all follow the platform.
            Vector2 MoveDistance = m_NearbyPlatforms[0].GetMovementLastUpdate();
            m_XY += MoveDistance;
            MoveX += MoveDistance.x;
            MoveY += MoveDistance.y;
        }

        // While the foot point has flag 0x0001, the knight drops one unit per frame and does
        // nothing else; even the player hit test below is skipped, since it sits in the else.
        if ((BaseMap.GetPoint(m_NearbyPlatforms, m_XY.x + 20.0f, m_XY.y + 1.0f, eCollisionLayer.Foreground) & 0x0001) != 0)
        {
            m_XY.y += 1.0f;
        }
        else
        {
            if (m_WaitTimer <= 0.0f)
            {
                bool bValidPosition = false;
                // Scans y-3 up to y+2 at the new x. The first hit with flag 0x0002, the smallest
                // y, becomes the new height, so height changes of up to three units are followed.
                for (int i = -3; i < 3; i++)
                {
                    float CheckY = MoveY + i;
                    if ((BaseMap.GetPoint(m_NearbyPlatforms, MoveX + 20.0f, CheckY, eCollisionLayer.Foreground) & 0x0002) != 0)
                    {
                        if (!bValidPosition)
                        {
                            MoveY = CheckY;
                            bValidPosition = true;
                        }
                    }
                }

                // make sure we're going to land on the ground
                float AheadX = m_Direction * 14.0f;
                // A point 14 units ahead, at the new height plus 9, with flag 0x0001 cancels the
                // move.
                if ((BaseMap.GetPoint(m_NearbyPlatforms, MoveX + 20.0f + AheadX, MoveY + 9.0f, eCollisionLayer.Foreground) & 0x0001) != 0)
                {
                    bValidPosition = false;
                }

                // make sure we're not going to walk off an edge (lets him go up steps though)
                if (bValidPosition)
                {
                    // Probes 18 units ahead of the centre at the current y minus 16; flag 0x0002
                    // there stops the knight and starts a 0.4 s wait. Any rejected move, including
                    // a scan that found nothing, also starts the wait.
                    if (m_Direction > 0)
                    {
                        if ((BaseMap.GetPoint(MoveX + 20.0f + 18.0f, m_XY.y - 16.0f, eCollisionLayer.Foreground) & 0x0002) != 0)
                        {
                            bValidPosition = false;
                            m_WaitTimer = 0.4f;
                        }
                    }
                    else
                    {
                        if ((BaseMap.GetPoint(MoveX + 20.0f - 18.0f, m_XY.y - 16.0f, eCollisionLayer.Foreground) & 0x0002) != 0)
                        {
                            bValidPosition = false;
                            m_WaitTimer = 0.4f;
                        }
                    }
                }
                else
                {
                    m_WaitTimer = 0.4f;
                }

                // do the move
                if (bValidPosition)
                {
                    m_XY.x = MoveX;
                    m_XY.y = MoveY;
                }
            }
            else
            {
                // waiting
                m_WaitTimer -= DeltaTime;
                // A 0.4 s wait lasts 24 fixed frames. From 0.38 down, the override plays frames 9,
                // 10, 11, 10 and 9; below 0.17 the sprite already faces the new way; at zero the
                // direction flips and the walk animation restarts.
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

            // Kill box 17 × 37, spanning x+9 to x+26 and y-37 up to y.
            BBox CollisionBox = new BBox(m_XY.x + 9.0f, m_XY.y - 37.0f, 17.0f, 37.0f);
            if (PlayerBBox.IsIntersecting(CollisionBox))
            {
                CurPlayer.SetPlayerKilled(eKilledReason.Enemy, null);
            }
        }
        // Facing follows m_RenderDirection, not m_Direction.
        if (m_RenderDirection > 0)
        {
            m_bFacingRight = true;
        }
        else
        {
            m_bFacingRight = false;
        }
    }

    private void UpdateKnightNegativeGravity(Map BaseMap, Player CurPlayer, BBox PlayerBBox)
    {
        float DeltaTime = 1.0f / 60.0f;
        float MoveX = m_XY.x;
        float MoveY = m_XY.y;
        float MoveSpeed = 65.0f;
        if (m_Direction > 0)
        {
            MoveX += MoveSpeed * DeltaTime;
        }
        else
        {
            MoveX -= MoveSpeed * DeltaTime;
        }
        m_AnimFrame += DeltaTime * 11.0f;        // play the animation back at normal speed

        // Mirror of UpdateKnight with the vertical checks flipped: it falls by decreasing y, walks
        // at 65 units per second, animates at 11 frames per second and always passes null as the
        // platform list.
        if ((BaseMap.GetPoint(null, m_XY.x + 20.0f, m_XY.y - 1.0f, eCollisionLayer.Foreground) & 0x0001) != 0)
        {
            m_XY.y -= 1.0f;
        }
        else
        {
            if (m_WaitTimer <= 0.0f)
            {
                bool bValidPosition = false;
                // Scans from y+3 down to y-2, taking the first hit, the largest y. Here the ahead
                // test at CheckY - 6 runs for every scanned height, and any hit with flag 0x0001
                // clears bValidPosition even after a height was chosen.
                for (int i = 3; i > -3; i--)
                {
                    float CheckY = MoveY + i;
                    if ((BaseMap.GetPoint(null, MoveX + 20.0f, CheckY, eCollisionLayer.Foreground) & 0x0002) != 0)
                    {
                        if (!bValidPosition)
                        {
                            MoveY = CheckY;
                            bValidPosition = true;
                        }
                    }

                    // make sure we're going to land on the ground
                    float AheadX = m_Direction * 14.0f;
                    if ((BaseMap.GetPoint(null, MoveX + 20.0f + AheadX, CheckY - 6.0f, eCollisionLayer.Foreground) & 0x0001) != 0)
                    {
                        bValidPosition = false;
                    }
                }

                // make sure we're not going to walk off an edge (lets him go up steps though)
                if (bValidPosition)
                {
                    if (m_Direction > 0)
                    {
                        if ((BaseMap.GetPoint(MoveX + 20.0f + 18.0f, m_XY.y + 16.0f, eCollisionLayer.Foreground) & 0x0002) != 0)
                        {
                            bValidPosition = false;
                            m_WaitTimer = 0.4f;
                        }
                    }
                    else
                    {
                        if ((BaseMap.GetPoint(MoveX + 20.0f - 18.0f, m_XY.y + 16.0f, eCollisionLayer.Foreground) & 0x0002) != 0)
                        {
                            bValidPosition = false;
                            m_WaitTimer = 0.4f;
                        }
                    }
                }
                else
                {
                    m_WaitTimer = 0.4f;
                }

                // do the move
                if (bValidPosition)
                {
                    m_XY.x = MoveX;
                    m_XY.y = MoveY;
                }
            }
            else
            {
                // waiting
                m_WaitTimer -= DeltaTime * 0.7f;
                // The wait drains at 0.7 of real time, so 0.4 s takes about 35 frames and the turn
                // frames play more slowly.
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

            // Kill box 17 × 37, spanning x+9 to x+26 and y to y+37, mirroring the positive-gravity
            // box.
            BBox CollisionBox = new BBox(m_XY.x + 9.0f, m_XY.y, 17.0f, 37.0f);
            if (PlayerBBox.IsIntersecting(CollisionBox))
            {
                CurPlayer.SetPlayerKilled(eKilledReason.Enemy, null);
            }
        }
        if (m_RenderDirection > 0)
        {
            m_bFacingRight = true;
        }
        else
        {
            m_bFacingRight = false;
        }
    }

    public override bool UpdateInactiveObject(Map BaseMap, Player CurPlayer, BBox PlayerBBox)        // return true to destroy
    {
        // While inactive, a knight under positive gravity is still carried by its platform, so it
        // keeps its place on a moving platform it is not walking on.
        if (m_bGravityPositive && m_NearbyPlatforms != null)
        {
            Vector2 MoveDistance = m_NearbyPlatforms[0].GetMovementLastUpdate();
            m_XY += MoveDistance;
        }
        return false;
    }
}
