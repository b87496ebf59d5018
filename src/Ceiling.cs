/*
 * Drives a slime that hangs upside down from the ceiling until the player is within 150 units and
 * below it. It then falls, turns upright, chooses a direction toward the player once, and walks
 * the floor, reversing where its probes block it. m_bOnCeiling and m_bMadeDirectionDecision carry
 * that state between fixed 1/60 steps, and InitDefaultValues restores both on Reset. While
 * attached, and after landing, a 36 by 20 box kills the player on contact, and m_Direction sets
 * the facing at the end of each step.
 */
using UnityEngine;
using System;

public class Ceiling : Enemy
{

    private bool m_bOnCeiling = true;
    private bool m_bMadeDirectionDecision = false;
    /// <summary>
    /// Fall speed in units per step; it grows by 0.1635 each falling step and is reset only by
    /// InitDefaultValues.
    /// </summary>
    private float m_YAccel = 0;
    /// <summary>
    /// Sprite z rotation: 180 while on the ceiling, eased toward 0 after the drop.
    /// </summary>
    private float m_RenderAngle = 180;
    private float m_Speed;

    public Ceiling() : base()
    {

    }

    public override void Create(GameObject ObjectRoot, LevelComponentObject ObjectInfo, string pfbName)
    {
        base.Create(ObjectRoot, ObjectInfo, pfbName);
        // Floor walking speed; each step moves velocity / 60, so the default 35 gives about 0.58
        // units.
        m_Speed = ObjectInfo.GetAttributeFloat("velocity", 35.0f);
        InitDefaultValues();
    }
    private void InitDefaultValues()
    {
        m_bOnCeiling = true;
        m_bMadeDirectionDecision = false;

        m_RenderSprite.anchor = SpriteRoot.ANCHOR_METHOD.BOTTOM_CENTER;

        m_NumAnimFrames = 2;
        m_FrameU = 0;
        m_FrameV = 0;

        m_YAccel = 0;

        // A random start frame gives each slime its own animation phase.
        m_AnimFrame = UnityEngine.Random.Range(0.0f, 100.0f);
        // The position starts 20 right of the start point and 20 in negative y.
        m_XY = new Vector2(m_StartX + 20, m_StartY - 20);
        m_GameObject.transform.eulerAngles = new Vector3(0, 0, m_RenderAngle);

    }

    public override bool Reset(Map BaseMap)
    {
        base.Reset(BaseMap);

        InitDefaultValues();

        return false;
    }

    public override bool UpdateObject(Map BaseMap, Player CurPlayer, BBox PlayerBBox)
    {
        UpdateCeiling(BaseMap, CurPlayer, PlayerBBox);
        m_GameObject.transform.eulerAngles = new Vector3(0, 0, m_RenderAngle);
        
        return false;
    }

    private void UpdateCeiling(Map BaseMap, Player CurPlayer, BBox PlayerBBox)
    {
        float DeltaTime = 1.0f / 60.0f;
        float NewX = m_XY.x;
        float NewY = m_XY.y;
        float Speed = m_Speed;

        // Horizontal movement is proposed only after the drop; while attached, NewX stays at the
        // current x.
        if (!m_bOnCeiling)
        {
            if (m_Direction > 0)
            {
                NewX += (Speed) * DeltaTime;
            }
            else
            {
                NewX -= (Speed) * DeltaTime;
            }
        }

        m_AnimFrame += DeltaTime * 5;
        if (m_bOnCeiling)
        {

            // The drop is decided here but starts next step; this step still runs the ceiling
            // logic.
            if (PlayerBBox.DistanceToSqr(m_XY) < 150 * 150)
            {
                if (PlayerBBox.m_MaxY > NewY)
                {
                    m_bOnCeiling = false;
                    SoundFXManager.instance.PlaySound("SlimeFall", 1.0f);
                }
            }

            m_RenderAngle = 180;

            // While the point 20 in negative y has the ObstructWalk bit set, the slime moves one
            // unit in negative y per step and skips the rest, including the kill check.
            if ((BaseMap.GetPoint(m_XY.x, m_XY.y - 20, eCollisionLayer.Foreground) & (uint)eCollisionFlags.ObstructWalk) != 0)
            {
                m_XY.y--;
            }
            else
            {
                bool Grounded = false;
                // Tries TestY = NewY + 1 first, then NewY, and keeps the first whose point at
                // TestY - 20 has the ObstructFloor bit set.
                for (int Loop = 1; Loop > -1; Loop--)
                {
                    float TestY = NewY + Loop;
                    if ((BaseMap.GetPoint(null, NewX, TestY - 20, eCollisionLayer.Foreground) & (uint)eCollisionFlags.ObstructFloor) != 0)
                    {
                        if (Grounded == false)
                        {
                            NewY = TestY;
                            Grounded = true;
                        }
                    }
                }
                if (Grounded)
                {
                    // A set ObstructFloor bit 20 ahead and 8 in positive y cancels the step and
                    // reverses the direction.
                    if (m_Direction > 0)
                    {
                        if ((BaseMap.GetPoint(null, NewX + 20, m_XY.y + 8, eCollisionLayer.Foreground) & (uint)eCollisionFlags.ObstructFloor) != 0)
                        {
                            Grounded = false;
                        }
                    }
                    else
                    {
                        if ((BaseMap.GetPoint(null, NewX - 20, m_XY.y + 8, eCollisionLayer.Foreground) & (uint)eCollisionFlags.ObstructFloor) != 0)
                        {
                            Grounded = false;
                        }
                    }
                }
                if (Grounded)
                {
                    m_XY.x = NewX;
                    m_XY.y = NewY;
                }
                else
                {
                    m_Direction = -m_Direction;
                }

                // The kill box hangs below the ceiling position while attached and sits above the
                // foot position after the drop.
                BBox SlimeBBox = new BBox(m_XY.x - 18, m_XY.y - 20, 36, 20);
                if (PlayerBBox.IsIntersecting(SlimeBBox))
                {
                    CurPlayer.SetPlayerKilled(eKilledReason.Enemy);
                }
            }
        }
        else
        {
            // Rotates toward upright through Helpers.DeltaTend at rate 5 with a fixed 1/60 step.
            Helpers.DeltaTend(ref m_RenderAngle, 0, 5.0f, 1.0f / 60.0f);
            // Falling continues while the point 20 in positive y has the ObstructWalk bit set. Y
            // grows by m_YAccel, which is raised afterwards, so successive steps move 0, 0.1635,
            // 0.327 units and so on.
            if ((BaseMap.GetPoint(null, m_XY.x, m_XY.y + 20, eCollisionLayer.Foreground) & (uint)eCollisionFlags.ObstructWalk) != 0)
            {
                m_XY.y += m_YAccel;
                m_YAccel += 0.1635f;
            }
            else
            {
                bool Grounded = false;

                // The direction toward the player is chosen once, on the first step after landing;
                // a player at the same x counts as being to the right.
                if (!m_bMadeDirectionDecision)
                {
                    float Dif = (CurPlayer.GetX() - m_XY.x);
                    if (Dif < 0)
                    {
                        m_Direction = -1;
                    }
                    else
                    {
                        m_Direction = 1;
                    }
                    m_bMadeDirectionDecision = true;
                }

                // Tries TestY = NewY - 1 first, then NewY, and keeps the first whose point at
                // TestY + 20 has the ObstructFloor bit set. The front probe, 18 ahead at TestY +
                // 26, runs after the floor probe in each pass, so a set ObstructWalk bit there on
                // the last pass cancels a floor found earlier.
                for (int Loop = -1; Loop < 1; Loop++)
                {

                    float TestY = NewY + Loop;
                    if ((BaseMap.GetPoint(null, NewX, TestY + 20, eCollisionLayer.Foreground) & (uint)eCollisionFlags.ObstructFloor) != 0)
                    {
                        if (Grounded == false)
                        {
                            NewY = TestY;
                            Grounded = true;
                        }
                    }

                    float FrontX = (m_Direction * 18);
                    if ((BaseMap.GetPoint(null, NewX + FrontX, TestY + 26, eCollisionLayer.Foreground) & (uint)eCollisionFlags.ObstructWalk) != 0)
                    {
                        Grounded = false;
                    }
                }
                if (Grounded)
                {
                    // A set ObstructFloor bit 20 ahead and 8 in negative y also counts as blocked;
                    // a blocked slime stays put this step and reverses.
                    if (m_Direction > 0)
                    {
                        if ((BaseMap.GetPoint(null, NewX + 20, m_XY.y - 8, eCollisionLayer.Foreground) & (uint)eCollisionFlags.ObstructFloor) != 0)
                        {
                            Grounded = false;
                        }
                    }
                    else
                    {
                        if ((BaseMap.GetPoint(null, NewX - 20, m_XY.y - 8, eCollisionLayer.Foreground) & (uint)eCollisionFlags.ObstructFloor) != 0)
                        {
                            Grounded = false;
                        }
                    }
                }
                if (Grounded)
                {
                    m_XY.x = NewX;
                    m_XY.y = NewY;
                }
                else
                {
                    m_Direction = -m_Direction;
                }

                BBox SlimeBBox = new BBox(m_XY.x - 18, m_XY.y, 36, 20);
                if (PlayerBBox.IsIntersecting(SlimeBBox))
                {
                    CurPlayer.SetPlayerKilled(eKilledReason.Enemy);
                }

            }
        }

        // A zero or negative direction faces left.
        if (m_Direction > 0)
        {
            m_bFacingRight = true;
        }
        else
        {
            m_bFacingRight = false;
        }
    }
}
