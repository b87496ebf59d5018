/*
 * Moves a walking fire enemy that paces along a surface and turns around, with a short animation,
 * at edges and walls. It can jump gaps when canJump is set and kills the player on contact. Create
 * and InitDefaultValues set its options and facing, PostCreate may bind it to one dynamic platform
 * beneath it, and each UpdateObject runs UpdateFlamer and then reports m_XY through
 * AddEnemyPosition. Between updates it keeps a wait timer for turning, the jump speed and landing
 * height, and a render facing that flips before m_Direction does during a turn.
 */
using System.Collections.Generic;
using UnityEngine;

public class Flamer : Enemy
{
    protected enum eDirection
    {
        right,
        left,
    }

    protected eDirection m_SpawnDirection;
    private float m_WaitTimer;

    private int m_RenderDirection;

    protected bool m_DynamicCollision;
    protected bool m_CanJump;
    protected bool m_IsJumping;
    protected float m_JumpingLandY;
    protected float m_JumpingAccel;

    protected ParticleSystem m_FlamerParticleSys;

    private List<DynamicComponent> m_NearbyPlatforms;

    public override void Create(GameObject ObjectRoot, LevelComponentObject ObjectInfo, string pfbName)
    {
        base.Create(ObjectRoot, ObjectInfo, pfbName);

        m_DynamicCollision = ObjectInfo.GetAttributeBool("dynamicCollision", false);
        m_CanJump = ObjectInfo.GetAttributeBool("canJump", false);

        try
        {
            m_SpawnDirection = (eDirection)System.Enum.Parse(typeof(eDirection),
                ObjectInfo.GetAttributeString("spawnDirection", "right"), true);
        }
        catch
        {
            Debug.Log("Warning: Enemy direction type not recognised - " + ObjectInfo.GetAttributeString("spawnDirection", "right"));
            m_SpawnDirection = eDirection.right;
        }

        InitDefaultValues();

        if (Helpers.IsHighPowered() == true)
        {
            // The trail effect is only created on high-powered devices; otherwise both references
            // stay null.
            m_GameObjectFX = GamePrefabStore.instance.CreatePrefab("pfbFXFlamerTrail", false);
            m_GameObjectFX.transform.parent = ObjectRoot.transform;
            m_FlamerParticleSys = m_GameObjectFX.GetComponent(typeof(ParticleSystem)) as ParticleSystem;
        }
        else
        {
            m_GameObjectFX = null;
            m_FlamerParticleSys = null;
        }
    }

    private void InitDefaultValues()
    {
        m_NumAnimFrames = 8;
        m_FrameU = 0;
        m_FrameV = 0;

        m_IsJumping = false;

        m_WaitTimer = 0.0f;
        // A random starting frame keeps several flamers from animating in step.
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
        if (m_DynamicCollision == true)
        {
            DynamicComponent DC = null;

            // Probes y + 1, 4, …, 58 at x + 20 and keeps the component reported with the first
            // COLLISION_SLIPPERY hit as the only platform. With no hit the list stays null, and
            // the platform riding in both update methods is skipped.
            for (float Y = 1; Y < 60.0f; Y += 3)
            {

                uint rv = BaseMap.GetPoint(m_XY.x + 20, m_XY.y + Y,
                    ref DC, eCollisionLayer.Foreground, null);
                if ((rv & Map.COLLISION_SLIPPERY) != 0)
                {
                    m_NearbyPlatforms = new List<DynamicComponent>();
                    m_NearbyPlatforms.Add(DC);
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
        UpdateFlamer(BaseMap, CurPlayer, PlayerBBox);

        BaseMap.AddEnemyPosition(m_XY);

        return false;
    }

    private void UpdateFlamer(Map BaseMap, Player CurPlayer, BBox PlayerBBox)
    {
        float FDT = 1.0f / 60.0f;

        float X = m_XY.x;
        float Y = m_XY.y;

        float speedMultiplier = 1.0f;
        if (m_CanJump == true)
        {
            speedMultiplier = 1.8f;
        }

        // With the fixed 1/60 step, 75 units/s is 1.25 units per update. The canJump multiplier of
        // 1.8 raises this to 2.25 and also speeds the 12 frames/s walk animation.
        float MOVE_SPEED = 75.0f * speedMultiplier;

        if (m_Direction > 0)
        {
            X += MOVE_SPEED * FDT;
        }
        else
        {
            X -= MOVE_SPEED * FDT;
        }
        m_AnimFrame += FDT * 12.0f * speedMultiplier;

        if (m_NearbyPlatforms != null)
        {
            // Platform motion is added to both m_XY and the candidate X/Y. This keeps the flamer
            // riding the platform even when its own step is refused.
            Vector2 PlatMove = m_NearbyPlatforms[0].GetMovementLastUpdate();
            m_XY += PlatMove;
            X += PlatMove.x;
            Y += PlatMove.y;
        }

        // COLLISION_ON just under the feet means there is nothing to stand on; FlamingBullet
        // counts the same flag being clear as a wall. A flamer that is not jumping therefore drops
        // one unit per update, discards its horizontal step and cannot kill the player while
        // falling.
        if ((m_IsJumping == false) && ((BaseMap.GetPoint(m_NearbyPlatforms, m_XY.x + 20, m_XY.y + 1, eCollisionLayer.Foreground) & Map.COLLISION_ON) != 0))
        {
            m_XY.y++;
        }
        else
        {
            if (m_WaitTimer <= 0.0f)
            {
                if (m_IsJumping == true)
                {
                    // Y moves by m_JumpingAccel, which loses 2% and gains 0.4 each update. From
                    // −6.9 the rises are 6.9, then about 6.36, and so on, until the value turns
                    // positive and Y passes m_JumpingLandY. There Y is clamped and the jump ends.
                    Y += m_JumpingAccel;
                    m_JumpingAccel *= 0.98f;
                    m_JumpingAccel += 0.4f;

                    if (Y > m_JumpingLandY)
                    {
                        Y = m_JumpingLandY;
                        m_IsJumping = false;
                    }

                    m_XY.x = X;
                    m_XY.y = Y;
                    m_OverrideAnimFrame = 5;
                }
                else
                {
                    m_OverrideAnimFrame = -1;

                    bool TestMove = false;
                    // Snaps to the ground by scanning Y − 3 to Y + 2 for the first
                    // COLLISION_SLIPPERY hit. With no hit, TestMove stays false and the flamer
                    // starts to turn.
                    for (int i = -3; i < 3; ++i)
                    {
                        float TestY = Y + i;

                        if ((BaseMap.GetPoint(m_NearbyPlatforms, X + 20, TestY, eCollisionLayer.Foreground) & Map.COLLISION_SLIPPERY) != 0)
                        {
                            Y = TestY;
                            TestMove = true;
                            break;
                        }
                    }

                    float PosXOfs = m_Direction * 14.0f;
                    // Open space 14 units ahead of centre and 9 below the feet counts as an edge.
                    // An edge refuses the step unless a jump is found.
                    if ((BaseMap.GetPoint(m_NearbyPlatforms, X + 20 + PosXOfs, Y + 9, eCollisionLayer.Foreground) & Map.COLLISION_ON) != 0)
                    {
                        TestMove = false;

                        if (m_CanJump == true)
                        {
                            // A jump needs open space 116.2 units ahead (14 × 8.3) just above foot
                            // level and ground at that distance just below. The flamer therefore
                            // lands at its current Y.
                            if ((BaseMap.GetPoint(m_NearbyPlatforms, X + 20 + PosXOfs * 8.3f, Y - 3, eCollisionLayer.Foreground) & Map.COLLISION_ON) != 0)
                            {
                                if ((BaseMap.GetPoint(m_NearbyPlatforms, X + 20 + PosXOfs * 8.3f, Y + 3, eCollisionLayer.Foreground) & Map.COLLISION_SLIPPERY) != 0)
                                {
                                    TestMove = true;
                                    m_IsJumping = true;
                                    m_JumpingLandY = Y;
                                    // Ground already present 77 units ahead (14 × 5.5) means a
                                    // short gap and the weaker launch of −6.9; otherwise the
                                    // launch is −10.8.
                                    if ((BaseMap.GetPoint(m_NearbyPlatforms, X + 20 + PosXOfs * 5.5f, Y + 3, eCollisionLayer.Foreground) & Map.COLLISION_SLIPPERY) != 0)
                                    {
                                        m_JumpingAccel = -6.9f;
                                    }
                                    else
                                    {
                                        m_JumpingAccel = -10.8f;
                                    }
                                }
                            }
                        }
                    }

                    if (TestMove == true)
                    {
                        // A COLLISION_SLIPPERY hit 16 above the feet just past the front refuses
                        // the step, as an edge does. The probe is at X + 38 when facing right and
                        // X + 2 when facing left.
                        if (m_Direction > 0)
                        {
                            if ((BaseMap.GetPoint(X + 38, m_XY.y - 16, eCollisionLayer.Foreground) & Map.COLLISION_SLIPPERY) != 0)
                            {
                                TestMove = false;

                                m_WaitTimer = 0.4f;
                            }
                        }
                        else if ((BaseMap.GetPoint(X + 2, m_XY.y - 16, eCollisionLayer.Foreground) & Map.COLLISION_SLIPPERY) != 0)
                        {
                            TestMove = false;

                            m_WaitTimer = 0.4f;
                        }
                    }
                    else
                    {
                        // Setting 0.4 starts the turn; the timer counts down on the following
                        // updates.
                        m_WaitTimer = 0.4f;
                    }

                    if (TestMove == true)
                    {
                        m_XY.x = X;
                        m_XY.y = Y;
                    }
                }
            }
            else
            {
                // As the 0.4 wait runs out, the frames go normal, 9, 10, 11, 10, 9, with the
                // rendered facing flipped for the last two. At zero, m_Direction reverses and the
                // walk animation restarts from frame 0.
                m_WaitTimer -= FDT;
                if (m_WaitTimer <= 0.0f)
                {
                    m_WaitTimer = 0.0f;
                    m_Direction = -m_Direction;
                    m_RenderDirection = m_Direction;
                    m_OverrideAnimFrame = -1;
                    m_AnimFrame = 0;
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

            // The kill box is 17 wide and 34 tall, starting at m_XY.x + 9 and standing on m_XY.y.
            // It is checked while walking, turning or jumping, but not while falling.
            BBox pBBox = new BBox(m_XY.x + 9, m_XY.y - 34, 17, 34);
            if (PlayerBBox.IsIntersecting(pBBox))
            {
                CurPlayer.SetPlayerKilled(eKilledReason.Enemy);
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

    public override bool UpdateInactiveObject(Map BaseMap, Player CurPlayer, BBox PlayerBBox)
    {
        // Only platform riding runs on this path, so the position keeps following the platform. No
        // walking, turning or player check happens here.
        if (m_NearbyPlatforms != null)
        {
            Vector2 PlatMove = m_NearbyPlatforms[0].GetMovementLastUpdate();
            m_XY += PlatMove;
        }
        return false;
    }
}
