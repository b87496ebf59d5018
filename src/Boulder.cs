/*
 * Implements both a boulder spawner and the boulders it launches, told apart by m_Type. A spawner
 * counts down spawnDelay and then builds a level description of type boulderInstance, with a start
 * velocity taken from spawnAngle and spawnVelocity, and hands it to BaseMap.SpawnEnemy. Each
 * instance falls under gravity, spins with its x velocity, bounces off floor probes and kills the
 * player inside a radius-20 circle. UpdateObject returns true for an instance that should be
 * removed, and the instance leaves a smoke effect when that happens within 900 units of the
 * player.
 */
using UnityEngine;
using System.Collections.Generic;

public class Boulder : Enemy
{
    /// <summary>
    /// Spawner settings: seconds between launches, launch angle in degrees, and launch speed.
    /// </summary>
    protected float m_BoulderSpawnCountdown;
    protected float m_BoulderCurrentTimer;
    protected float m_BoulderSpawnAngle;
    protected float m_BoulderSpawnVelocity;
    /// <summary>
    /// Velocity an instance starts with, read from the boulderVelocityX/Y attributes that the
    /// spawner writes.
    /// </summary>
    protected Vector2 m_StartBoulderVel = new Vector2(0, 0);

    /// <summary>
    /// Position at initialisation; instances use it to measure how far they have travelled.
    /// </summary>
    protected Vector2 m_BoulderStartXY;
    protected Vector2 m_BoulderVel;
    protected float m_BoulderRotation;

    /// <summary>
    /// When set, an instance is also removed on entering a boulderStop trigger; the spawner passes
    /// its own value on to each boulder it launches.
    /// </summary>
    protected bool m_DynamicCollision = false;

    private List<DynamicComponent> m_NearbyPlatforms;

    public Boulder() : base()
    {

    }

    public override void Create(GameObject ObjectRoot, LevelComponentObject ObjectInfo, string pfbName)
    {
        base.Create(ObjectRoot, ObjectInfo, pfbName);

        m_BoulderSpawnCountdown = ObjectInfo.GetAttributeFloat("spawnDelay", 1.0f);
        m_BoulderSpawnAngle = ObjectInfo.GetAttributeFloat("spawnAngle", 0);
        m_BoulderSpawnVelocity = ObjectInfo.GetAttributeFloat("spawnVelocity", 0);

        m_StartBoulderVel.x = ObjectInfo.GetAttributeFloat("boulderVelocityX", 0.0f);
        m_StartBoulderVel.y = ObjectInfo.GetAttributeFloat("boulderVelocityY", 0.0f);

        m_DynamicCollision = ObjectInfo.GetAttributeBool("dynamicCollision", false);

        InitDefaultValues();
    }

    private void InitDefaultValues()
    {
        // A random starting spin means launched boulders do not all show the same rotation.
        m_BoulderRotation = UnityEngine.Random.Range(0.0f, 360.0f);
        m_BoulderVel = new Vector2(m_StartBoulderVel.x, m_StartBoulderVel.y);
        m_BoulderStartXY = m_XY;

        // Starting at 0, the spawner launches on its second update, because the first call only
        // takes the timer below zero.
        m_BoulderCurrentTimer = 0;

        switch(m_Type)
        {
            case eType.boulder:
            case eType.boulderInstance:
                m_NumAnimFrames = 1;
                m_FrameU = 0;
                m_FrameV = 0;
                m_RenderSprite.anchor = SpriteRoot.ANCHOR_METHOD.BOTTOM_CENTER;
            break;
        }

        m_RenderZValue = 427;
    }

    public override bool Reset(Map BaseMap)
    {
        // Only spawners are reinitialised. Instances skip InitDefaultValues and return true, the
        // same value UpdateObject returns when an instance should be removed.
        base.Reset(BaseMap);

        /// Only update the boulder spawners
        if (m_Type == eType.boulder)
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

        switch(m_Type)
        {
            case eType.boulder:
                UpdateBoulder(BaseMap, CurPlayer, PlayerBBox);
                break;
            case eType.boulderInstance:
                RemoveObject = UpdateBoulderInstance(BaseMap, CurPlayer, PlayerBBox);
                break;
        }

        // Only instances get their spin applied to the sprite.
        if (m_Type == eType.boulderInstance)
        {
            m_GameObject.transform.eulerAngles = new Vector3(0, 0, m_BoulderRotation);
        }

        return RemoveObject;
    }

    private bool UpdateBoulderInstance(Map BaseMap, Player CurPlayer, BBox PlayerBBox)
    {
        bool RemoveObject = false;

        float DeltaTime = 1.0f / 60.0f;
        float NewX = m_XY.x;
        float NewY = m_XY.y;

        // Gravity adds 5.81 / 60 to the y velocity each step, so positive y points downward here;
        // velocities are in units per step.
        m_BoulderVel.y += 5.81f * DeltaTime;
        // Spin follows horizontal speed: moving at 2 units per step lowers the rotation by 5
        // degrees each step.
        m_BoulderRotation -= (m_BoulderVel.x) * 2.5f;
        NewX += m_BoulderVel.x;
        NewY += m_BoulderVel.y;

        // Distance is measured from the position before this step. Within 50 units of the start,
        // an instance is neither removed by the side probe nor collided with the floor.
        float StartingDistance = (m_XY - m_BoulderStartXY).magnitude;

        if (StartingDistance > 50)
        {
            // A probe 24 units ahead in the direction of travel and 3 below the new centre ends
            // the boulder when it finds the ObstructWalk bit clear. A boulder that is nearly still
            // horizontally (|vx| <= 0.1) skips this check.
            if (m_BoulderVel.x > 0.1f)
            {
                if ((BaseMap.GetPoint(m_NearbyPlatforms, NewX + 24, NewY + 3, eCollisionLayer.Foreground) & (uint)eCollisionFlags.ObstructWalk) == 0)
                {
                    RemoveObject = true;
                }
            }
            else if (m_BoulderVel.x < -0.1f)
            {
                if ((BaseMap.GetPoint(m_NearbyPlatforms, NewX - 24, NewY + 3, eCollisionLayer.Foreground) & (uint)eCollisionFlags.ObstructWalk) == 0)
                {
                    RemoveObject = true;
                }
            }
        }

        if (RemoveObject == false)
        {
            // FloorHit names which of three probes reported a floor: 0 the lower-left, 1 the one
            // straight below, 2 the lower-right, and -1 none.
            int FloorHit = IsBoulderHittingFloor(BaseMap, NewX, NewY);
            if (StartingDistance <= 50)
            {
                FloorHit = -1;
            }
            if (FloorHit != -1)
            {
                // The loop sets HeightAdjust to -i for each i from 1 to 5 whose point, i units
                // above the probe that hit, has the ObstructFloor bit set; the last such i wins.
                // If the bit is set at 1, 2 and 3 but not at 4 or 5, NewY drops by 3.
                float HeightAdjust = 0;
                for (int i = 1; i < 6; i++)
                {
                    if (FloorHit == 0)
                    {
                        if ((BaseMap.GetPoint(m_NearbyPlatforms, NewX + 6 - 20, NewY + 14 - i, eCollisionLayer.Foreground) & (uint)eCollisionFlags.ObstructFloor) != 0)
                        {
                            HeightAdjust = -i;
                        }
                        else
                        {
                            continue;
                        }
                    }
                    else if (FloorHit == 1)
                    {
                        if ((BaseMap.GetPoint(m_NearbyPlatforms, NewX + 20 - 20, NewY + 20 - i, eCollisionLayer.Foreground) & (uint)eCollisionFlags.ObstructFloor) != 0)
                        {
                            HeightAdjust = -i;
                        }
                        else
                        {
                            continue;
                        }
                    }
                    else if (FloorHit == 2)
                    {
                        if ((BaseMap.GetPoint(m_NearbyPlatforms, NewX + 34 - 20, NewY + 14 - i, eCollisionLayer.Foreground) & (uint)eCollisionFlags.ObstructFloor) != 0)
                        {
                            HeightAdjust = -i;
                        }
                        else
                        {
                            continue;
                        }
                    }
                }
                NewY += HeightAdjust;

                // A hit on a side probe turns part of the fall into sideways speed: a left hit
                // adds 0.4 of the y velocity to x, a right hit subtracts it, so a boulder falling
                // at 3 per step gains 1.2 toward +x from a left hit.
                if (FloorHit == 0)
                {
                   m_BoulderVel.x += m_BoulderVel.y * 0.4f;
                }

                if (FloorHit == 2)
                {
                   m_BoulderVel.x -= m_BoulderVel.y * 0.4f;
                }

                // Bounce: the y velocity reverses and keeps 32 percent, so 4 downward becomes 1.28
                // upward.
                m_BoulderVel.y = -m_BoulderVel.y * 0.32f;
            }
        }

        m_XY.x = NewX;
        m_XY.y = NewY;

        if (m_DynamicCollision)
        {
            // The trigger test uses the new position and can remove a boulder that the probes
            // kept.
            if (BaseMap.HasHitTrigger(NewX, NewY, Trigger.eMode.boulderStop))
            {
                RemoveObject = true;
            }
        }

        // The kill check also runs on the step the boulder is removed.
        BCircle BoulderBBox = new BCircle(m_XY.x, m_XY.y, 20);
        if (PlayerBBox.IsIntersecting(BoulderBBox))
        {
            CurPlayer.SetPlayerKilled(eKilledReason.Enemy);
        }

        if (RemoveObject == true)
        {
            // apply explosion FX
            float DistanceSqr = Helpers.Vector2DistanceSqr(CurPlayer.GetPosition(), m_XY);
            // Smoke is spawned only within 900 units of the player, with squared distances
            // compared, and is placed at z 450.
            if (DistanceSqr < 900 * 900)
            {
                Vector3 NewPosition = m_GameObject.transform.position;
                NewPosition.z = 450;
                GameObject SmokeFX = GamePrefabStore.instance.CreatePrefab("BoulderExplosionFXSmoke", false);
                SmokeFX.transform.position = NewPosition;
            }
        }

        return RemoveObject;
    }

    private void UpdateBoulder(Map BaseMap, Player CurPlayer, BBox PlayerBBox)
    {
        float DeltaTime = 1.0f / 60.0f;
        if (m_BoulderCurrentTimer < 0)
        {
            // The countdown restarts when the launch happens, so with spawnDelay 1 launches come
            // about every 62 steps: about 61 decrements to pass zero, plus the launch step.
            m_BoulderCurrentTimer = m_BoulderSpawnCountdown;

            // spawn new boulder
            LevelComponentObject NewBoulder = new LevelComponentObject();
            NewBoulder.m_X = m_StartX / 2;
            NewBoulder.m_Y = m_StartY / 2;
            NewBoulder.SetAttributeString("type", "boulderInstance");

            // The launch velocity comes from the angle: 0 degrees fires straight up at
            // spawnVelocity (x 0, y -v), and 90 degrees fires along +x.
            float StartVelX = (Mathf.Sin(m_BoulderSpawnAngle * Helpers.ONEDEGREEINRAD) * m_BoulderSpawnVelocity);
            float StartVelY = (-Mathf.Cos(m_BoulderSpawnAngle * Helpers.ONEDEGREEINRAD) * m_BoulderSpawnVelocity);

            NewBoulder.SetAttributeFloat("boulderVelocityX", StartVelX);
            NewBoulder.SetAttributeFloat("boulderVelocityY", StartVelY);

            NewBoulder.SetAttributeBool("dynamicCollision", m_DynamicCollision);

            BaseMap.SpawnEnemy(NewBoulder);
        }
        else
        {
            m_BoulderCurrentTimer -= DeltaTime;
        }
    }

    /// <summary>
    /// Probes the left (x-14, y+14), bottom (x, y+20) and right (x+14, y+14) points in that order
    /// and returns the first whose ObstructWalk bit is clear. A left hit therefore hides a bottom
    /// or right hit on the same step; returns -1 when none is clear.
    /// </summary>
    private int IsBoulderHittingFloor(Map BaseMap, float NewX, float NewY)
    {
        int FloorHit = -1;

        if ((BaseMap.GetPoint(m_NearbyPlatforms, NewX + 6 - 20, NewY + 14, eCollisionLayer.Foreground) & (uint)eCollisionFlags.ObstructWalk) == 0)
        {
            FloorHit = 0;
        }
        else if ((BaseMap.GetPoint(m_NearbyPlatforms, NewX + 20 - 20, NewY + 20, eCollisionLayer.Foreground) & (uint)eCollisionFlags.ObstructWalk) == 0)
        {
            FloorHit = 1;
        }
        else if ((BaseMap.GetPoint(m_NearbyPlatforms, NewX + 34 - 20, NewY + 14, eCollisionLayer.Foreground) & (uint)eCollisionFlags.ObstructWalk) == 0)
        {
            FloorHit = 2;
        }

        return FloorHit;
    }
}
