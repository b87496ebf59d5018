/*
 * Implements a fireball launcher and the fireballs it fires, with the role picked by m_Type. The
 * launcher counts down like a timer and, while the player is within 2550 units, spawns a
 * flamingBulletInstance carrying its velocity, direction and collision mode, then plays a firing
 * sound. Each instance flies in a straight line, checking the level ahead for a wall and the
 * player for contact. On either, it switches to an explosion: its particle system stops, a hit
 * sound plays, and an animation runs until the instance returns true. Reset re-initialises
 * launchers and returns true for instances, the same value a finished explosion returns.
 */
using UnityEngine;

public class FlamingBullet : Enemy
{
    protected enum eDirection
    {
        right,
        left,
        up,
        down,
    }

    protected eDirection m_FlamingBulletSpawnDirection;
    protected float m_FlamingBulletSpawnCountdown;
    protected float m_StartFlamingBulletCurrentTimer;
    protected float m_FlamingBulletCurrentTimer;
    protected float m_FlamingBulletSpawnVelocity;

    protected Vector2 m_FlamingBulletVel;
    protected float m_FlamingBulletRotation;

    protected float m_FlamingBulletTimer;
    protected bool m_DynamicCollision;
    /// <summary>
    /// m_bIsExploding splits the instance update into flight and explosion. m_FlamingBulletTimer
    /// only advances during the explosion.
    /// </summary>
    protected bool m_bIsExploding;

    public override void Create(GameObject ObjectRoot, LevelComponentObject ObjectInfo, string pfbName)
    {
        base.Create(ObjectRoot, ObjectInfo, pfbName);
        try
        {
            m_FlamingBulletSpawnDirection = (eDirection)System.Enum.Parse(typeof(eDirection),
                ObjectInfo.GetAttributeString("spawnDirection", "right"), true);
        }
        catch
        {
            Debug.Log("Warning: FlamingBullet direction type not recognised - " + ObjectInfo.GetAttributeString("spawnDirection", "right"));
            m_FlamingBulletSpawnDirection = eDirection.right;
        }
        m_FlamingBulletSpawnCountdown = ObjectInfo.GetAttributeFloat("spawnDelay", 1.0f);
        m_FlamingBulletSpawnVelocity = ObjectInfo.GetAttributeFloat("spawnVelocity", 0.5f);
        m_StartFlamingBulletCurrentTimer = ObjectInfo.GetAttributeFloat("timeOffset", 0.0f);

        m_DynamicCollision = ObjectInfo.GetAttributeBool("dynamicCollision", false);

        switch (m_Type)
        {
            case eType.flamingBulletInstance:
                {
                    // Instances start 20 in +x and 20 in −y from the spawn point. Unlike Flame,
                    // there is no further 40-unit push along the direction.
                    m_StartX += 20;
                    m_StartY -= 20;
                }
                break;
        }
        InitDefaultValues();
    }

    private void InitDefaultValues()
    {
        m_FlamingBulletCurrentTimer = m_StartFlamingBulletCurrentTimer;
        switch (m_Type)
        {
            case eType.flamingBulletInstance:
                {
                    m_NumAnimFrames = 8;
                    m_FrameU = 0;
                    m_FrameV = 0;
                    m_RenderSprite.anchor = SpriteRoot.ANCHOR_METHOD.MIDDLE_CENTER;

                    // An instance takes its position from the offset start point here rather than
                    // in Create. Reset never re-runs this for instances.
                    m_XY = new Vector2((float)m_StartX, (float)m_StartY);
                    switch (m_FlamingBulletSpawnDirection)
                    {
                        case eDirection.left:
                            m_RenderSprite.gameObject.transform.eulerAngles = new Vector3(0.0f, 0.0f, 0.0f);
                            break;
                        case eDirection.right:
                            m_RenderSprite.gameObject.transform.eulerAngles = new Vector3(0.0f, 0.0f, 180.0f);
                            break;
                        case eDirection.up:
                            m_RenderSprite.gameObject.transform.eulerAngles = new Vector3(0.0f, 0.0f, 270.0f);
                            break;
                        case eDirection.down:
                            m_RenderSprite.gameObject.transform.eulerAngles = new Vector3(0.0f, 0.0f, 90.0f);
                            break;
                    }
                    break;
                }
            case eType.flamingBullet:
                {
                    m_NumAnimFrames = 0;
                    m_FrameU = -1;
                    m_FrameV = -1;
                    m_RenderSprite.anchor = SpriteRoot.ANCHOR_METHOD.MIDDLE_CENTER;
                    break;
                }
        }
        m_FlamingBulletTimer = 0.0f;
        m_bIsExploding = false;
        m_bFacingRight = false;
    }

    public override bool Reset(Map BaseMap)
    {
        base.Reset(BaseMap);
        // Only launchers are re-initialised. An instance returns true at once, the same result
        // UpdateFlamingBulletInstance gives when its explosion is over.
        if (m_Type == Enemy.eType.flamingBullet)
        {
            InitDefaultValues();
        }
        else
        {
            return true;
        }

        return false;
    }

    public override bool UpdateObject(Map BaseMap, Player CurPlayer, BBox PlayerBBox)
    {
        bool bRemove = false;
        switch (m_Type)
        {
            case eType.flamingBullet:
                UpdateFlamingBullet(BaseMap, CurPlayer, PlayerBBox);
                break;
            case eType.flamingBulletInstance:
                bRemove = UpdateFlamingBulletInstance(BaseMap, CurPlayer, PlayerBBox);
                break;
        }
        return bRemove;
    }

    private bool UpdateFlamingBulletInstance(Map BaseMap, Player CurPlayer, BBox PlayerBBox)
    {
        float FDT = 1.0f / 60.0f;

        if (m_bIsExploding == true)
        {
            // The timer is still 0 only on the first exploding update. The fireball is therefore
            // pushed 10 units further along its direction exactly once before the explosion plays.
            if (m_FlamingBulletTimer == 0.0f)
            {
                switch (m_FlamingBulletSpawnDirection)
                {
                    case eDirection.left:
                        m_XY.x -= (5.0f * 2.0f);
                        break;
                    case eDirection.right:
                        m_XY.x += (5.0f * 2.0f);
                        break;
                    case eDirection.up:
                        m_XY.y -= (5.0f * 2.0f);
                        break;
                    case eDirection.down:
                        m_XY.y += (5.0f * 2.0f);
                        break;
                }
            }
            // The timer rises 0.025 per update and drives frames 0 to 9 of row 1 (timer × 9). Once
            // it passes 1.0, after about 41 updates, the instance returns true.
            m_FlamingBulletTimer += FDT * 1.5f;
            m_AnimFrame = m_FlamingBulletTimer * (10.0f - 1.0f);
            m_RenderZValue = 290;
            m_NumAnimFrames = 10;
            m_FrameV = 1;
            if (m_FlamingBulletTimer > 1.0f)
            {
                return true;
            }
            return false;
        }

        bool bHasHitWall = false;
        m_RenderZValue = 425;
        m_NumAnimFrames = 8;

        float NewX = m_XY.x;
        float NewY = m_XY.y;
        // Each update moves spawnVelocity × 8 units along the direction, so the default 0.5 gives
        // 4 units per update.
        float NewSpawnVel = 8.0f;

        m_AnimFrame += FDT * 16.0f;
        switch (m_FlamingBulletSpawnDirection)
        {
            case eDirection.left:
                NewX += (m_FlamingBulletSpawnVelocity * (-NewSpawnVel));
                NewY += (m_FlamingBulletSpawnVelocity * (0.0f));
                // Wall tests begin only after the fireball is more than 42 units from its start
                // along the flight axis, so nearer walls are not detected. At 4 units per update,
                // testing begins on the eleventh update.
                if (Mathf.Abs(NewX - m_StartX) > 42.0f)
                {
                    if (m_DynamicCollision == true)
                    {
                        // The probe point is 20 units ahead of the centre, and a clear
                        // COLLISION_ON flag counts as a wall. dynamicCollision chooses between two
                        // GetPoint overloads; the other one passes a null list and a trailing 0.
                        if ((BaseMap.GetPoint(NewX - 40 + 20, NewY, eCollisionLayer.Foreground) & Map.COLLISION_ON) == 0)
                        {
                            bHasHitWall = true;
                        }
                    }
                    else
                    {
                        if ((BaseMap.GetPoint(null, NewX - 40 + 20, NewY, eCollisionLayer.Foreground, 0) & Map.COLLISION_ON) == 0)
                        {
                            bHasHitWall = true;
                        }
                    }
                }
                break;

            case eDirection.right:
                NewX += (m_FlamingBulletSpawnVelocity * (NewSpawnVel));
                NewY += (m_FlamingBulletSpawnVelocity * (0.0f));
                if (Mathf.Abs(NewX - m_StartX) > 42.0f)
                {
                    if (m_DynamicCollision == true)
                    {
                        if ((BaseMap.GetPoint(NewX + 40 - 20, NewY, eCollisionLayer.Foreground) & Map.COLLISION_ON) == 0)
                        {
                            bHasHitWall = true;
                        }
                    }
                    else
                    {
                        if ((BaseMap.GetPoint(null, NewX + 40 - 20, NewY, eCollisionLayer.Foreground, 0) & Map.COLLISION_ON) == 0)
                        {
                            bHasHitWall = true;
                        }
                    }
                }
                break;
            case eDirection.up:
                NewX += (m_FlamingBulletSpawnVelocity * (0.0f));
                NewY += (m_FlamingBulletSpawnVelocity * (-NewSpawnVel));
                if (Mathf.Abs(NewY - m_StartY) > 42.0f)
                {
                    if (m_DynamicCollision == true)
                    {
                        if ((BaseMap.GetPoint(NewX, NewY - 40 + 20, eCollisionLayer.Foreground) & Map.COLLISION_ON) == 0)
                        {
                            bHasHitWall = true;
                        }
                    }
                    else
                    {
                        if ((BaseMap.GetPoint(null, NewX, NewY - 40 + 20, eCollisionLayer.Foreground, 0) & Map.COLLISION_ON) == 0)
                        {
                            bHasHitWall = true;
                        }
                    }
                }
                break;
            case eDirection.down:
                NewX += (m_FlamingBulletSpawnVelocity * (0.0f));
                NewY += (m_FlamingBulletSpawnVelocity * (NewSpawnVel));
                if (Mathf.Abs(NewY - m_StartY) > 42.0f)
                {
                    if (m_DynamicCollision == true)
                    {
                        if ((BaseMap.GetPoint(NewX, NewY + 40 - 20, eCollisionLayer.Foreground) & Map.COLLISION_ON) == 0)
                        {
                            bHasHitWall = true;
                        }
                    }
                    else
                    {
                        if ((BaseMap.GetPoint(null, NewX, NewY + 40 - 20, eCollisionLayer.Foreground, 0) & Map.COLLISION_ON) == 0)
                        {
                            bHasHitWall = true;
                        }
                    }
                }
                break;
        }

        // The move is kept even when a wall was found ahead, so the explosion starts from the new
        // position.
        m_XY.x = NewX;
        m_XY.y = NewY;

        // The 18 × 18 hit box sits on the leading side of the centre, for example x to x + 18 when
        // flying right, or y − 18 to y when flying up. Touching the player kills them and also
        // starts the explosion, just as a wall does.
        switch (m_FlamingBulletSpawnDirection)
        {
            case eDirection.left:
                BBox lBBox = new BBox(m_XY.x - 18, m_XY.y - 9, 18, 18);
                if (PlayerBBox.IsIntersecting(lBBox))
                {
                    CurPlayer.SetPlayerKilled(eKilledReason.Enemy);
                    bHasHitWall = true;
                }
                break;
            case eDirection.right:
                BBox rBBox = new BBox(m_XY.x, m_XY.y - 9, 18, 18);
                if (PlayerBBox.IsIntersecting(rBBox))
                {
                    CurPlayer.SetPlayerKilled(eKilledReason.Enemy);
                    bHasHitWall = true;
                }
                break;
            case eDirection.up:
                BBox uBBox = new BBox(m_XY.x - 9, m_XY.y - 18, 18, 18);
                if (PlayerBBox.IsIntersecting(uBBox))
                {
                    CurPlayer.SetPlayerKilled(eKilledReason.Enemy);
                    bHasHitWall = true;
                }
                break;
            case eDirection.down:
                BBox dBBox = new BBox(m_XY.x - 9, m_XY.y, 18, 18);
                if (PlayerBBox.IsIntersecting(dBBox))
                {
                    CurPlayer.SetPlayerKilled(eKilledReason.Enemy);
                    bHasHitWall = true;
                }
                break;
        }

        if (bHasHitWall == true)
        {
            m_bIsExploding = true;
            // The first child of m_GameObject must hold a ParticleSystem, which is stopped when
            // the explosion begins.
            GameObject ChildPS = m_GameObject.transform.GetChild(0).gameObject;
            ParticleSystem pPs = ChildPS.GetComponent(typeof(ParticleSystem)) as ParticleSystem;

            pPs.Stop();

            float DistSqr = Helpers.Vector2DistanceSqr(CurPlayer.GetPosition(), m_XY);
            // Volume falls linearly with distance and reaches 0 at 600 units. A player 150 away
            // hears 0.75; from 594 units on, the volume is 0.01 or less and the sound is skipped.
            float Vol = 1.0f - Mathf.Clamp(Mathf.Sqrt(DistSqr), 0.0f, 600) / 600.0f;
            if (Vol > 0.01f)
            {
                SoundFXManager.instance.PlaySound("FireballHitWall", Vol, true);
            }
        }
        return false;
    }

    private void UpdateFlamingBullet(Map BaseMap, Player CurPlayer, BBox PlayerBBox)
    {
        float FDT = 1.0f / 60.0f;
        // This is the same countdown as Flame: timeOffset delays the first shot. After that, a
        // spawnDelay of 1.0 fires roughly every 62 updates.
        if (m_FlamingBulletCurrentTimer < 0)
        {
            m_FlamingBulletCurrentTimer = m_FlamingBulletSpawnCountdown;

            float Dsq = Helpers.Vector2DistanceSqr(CurPlayer.GetPosition(), m_XY);

            // Shots spawn only while the player is within 2550 units, using a squared comparison.
            // A cycle with the player farther away fires nothing but still restarts the timer.
            if (Dsq < (2550.0f * 2550.0f))
            {
                LevelComponentObject nlco = new LevelComponentObject();

                // The record carries half the launcher's start coordinates, its velocity, its
                // direction as an integer and its collision mode. These are the attributes the new
                // instance's Create reads back.
                nlco.m_X = m_StartX / 2;
                nlco.m_Y = m_StartY / 2;
                nlco.SetAttributeString("type", "flamingBulletInstance");
                nlco.SetAttributeFloat("spawnVelocity", m_FlamingBulletSpawnVelocity);
                nlco.SetAttributeInt("spawnDirection", (int)m_FlamingBulletSpawnDirection);
                nlco.SetAttributeBool("dynamicCollision", m_DynamicCollision);

                BaseMap.SpawnEnemy(nlco);

                // The firing sound uses the same 600-unit linear falloff as the wall-hit sound.
                float DistSqr = Helpers.Vector2DistanceSqr(CurPlayer.GetPosition(), m_XY);
                float Vol = 1.0f - Mathf.Clamp(Mathf.Sqrt(DistSqr), 0.0f, 600) / 600.0f;
                if (Vol > 0.01f)
                {
                    SoundFXManager.instance.PlaySound("FireballFired", Vol, true);
                }

            }
        }
        else
        {
            m_FlamingBulletCurrentTimer -= FDT;
        }
    }
}
