/*
 * Implements both a cannon and the cannonballs it fires, told apart by m_Type. A cannon counts
 * down spawnDelay. When the player is within 1200 units it then builds a level description of type
 * cannonInstance, with a velocity taken from spawnAngle and spawnVelocity, and hands it to
 * BaseMap.SpawnEnemy. It also plays a sound scaled by distance, may add a muzzle puff, and recoils
 * briefly after each shot. Each ball falls under gravity. Once 30 units from its start, it is
 * removed on hitting the player or when an ObstructWalk probe ahead or below finds the bit clear,
 * with an explosion effect near the player.
 */
using UnityEngine;

public class Cannon : Enemy
{
    protected float m_CannonSpawnTimeOffset;
    protected float m_CannonSpawnCountdown;
    protected float m_CannonCurrentTimer;
    protected float m_CannonSpawnAngle;
    protected float m_CannonSpawnVelocity;
    /// <summary>
    /// Recoil timer: set to 0.5 on firing; the cannon is pushed back by four times its value.
    /// </summary>
    protected float m_CannonFiredTimer;
    protected Vector2 m_StartCannonVel = new Vector2(0, 0);

    protected Vector2 m_CannonStartXY;
    protected Vector2 m_CannonVel;

    public Cannon() : base()
    {

    }

    public override void Create(GameObject ObjectRoot, LevelComponentObject ObjectInfo, string pfbName)
    {
        base.Create(ObjectRoot, ObjectInfo, pfbName);

        m_CannonSpawnTimeOffset = ObjectInfo.GetAttributeFloat("spawnTimeOffset", 0);
        m_CannonSpawnCountdown = ObjectInfo.GetAttributeFloat("spawnDelay", 1.0f);
        m_CannonSpawnAngle = ObjectInfo.GetAttributeFloat("spawnAngle", 47);
        m_CannonSpawnVelocity = ObjectInfo.GetAttributeFloat("spawnVelocity", 0);

        m_StartCannonVel.x = ObjectInfo.GetAttributeFloat("cannonVelocityX", 0.0f);
        m_StartCannonVel.y = ObjectInfo.GetAttributeFloat("cannonVelocityY", 0.0f);

        InitDefaultValues();
    }

    private void InitDefaultValues()
    {
        m_CannonVel = new Vector2(m_StartCannonVel.x, m_StartCannonVel.y);
        m_CannonStartXY = m_XY;
        
        // The spawn time offset is the fraction of the first countdown already elapsed: delay 2
        // with offset 0.25 waits 1.5. The offset is not clamped, so a value above 1 makes the
        // cannon fire on its first update.
        m_CannonCurrentTimer = m_CannonSpawnCountdown - (m_CannonSpawnCountdown * m_CannonSpawnTimeOffset);

        switch (m_Type)
        {
            case eType.cannonInstance:
                m_NumAnimFrames = 1;
                m_FrameU = 1;
                m_FrameV = 0;
                m_RenderSprite.anchor = SpriteRoot.ANCHOR_METHOD.BOTTOM_CENTER;
                break;
            case eType.cannon:
                m_NumAnimFrames = 1;
                m_FrameU = 0;
                m_FrameV = 0;

                m_RenderZValue = 423;

                // The sign of spawnVelocity sets the facing: negative faces left, zero or positive
                // faces right.
                if (m_CannonSpawnVelocity < 0)
                {
                    m_bFacingRight = false;
                }
                else
                {
                    m_bFacingRight = true;
                }

                break;
        }

        m_CannonFiredTimer = 0;
    }

    public override bool Reset(Map BaseMap)
    {
        // Only cannons are reinitialised; cannonballs return true, the value UpdateCannonInstance
        // also uses for removal.
        base.Reset(BaseMap);

        /// Only update the cannon spawners
        if (m_Type == eType.cannon)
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
        bool RemoveObject = false;

        switch (m_Type)
        {
            case eType.cannon:
                UpdateCannon(BaseMap, CurPlayer, PlayerBBox);
                break;
            case eType.cannonInstance:
                RemoveObject = UpdateCannonInstance(BaseMap, CurPlayer, PlayerBBox);
                break;
        }

        
        return RemoveObject;
    }


    private bool UpdateCannonInstance(Map BaseMap, Player CurPlayer, BBox PlayerBBox)
    {
        bool RemoveObject = false;
        float DeltaTime = 1.0f / 60.0f;
        float NewX = m_XY.x;
        float NewY = m_XY.y;

        // Same gravity step as the boulders: 5.81 / 60 is added to the y velocity, with velocities
        // in units per step.
        m_CannonVel.y += 5.81f * DeltaTime;
        NewX += m_CannonVel.x;
        NewY += m_CannonVel.y;

        float StartingDistance = (m_XY - m_CannonStartXY).magnitude;

        // Within 30 units of the start (measured before this step), a ball neither collides nor
        // kills.
        if (StartingDistance > 30)
        {
            if (m_CannonVel.x > 0.1f)
            {
                // Side probe 8 units ahead and 2 below the new centre. A ball that is nearly still
                // horizontally (|vx| <= 0.1) gets only the floor probe.
                if ((BaseMap.GetPoint(NewX + 8, NewY + 2, eCollisionLayer.Foreground) & (uint)eCollisionFlags.ObstructWalk) == 0)
                {
                    RemoveObject = true;
                }
            }
            else if (m_CannonVel.x < -0.1f)
            {
                if ((BaseMap.GetPoint(NewX - 8, NewY + 2, eCollisionLayer.Foreground) & (uint)eCollisionFlags.ObstructWalk) == 0)
                {
                    RemoveObject = true;
                }
            }

            if (IsCannonHittingFloor(BaseMap, NewX, NewY) == true)
            {
                RemoveObject = true;
            }
        }

        m_XY.x = NewX;
        m_XY.y = NewY;

        if (StartingDistance > 30)
        {
            BCircle CannonBBox = new BCircle(m_XY.x, m_XY.y, 8);
            // A ball that hits a living player kills it and is removed; against a player already
            // killed, it passes through.
            if (PlayerBBox.IsIntersecting(CannonBBox) && CurPlayer.IsKilled() == false)
            {
                CurPlayer.SetPlayerKilled(eKilledReason.Enemy);
                RemoveObject = true;
            }
        }

        if (RemoveObject == true)
        {
            // apply explosion FX
            float DistanceSqr = Helpers.Vector2DistanceSqr(CurPlayer.GetPosition(), m_XY);
            // The explosion is shown only within 950 units of the player, with squared distances
            // compared.
            if (DistanceSqr < 950 * 950)
            {
                Vector3 NewPosition = m_GameObject.transform.position;
                NewPosition.z = 420;
                GameObject SmokeFX = GamePrefabStore.instance.CreatePrefab("CannonExplosionFX", false);
                SmokeFX.transform.position = NewPosition;
            }
        }

        return RemoveObject;
    }

    private void UpdateCannon(Map BaseMap, Player CurPlayer, BBox PlayerBBox)
    {
        float DeltaTime = 1.0f / 60.0f;
        if (m_CannonCurrentTimer < 0)
        {
            // On expiry the countdown and recoil restart before the distance check, so a shot
            // skipped because the player is beyond 1200 units still costs a full interval.
            m_CannonCurrentTimer = m_CannonSpawnCountdown;
            m_CannonFiredTimer = 0.5f;

            // fire new cannonball
            float DistanceToPlayerSqr = Helpers.Vector2DistanceSqr(CurPlayer.GetPosition(), m_XY);
            if (DistanceToPlayerSqr < 1200f * 1200f)
            {

                LevelComponentObject NewCannon = new LevelComponentObject();
                // The ball starts at the cannon's start point, halved, then shifted 13 in x when
                // facing right or 7 when facing left, and 13 in negative y.
                NewCannon.m_X = m_StartX / 2;
                NewCannon.m_Y = m_StartY / 2;
                if (m_bFacingRight == true)
                {
                    NewCannon.m_X += 13;
                }
                else
                {
                    NewCannon.m_X += 7;
                }
                NewCannon.m_Y -= 13;
                NewCannon.SetAttributeString("type", "cannonInstance");

                // X uses the signed speed and y the absolute speed, so a negative spawnVelocity
                // mirrors the shot horizontally but keeps the same upward kick. With the default
                // 47 degrees and speed 10, the ball starts at about (7.31, -6.82); with -10, at
                // about (-7.31, -6.82).
                float StartVelX = (Mathf.Sin(m_CannonSpawnAngle * Helpers.ONEDEGREEINRAD) * m_CannonSpawnVelocity);
                float StartVelY = (-Mathf.Cos(m_CannonSpawnAngle * Helpers.ONEDEGREEINRAD) * Mathf.Abs(m_CannonSpawnVelocity));

                NewCannon.SetAttributeFloat("cannonVelocityX", StartVelX);
                NewCannon.SetAttributeFloat("cannonVelocityY", StartVelY);

                BaseMap.SpawnEnemy(NewCannon);

                // Volume falls linearly to 0 at 600 units, so 300 units gives 0.5. Beyond about
                // 594 units the volume is at most 0.01, and neither the sound nor the muzzle puff
                // is played.
                float SoundVol = 1.0f - (Mathf.Clamp(Mathf.Sqrt(DistanceToPlayerSqr), 0, 600) / 600.0f);

                if (SoundVol > 0.01f)
                {
                    SoundFXManager.instance.PlaySound("ArrowFired", SoundVol);

                    if (Helpers.IsHighPowered())
                    {
                        // The puff position is derived from the cannon's y with 32 subtracted and
                        // the result negated. Facing right, it is shifted 16 further in x and
                        // tilted -45 degrees.
                        Vector3 NewPosition = new Vector3(m_XY.x + 10, -(m_XY.y - 32), 450);
                        GameObject MuzzleFlashFX = GamePrefabStore.instance.CreatePrefab("pfbFXGenericSmokePuff", false);
                        float Angle = 0;
                        float Offset = 0;
                        if (m_bFacingRight)
                        {
                            Angle = -45;
                            Offset = 16;
                        }
                        else
                        {
                            Angle = 45;
                            Offset = 0;
                        }
                        NewPosition.x += Offset;
                        MuzzleFlashFX.transform.position = NewPosition;
                        MuzzleFlashFX.transform.eulerAngles = new Vector3(0, 0, Angle);
                    }

                }
            }
        }
        else
        {
            m_CannonCurrentTimer -= DeltaTime;
            // Recoil decays by 1.5 per 60 steps, so 0.5 reaches 0 after 20 steps. The cannon sits
            // up to 2 units behind its start, opposite its facing, and slides back.
            m_CannonFiredTimer -= (DeltaTime * 1.5f);

            if (m_CannonFiredTimer < 0)
            {
                m_CannonFiredTimer = 0;
            }

            if (m_bFacingRight == true)
            {
                m_XY.x = m_CannonStartXY.x - (m_CannonFiredTimer * 4);
            }
            else
            {
                m_XY.x = m_CannonStartXY.x + (m_CannonFiredTimer * 4);
            }
        }
    }

    /// <summary>
    /// A single probe 9 below the centre; a clear ObstructWalk bit counts as hitting the floor.
    /// </summary>
    private bool IsCannonHittingFloor(Map BaseMap, float NewX, float NewY)
    {
        if ((BaseMap.GetPoint(NewX, NewY + 9, eCollisionLayer.Foreground) &
             (uint)eCollisionFlags.ObstructWalk) == 0)
        {
            return true;
        }

        return false;
    }
}
