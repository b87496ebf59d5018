/*
 * Drives a water enemy in one of two modes, chosen once the map is available. A plain jellyfish
 * bobs around an idle point. When a living player in water comes within its activation radius, it
 * accelerates toward them and bounces off blocked probes. When the player dies or leaves the
 * water, it swims back to its spawn. A spline jellyfish instead follows a named map spline on a
 * looping timer, smoothing its position toward the spline point. Create reads attributes,
 * InitDefaultValues resets per-life state and InitDefaultValuesPostCreate resolves the spline and
 * places the enemy; Reset repeats the last two in that order.
 */
using UnityEngine;

public class Jellyfish : Enemy
{
    protected float m_TurnTimer;

    /// <summary>
    /// Idle anchor for the bob. It starts at the spawn point and is moved to wherever a chase ends,
    /// so bobbing resumes from that spot.
    /// </summary>
    private Vector2 m_InternalXY;
    protected float m_TopY;
    protected float m_BottomY;
    protected float m_OffsetX;
    protected float m_OffsetY;
    protected bool m_bIsChasing;

    protected float m_ChaseDestX;
    protected float m_ChaseDestY;

    protected float m_ChaseVelX;
    protected float m_ChaseVelY;

    protected float m_CurChaseDestX;
    protected float m_CurChaseDestY;

    /// <summary>
    /// Stored doubled and compared with the squared player distance, so the default 80 becomes 160
    /// and the test is distance squared &lt; 25600.
    /// </summary>
    protected float m_ActivationRadius;

    protected float m_Timer;
    protected string m_Spline;
    protected Spline m_SplineObject;
    protected float m_TimeOffset;
    protected float m_Duration;
    protected float m_SmoothLevel;

    public override void Create(GameObject ObjectRoot, LevelComponentObject ObjectInfo, string pfbName)
    {
        base.Create(ObjectRoot, ObjectInfo, pfbName);

        // Offsets and radius are all doubled from the level values; with the defaults the plain
        // path runs from the start to start + (100, -100).
        m_OffsetX = ObjectInfo.GetAttributeFloat("offsetX", 50.0f) * 2.0f;
        m_OffsetY = ObjectInfo.GetAttributeFloat("offsetY", -50.0f) * 2.0f;
        m_ActivationRadius = ObjectInfo.GetAttributeFloat("activationRadius", 80.0f) * 2.0f;
        // The literal string "null" means no spline; InitDefaultValuesPostCreate compares against
        // that exact text.
        m_Spline = ObjectInfo.GetAttributeString("spline", "null");
        m_Duration = ObjectInfo.GetAttributeFloat("duration", 1.0f);
        m_SmoothLevel = ObjectInfo.GetAttributeFloat("smoothLevel", 0.18f);
        m_TimeOffset = ObjectInfo.GetAttributeFloat("timeOffset", 0.0f);

        InitDefaultValues();
    }
    private void InitDefaultValues()
    {
        // Cleared so that each Reset looks the spline up again in InitDefaultValuesPostCreate.
        m_SplineObject = null;
        m_Timer = 0.0f;
        m_bIsChasing = false;
        m_TurnTimer = 0.0f;
        m_NumAnimFrames = 12;
        m_FrameU = 0;
        m_FrameV = 0;
        m_FrameSizeU = 20;
        m_FrameSizeV = 32;
        m_NumAnimFramesPerLine = 6;

        // timeOffset is a fraction of a full out-and-back cycle of two durations, clamped to 0..1
        // first: with duration 1 and timeOffset 0.5 the timer starts at 1.0.
        float totalDuration = m_Duration * 2.0f;
        m_TimeOffset = Mathf.Clamp(m_TimeOffset, 0.0f, 1.0f);
        m_Timer = m_TimeOffset * totalDuration;
        // A random start frame gives each instance its own animation phase, and so its own bob
        // phase, since the bob sine reads m_AnimFrame.
        m_AnimFrame = Random.Range(0.0f, 100.0f);
        m_InternalXY = new Vector2(m_StartX, m_StartY);
    }
    private void InitDefaultValuesPostCreate(Map BaseMap)
    {
        // If a name is given but the map has no such spline, the error is logged and the method
        // returns before any positioning, leaving m_Type and m_XY untouched.
        if (m_Spline != "null")
        {
            m_SplineObject = BaseMap.GetSpline(m_Spline);
            if (m_SplineObject == null)
            {
                Debug.LogError("Couldn't find spline: " + m_Spline);
                Helpers.AddError("Enemy '" + m_Name + "' - couldn't find spline called: " + m_Spline);
                return;
            }
        }
        // Only a plain jellyfish is promoted; any other m_Type matches no case in the switch below
        // and is not positioned.
        if (m_SplineObject != null && m_Type == eType.jellyfish)
        {
            m_Type = eType.splineJellyfish;
        }
        switch (m_Type)
        {
            case eType.jellyfish:
                m_XY = UpdateJellyfishPosition();
                break;
            case eType.splineJellyfish:
                // The timer is wrapped once into [0, duration], as the spline update does.
                if (m_Timer > m_Duration)
                {
                    m_Timer -= m_Duration;
                }
                // With duration 1 and a timer of 1.0, T is 1, the spline's end. The smoothed chase
                // point is seeded here so UpdateSplineJellyfish starts on the spline rather than
                // sliding in.
                float T = m_Timer / m_Duration;
                Vector2 SplinePos = m_SplineObject.GetSplinePos(T);
                // The (-20, +20) shift is undone by the (+20, -19) hit circle in
                // UpdateSplineJellyfish, so the circle lies one unit off the smoothed spline
                // point.
                m_XY.x = SplinePos.x - 20.0f;
                m_XY.y = SplinePos.y + 20.0f;
                m_CurChaseDestX = m_XY.x;
                m_CurChaseDestY = m_XY.y;
                break;
        }
    }
    public override bool Reset(Map BaseMap)
    {
        base.Reset(BaseMap);
        InitDefaultValues();
        InitDefaultValuesPostCreate(BaseMap);
        return false;
    }

    public override void PostCreate(Map BaseMap)
    {
        base.PostCreate(BaseMap);
        InitDefaultValuesPostCreate(BaseMap);
    }

    /// <summary>
    /// A type other than the two listed is not moved, but its position is still reported to the map
    /// every frame.
    /// </summary>
    public override bool UpdateObject(Map BaseMap, Player CurPlayer, BBox PlayerBBox)        // return true to destroy
    {
        switch (m_Type)
        {
            case eType.jellyfish:
                UpdateJellyfish(BaseMap, CurPlayer, PlayerBBox);
                break;
            case eType.splineJellyfish:
                UpdateSplineJellyfish(BaseMap, CurPlayer, PlayerBBox);
                break;
        }

        BaseMap.AddEnemyPosition(m_XY);
        return false;
    }

    private Vector2 UpdateJellyfishPosition()
    {
        // Maps the timer onto an out-and-back path. In [0, d] the eased T goes outward; in (d, 2d]
        // 1 - T comes back; beyond 2d the stored timer is wrapped. With d = 1, a timer of 1.5 uses
        // T from 0.5 reversed, and 2.3 sets m_Timer to 0.3.
        float Timer = m_Timer;
        if (Timer <= m_Duration)
        {
            float T = Timer / m_Duration;
            T = EaseT(T, 0.4f, m_Duration);
            return GetOffset(T);
        }
        Timer -= m_Duration;
        if (Timer <= m_Duration)
        {
            float T = Timer / m_Duration;
            T = EaseT(T, 0.4f, m_Duration);
            T = 1.0f - T;
            return GetOffset(T);
        }
        // Only this branch writes m_Timer, and each call removes just one period of 2d.
        m_Timer = Timer - m_Duration;
        float NewT = m_Timer / m_Duration;
        NewT = EaseT(NewT, 0.4f, m_Duration);
        return GetOffset(NewT);
    }
    private void UpdateSplineJellyfish(Map BaseMap, Player CurPlayer, BBox PlayerBBox)
    {
        // After a Reset whose lookup fails, m_Type can still be splineJellyfish with no spline;
        // the enemy then stays where it is, with no hit test.
        if (m_SplineObject == null)
            return;
        // Fixed step of one sixtieth of a second per update, whatever the real frame time.
        float DeltaTime = 1.0f / 60.0f;
        m_Timer += DeltaTime;
        // One subtraction is enough to wrap a timer that grows by 1/60 per call, provided the
        // duration is at least 1/60.
        if (m_Timer > m_Duration)
        {
            m_Timer -= m_Duration;
        }
        m_AnimFrame += DeltaTime * 12.0f;        // play the animation back at normal speed
        float T = m_Timer / m_Duration;
        Vector2 SplinePos = m_SplineObject.GetSplinePos(T);
        m_ChaseDestX = SplinePos.x - 20.0f;
        m_ChaseDestY = SplinePos.y + 20.0f;
        // Once the turn timer runs out, m_OverrideAnimFrame is forced back to -1 on every frame.
        m_TurnTimer -= DeltaTime;
        if (m_TurnTimer <= 0.0f)
        {
            m_TurnTimer = 0.0f;
            m_OverrideAnimFrame = -1;
        }
        // The rate is 34 × smoothLevel, which is 6.12 at the default 0.18. m_CurChaseDest holds
        // the smoothed point and becomes the drawn position.
        Helpers.DeltaTend(ref m_CurChaseDestX, m_ChaseDestX, 34.0f * m_SmoothLevel, DeltaTime);
        Helpers.DeltaTend(ref m_CurChaseDestY, m_ChaseDestY, 34.0f * m_SmoothLevel, DeltaTime);
        m_XY.x = m_CurChaseDestX;
        m_XY.y = m_CurChaseDestY;

        // Any overlap with the radius-14 circle kills the player; the enemy itself is never
        // destroyed, since UpdateObject returns false.
        BCircle CollisionCircle = new BCircle(m_XY.x + 20.0f, m_XY.y - 19.0f, 14.0f);
        if (PlayerBBox.IsIntersecting(CollisionCircle))
        {
            CurPlayer.SetPlayerKilled(eKilledReason.Enemy, null);
        }
    }

    private void UpdateJellyfish(Map BaseMap, Player CurPlayer, BBox PlayerBBox)
    {
        float DeltaTime = 1.0f / 60.0f;

        // Idle bob of ±12 around m_InternalXY. m_AnimFrame grows 0.2 per frame, so the sine
        // argument advances 0.04 rad per frame and one bob takes about 157 frames, roughly 2.6 s.
        if (!m_bIsChasing)
        {
            Vector2 IdleXY = new Vector2(m_InternalXY.x, m_InternalXY.y);
            m_AnimFrame += DeltaTime * 12.0f;        // play the animation back at normal speed
            float Distance = CurPlayer.GetDistanceSq(m_XY.x, m_XY.y);
            // All three must hold: squared distance under the squared radius, player in water and
            // player not killed.
            if (Distance < m_ActivationRadius * m_ActivationRadius && CurPlayer.IsInWater() && !CurPlayer.IsKilled())
            {
                m_bIsChasing = true;
                // The chase starts from the current bobbing position with zero velocity, so there
                // is no jump on the first chasing frame.
                m_ChaseDestX = IdleXY.x;
                m_ChaseDestY = IdleXY.y + Mathf.Sin(m_AnimFrame * 0.2f) * 12.0f;
                m_ChaseVelX = 0.0f;
                m_ChaseVelY = 0.0f;
            }
                // These two lines run on every idle frame, including the frame on which chasing
                // begins.
                m_XY.x = IdleXY.x;
                m_XY.y = IdleXY.y + Mathf.Sin(m_AnimFrame * 0.2f) * 12.0f;
        }
        else
        {
            m_AnimFrame += DeltaTime * 12.0f;        // play the animation back at normal speed
            Vector2 PlayerPosition = CurPlayer.GetPosition();
            Vector2 Direction = PlayerPosition - new Vector2(m_XY.x, m_XY.y);
            bool bReturning = false;
            // The return target is the spawn point, not m_InternalXY. Within 10 units chasing
            // stops and the bob restarts from the current spot with the animation at 0; the
            // direction is still applied on that last frame.
            if (CurPlayer.IsKilled() || !CurPlayer.IsInWater())
            {
                Direction.x = m_StartX - m_XY.x;
                Direction.y = m_StartY - m_XY.y;
                bReturning = true;
                if (Direction.magnitude < 10.0f)
                {
                    m_bIsChasing = false;
                    m_InternalXY = m_XY;
                    m_AnimFrame = 0;
                }
            }
            // Normalising makes acceleration independent of distance. When chasing it is 0.062 ×
            // 1.15 ≈ 0.071 per frame with a cap of 0.73, about 10 frames to reach; when returning
            // it is 0.062 × 1.4 ≈ 0.087 with a cap of 0.55. Unity leaves a zero vector at zero.
            Direction.Normalize();
            
            float MaxVel = 0.73f;
            if (bReturning)
            {
                Direction *= 1.4f;
                MaxVel = 0.55f;
            }
            else
            {
                Direction *= 1.15f;
            }
            m_ChaseVelX += Direction.x * 0.062f;
            m_ChaseVelY += Direction.y * 0.062f;
            bool bValidX = true;
            bool bValidY = true;
            // Horizontal probes sit at x+4 when moving left or x+36 when moving right, each at
            // y-50 and y-18. A hit with flag 0x0002 or 0x0004 on either probe blocks the x axis.
            if (m_ChaseVelX < 0.0f)
            {
                // check points to the left
                uint pt1 = BaseMap.GetPoint(m_ChaseDestX + 4.0f, m_ChaseDestY + 10.0f - 60.0f, eCollisionLayer.Foreground);
                uint pt2 = BaseMap.GetPoint(m_ChaseDestX + 4.0f, m_ChaseDestY + 42.0f - 60.0f, eCollisionLayer.Foreground);
                if ((pt1 & 0x0002) != 0 || (pt1 & 0x0004) != 0)
                {
                    bValidX = false;
                }
                if ((pt2 & 0x0002) != 0 || (pt2 & 0x0004) != 0)
                {
                    bValidX = false;
                }
            }
            else
            {
                // check points to the right
                uint pt1 = BaseMap.GetPoint(m_ChaseDestX + 36.0f, m_ChaseDestY + 10.0f - 60.0f, eCollisionLayer.Foreground);
                uint pt2 = BaseMap.GetPoint(m_ChaseDestX + 36.0f, m_ChaseDestY + 42.0f - 60.0f, eCollisionLayer.Foreground);
                if ((pt1 & 0x0002) != 0 || (pt1 & 0x0004) != 0)
                {
                    bValidX = false;
                }
                if ((pt2 & 0x0002) != 0 || (pt2 & 0x0004) != 0)
                {
                    bValidX = false;
                }
            }
            // Upward probes sit at x+9 and x+30 at y-56; downward probes use the same x at y-8.
            // Either hit blocks the y axis.
            if (m_ChaseVelY < 0.0f)
            {
                // check points above
                uint pt1 = BaseMap.GetPoint(m_ChaseDestX + 9.0f, m_ChaseDestY + 4.0f - 60.0f, eCollisionLayer.Foreground);
                uint pt2 = BaseMap.GetPoint(m_ChaseDestX + 30.0f, m_ChaseDestY + 4.0f - 60.0f, eCollisionLayer.Foreground);
                if ((pt1 & 0x0002) != 0 || (pt1 & 0x0004) != 0)
                {
                    bValidY = false;
                }
                if ((pt2 & 0x0002) != 0 || (pt2 & 0x0004) != 0)
                {
                    bValidY = false;
                }
            }
            else
            {
                // check points below
                uint pt1 = BaseMap.GetPoint(m_ChaseDestX + 9.0f, m_ChaseDestY - 8.0f, eCollisionLayer.Foreground);
                uint pt2 = BaseMap.GetPoint(m_ChaseDestX + 30.0f, m_ChaseDestY - 8.0f, eCollisionLayer.Foreground);
                if ((pt1 & 0x0002) != 0 || (pt1 & 0x0004) != 0)
                {
                    bValidY = false;
                }
                if ((pt2 & 0x0002) != 0 || (pt2 & 0x0004) != 0)
                {
                    bValidY = false;
                }
            }
            // A blocked axis bounces: its velocity reverses at 30%, so -0.5 becomes 0.15, and this
            // frame's step already moves away.
            if (!bValidX)
            {
                m_ChaseVelX = -m_ChaseVelX * 0.3f;
            }
            if (!bValidY)
            {
                m_ChaseVelY = -m_ChaseVelY * 0.3f;
            }
            m_OverrideAnimFrame = -1;
            m_ChaseDestX += m_ChaseVelX;
            m_ChaseDestY += m_ChaseVelY;
            // The clamp runs after the position step, so it limits the velocity used from the next
            // frame onward.
            m_ChaseVelX = Mathf.Clamp(m_ChaseVelX, -MaxVel, MaxVel);
            m_ChaseVelY = Mathf.Clamp(m_ChaseVelY, -MaxVel, MaxVel);
            m_XY.x = m_ChaseDestX;
            m_XY.y = m_ChaseDestY;

            // Kill box 28 × 38, spanning x+6 to x+34 and y-54 to y-16.
            BBox CollisionBox = new BBox(m_XY.x + 6.0f, m_XY.y - 54.0f, 28.0f, 38.0f);
            if (PlayerBBox.IsIntersecting(CollisionBox))
            {
                CurPlayer.SetPlayerKilled(eKilledReason.Enemy, null);
            }
        }
    }

    /// <summary>
    /// Linear point from the spawn at T = 0 to the spawn plus the doubled offsets at T = 1; T
    /// outside 0..1 extrapolates.
    /// </summary>
    private Vector2 GetOffset(float TValue)
    {
        return new Vector2(m_StartX + (m_OffsetX * TValue), m_StartY + (m_OffsetY * TValue));
    }
}
