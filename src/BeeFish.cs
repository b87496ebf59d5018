/*
 * Runs six flying or swimming enemy variants in one class, chosen by m_Type: a bee or fish that
 * travels back and forth between its start point and a fixed offset, a spline-following form of
 * each, and a chase form of each that bobs in place until the player comes near and then steers
 * toward them. Create reads the level attributes and InitDefaultValues resets per-run state.
 * PostCreate and Reset then resolve the named spline and turn a plain bee or fish into its spline
 * form when the spline is found. UpdateObject is called once per tick, advances by a fixed 1/60
 * step, dispatches on m_Type, kills the player when their box overlaps the enemy's hit shape, and
 * reports the position to the map.
 */
using UnityEngine;

public class BeeFish : Enemy
{
    /// <summary>
    /// Counts down from 0.4 while a turn animation plays; a new facing can only be chosen while it
    /// is at or below zero.
    /// </summary>
    protected float m_TurnTimer;

    /// <summary>
    /// Centre of the idle bob for chase types: set to the start point on init, and to the current
    /// position when a chase fish gets back home.
    /// </summary>
    private Vector2 m_InternalXY; // For chasing

    // Float Parameters
    protected float m_TopY;
    protected float m_BottomY;

    /// <summary>
    /// Both offsets are doubled from their attributes; the plain bee and fish travel from the start
    /// point to start plus this offset and back.
    /// </summary>
    protected float m_OffsetX;
    protected float m_OffsetY;

    /// <summary>
    /// Facing the running turn ends in; the first half of the turn still shows the opposite facing.
    /// </summary>
    protected bool m_bTurnFacingRight;

    // Chase Bee Parameters
    protected bool m_bIsChasing;

    /// <summary>
    /// For chase types this pair is the live position and the velocity added to it each tick;
    /// spline types use only m_ChaseDestX/Y, as the raw point sampled from the spline.
    /// </summary>
    protected float m_ChaseDestX;
    protected float m_ChaseDestY;
    protected float m_ChaseVelX;
    protected float m_ChaseVelY;

    /// <summary>
    /// Smoothed spline position, eased toward m_ChaseDest each tick and copied into m_XY.
    /// </summary>
    protected float m_CurChaseDestX;
    protected float m_CurChaseDestY;

    /// <summary>
    /// Doubled from the attribute, so the default 80 becomes 160 and is compared as 25600 against
    /// the player's squared distance.
    /// </summary>
    protected float m_ActivationRadius;

    // Bee Spline parameters
    protected float m_Timer;
    /// <summary>
    /// The literal string "null", which is also the default, means no spline was given.
    /// </summary>
    protected string m_Spline;
    protected Spline m_SplineObject;
    /// <summary>
    /// Fraction of the cycle the timer starts at; clamped to 0..1 in InitDefaultValues.
    /// </summary>
    protected float m_TimeOffset;
    /// <summary>
    /// Seconds per leg: plain types need 2 × Duration for a full out-and-back, spline types need
    /// Duration for one pass along the spline.
    /// </summary>
    protected float m_Duration;
    /// <summary>
    /// Fraction of the remaining gap the plain types close per tick, and a factor in the spline
    /// types' easing rate.
    /// </summary>
    protected float m_SmoothLevel;

    public BeeFish()
    {
    }

    /// <summary>
    /// Only reads attributes and resets state here; the spline can only be looked up in PostCreate,
    /// once the Map is passed in.
    /// </summary>
    override public void Create(GameObject ObjectRoot, LevelComponentObject ObjectInfo, string pfbName)
    {
        base.Create(ObjectRoot, ObjectInfo, pfbName);

        // With the defaults the travel offset becomes (100, -100) and the activation radius 160.
        m_OffsetX = ObjectInfo.GetAttributeFloat("offsetX", 50.0f) * 2.0f;
        m_OffsetY = ObjectInfo.GetAttributeFloat("offsetY", -50.0f) * 2.0f;
        m_ActivationRadius = ObjectInfo.GetAttributeFloat("activationRadius", 80.0f) * 2.0f;

        m_Spline = ObjectInfo.GetAttributeString("spline", "null");
        m_Duration = ObjectInfo.GetAttributeFloat("duration", 1.0f);
        m_SmoothLevel = ObjectInfo.GetAttributeFloat("smoothLevel", 0.18f);
        m_TimeOffset = ObjectInfo.GetAttributeFloat("timeOffset", 0.0f);

        // Must run after the attributes are read, because it derives m_Timer from m_TimeOffset and
        // m_Duration.
        InitDefaultValues();
    }

    /// <summary>
    /// Restores per-run state before InitDefaultValuesPostCreate runs. It leaves m_Type alone, so
    /// an enemy already turned into a spline form stays one across resets, and that is why each
    /// switch lists the plain and spline cases together.
    /// </summary>
    void InitDefaultValues()
    {
        m_SplineObject = null;
        m_Timer = 0.0f;
        m_bIsChasing = false;

        m_TurnTimer = 0;

        // Sets the frame count and sheet cell per variant; chase forms use 2 frames and the rest
        // use 4.
        switch (m_Type)
        {
            case eType.bee:
            case eType.splineBee:
                m_NumAnimFrames = 4;
                m_FrameU = 0;
                m_FrameV = 0;
                break;
            case eType.fish:
            case eType.splineFish:
                m_NumAnimFrames = 4;
                m_FrameU = 0;
                m_FrameV = 0;
                break;
            case eType.chaseBee:
                m_NumAnimFrames = 2;
                m_FrameU = 0;
                m_FrameV = 0;
                break;
            case eType.chaseFish:
                m_NumAnimFrames = 2;
                m_FrameU = 0;
                m_FrameV = 0;
                break;
        }

        // Total is one full out-and-back cycle. With timeOffset 0.25 and Duration 1, m_Timer
        // starts at 0.5, halfway along the outward leg.
        float Total = m_Duration * 2.0f;

        // Apply Timer Offset
        m_TimeOffset = Mathf.Clamp(m_TimeOffset, 0.0f, 1.0f);

        m_Timer = m_TimeOffset * Total;
        // A random starting phase, so enemies placed together do not animate in step.
        m_AnimFrame = Random.Range(0.0f, 100.0f);

        // Chase types bob around this point while idle.
        m_InternalXY = new Vector2(m_StartX, m_StartY);
    }

    /// <summary>
    /// A failed lookup logs the error and returns early with m_SplineObject null. m_Type stays as
    /// it is and m_XY is not set here; the spline update methods then return at once.
    /// </summary>
    void InitDefaultValuesPostCreate(Map BaseMap)
    {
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

        // Only the plain bee and fish are switched to spline forms; chase forms ignore any spline.
        if (m_SplineObject != null)
        {
            switch (m_Type)
            {
                case eType.bee:
                    m_Type = eType.splineBee;
                    break;
                case eType.fish:
                    m_Type = eType.splineFish;
                    break;
            }
        }

        // Plain forms snap to their bob position for the current timer so the first tick starts in
        // place. Chase forms get their position on their first update.
        switch (m_Type)
        {
            case eType.bee:
            case eType.fish:
                m_XY = UpdateBeeFishPosition();
                break;
            case eType.splineBee:
            case eType.splineFish:
                // A spline runs one way over Duration, unlike the ping-pong bob. The -20 / +20
                // offset matches the update methods, and seeding m_CurChaseDest stops the smoothed
                // position from sliding in from somewhere else on the first frame. The timer is
                // scaled for the bob's full cycle, so it is wrapped once as the spline update does.
                if (m_Timer > m_Duration)
                {
                    m_Timer -= m_Duration;
                }
                float splineT = m_Timer / m_Duration;

                Vector2 Result = m_SplineObject.GetSplinePos(splineT);

                m_XY.x = Result.x - 20.0f;
                m_XY.y = Result.y + 20.0f;

                m_CurChaseDestX = m_XY.x;
                m_CurChaseDestY = m_XY.y;
                break;
        }
    }

    /// <summary>
    /// Runs InitDefaultValues first because it nulls m_SplineObject and resets m_Timer, and both
    /// are read by the post-create step.
    /// </summary>
    override public bool Reset(Map BaseMap)
    {
        base.Reset(BaseMap);

        InitDefaultValues();
        InitDefaultValuesPostCreate(BaseMap);

        // Always returns false.
        return false;
    }

    /// <summary>
    /// The spline is resolved here, after base setup, because only now is the Map available.
    /// </summary>
    override public void PostCreate(Map BaseMap)
    {
        base.PostCreate(BaseMap);
        InitDefaultValuesPostCreate(BaseMap);
    }

    /// <summary>
    /// Only one update runs per tick, picked by m_Type. The position is reported even when a spline
    /// form returns early without moving.
    /// </summary>
    override public bool UpdateObject(Map BaseMap, Player CurPlayer, BBox PlayerBBox)
    {
        switch (m_Type)
        {
            case eType.bee:
                UpdateBee(BaseMap, CurPlayer, PlayerBBox);
                break;
            case eType.fish:
                UpdateFish(BaseMap, CurPlayer, PlayerBBox);
                break;
            case eType.chaseBee:
                UpdateChaseBee(BaseMap, CurPlayer, PlayerBBox);
                break;
            case eType.chaseFish:
                UpdateChaseFish(BaseMap, CurPlayer, PlayerBBox);
                break;
            case eType.splineBee:
                UpdateSplineBee(BaseMap, CurPlayer, PlayerBBox);
                break;
            case eType.splineFish:
                UpdateSplineFish(BaseMap, CurPlayer, PlayerBBox);
                break;
        }

        BaseMap.AddEnemyPosition(m_XY);
        // Always returns false.
        return false;
    }

    /// <summary>
    /// Plain bee: eased travel along the offset, a box hit test, and a turn animation when its
    /// facing changes.
    /// </summary>
    void UpdateBee(Map BaseMap, Player CurPlayer, BBox PlayerBBox)
    {
        Vector2 OldPos = new Vector2(m_XY.x, m_XY.y);
        // Fixed step of 1/60 second per call, whatever the real frame time.
        float DT = 1.0f / 60.0f;

        m_Timer += DT;

        // Besides returning the target point, this can wrap m_Timer back into the first leg.
        m_XY = UpdateBeeFishPosition();

        Vector2 Diff = m_XY - OldPos;

        // Gaps under 80 units are closed by the m_SmoothLevel fraction each tick. With the default
        // 0.18, a target 10 units away moves the bee 1.8. Larger jumps, such as the first tick
        // after a reset, snap straight to the target.
        if (Diff.magnitude < 80.0f)
        {
            m_XY = Diff * m_SmoothLevel + OldPos;
        }

        m_AnimFrame += DT * 10.0f;

        // Hit box 31 by 23, anchored at (x + 5, y - 26).
        BBox BBoxLocal = new BBox(
            m_XY.x + 5,
            m_XY.y - 26,
            31,
            23);

        if (PlayerBBox.IsIntersecting(BBoxLocal))
        {
            CurPlayer.SetPlayerKilled(eKilledReason.Enemy, null);
        }

        // A new facing is chosen only when no turn is running, so facing cannot flip again
        // mid-turn.
        if (m_TurnTimer <= 0)
        {
            m_OverrideAnimFrame = -1;
            bool OldFacingRight = m_bFacingRight;

            // A bee with no horizontal travel faces the player; otherwise it faces the way it
            // moved this tick.
            if (Mathf.Abs(m_OffsetX) < 0.1f)
            {
                if (m_XY.x < CurPlayer.GetX())
                {
                    m_bFacingRight = true;
                }
                else
                {
                    m_bFacingRight = false;
                }
            }
            else
            {
                if (Diff.x < 0)
                {
                    m_bFacingRight = false;
                }
                else
                {
                    m_bFacingRight = true;
                }
            }

            // A change of facing starts a 0.4 s turn. The block below then decrements the timer in
            // the same tick, so it starts just under 0.4.
            if (OldFacingRight != m_bFacingRight)
            {
                m_bTurnFacingRight = m_bFacingRight;

                m_TurnTimer = 0.4f;
            }
        }

        // Turn timeline: from 0.4 down to 0.2 the old facing is shown and frames count up from 5
        // to 9. From 0.2 down to 0 the new facing is shown and frames count back down to 5. At 0
        // the override ends and the normal animation restarts from frame 0.
        if (m_TurnTimer > 0)
        {
            m_TurnTimer -= DT;

            int TurnFrame = 0;

            if (m_TurnTimer <= 0.0f)
            {
                m_TurnTimer = 0.0f;
                m_OverrideAnimFrame = -1;
                m_AnimFrame = 0.0f;
            }
            else if (m_TurnTimer < 0.2f)
            {
                // The second half shows the new facing.
                m_bFacingRight = m_bTurnFacingRight;

                // The frame falls as the timer falls: at 0.19, 0.19 × 25 = 4.75 gives 4 and frame
                // 9; at 0.03, 0.75 gives 0 and frame 5.
                TurnFrame = (int)(m_TurnTimer * 5.0f * 5.0f);
                if (TurnFrame > 4)
                {
                    TurnFrame = 4;
                }

                m_OverrideAnimFrame = 5 + TurnFrame;
            }
            else if (m_TurnTimer <= 0.4f)
            {
                // Undoes the facing change made above, so the first half still shows the old side.
                m_bFacingRight = !m_bTurnFacingRight;

                // The frame rises with time elapsed: at 0.3 the elapsed 0.1 × 25 = 2.5 gives 2 and
                // override frame 7.
                TurnFrame = (int)((0.4f - m_TurnTimer) * 5.0f * 5.0f);
                if (TurnFrame > 4)
                {
                    TurnFrame = 4;
                }

                m_OverrideAnimFrame = 5 + TurnFrame;
            }
            else
            {
                m_OverrideAnimFrame = -1;
            }

        }
    }

    /// <summary>
    /// Same movement, facing and turn logic as UpdateBee. It differs in its slower animation rate
    /// of 6 and in a circular hit shape.
    /// </summary>
    void UpdateFish(Map BaseMap, Player CurPlayer, BBox PlayerBBox)
    {
        Vector2 OldPos = new Vector2(m_XY.x, m_XY.y);
        float DT = 1.0f / 60.0f;

        m_Timer += DT;

        m_XY = UpdateBeeFishPosition();

        Vector2 Diff = m_XY - OldPos;

        if (Diff.magnitude < 80.0f)
        {
            m_XY = Diff * m_SmoothLevel + OldPos;
        }

        m_AnimFrame += DT * 6.0f;

        // Circle of radius 14 centred at (x + 20, y - 19).
        BCircle Circle = new BCircle(m_XY.x + 20.0f, m_XY.y - 19, 14);

        if (PlayerBBox.IsIntersecting(Circle))
        {
            CurPlayer.SetPlayerKilled(eKilledReason.Enemy, null);
        }

        if (m_TurnTimer <= 0)
        {
            m_OverrideAnimFrame = -1;
            bool OldFacingRight = m_bFacingRight;

            if (Mathf.Abs(m_OffsetX) < 0.1f)
            {
                if (m_XY.x < CurPlayer.GetX())
                {
                    m_bFacingRight = true;
                }
                else
                {
                    m_bFacingRight = false;
                }
            }
            else
            {
                if (Diff.x < 0)
                {
                    m_bFacingRight = false;
                }
                else
                {
                    m_bFacingRight = true;
                }
            }

            if (OldFacingRight != m_bFacingRight)
            {
                m_bTurnFacingRight = m_bFacingRight;

                m_TurnTimer = 0.4f;
            }
        }

        if (m_TurnTimer > 0)
        {
            m_TurnTimer -= DT;

            int TurnFrame = 0;

            if (m_TurnTimer <= 0.0f)
            {
                m_TurnTimer = 0.0f;
                m_OverrideAnimFrame = -1;
                m_AnimFrame = 0.0f;
            }
            else if (m_TurnTimer < 0.2f)
            {
                m_bFacingRight = m_bTurnFacingRight;

                TurnFrame = (int)(m_TurnTimer * 5.0f * 5.0f);
                if (TurnFrame > 4)
                {
                    TurnFrame = 4;
                }

                m_OverrideAnimFrame = 5 + TurnFrame;
            }
            else if (m_TurnTimer <= 0.4f)
            {
                m_bFacingRight = !m_bTurnFacingRight;

                TurnFrame = (int)((0.4f - m_TurnTimer) * 5.0f * 5.0f);
                if (TurnFrame > 4)
                {
                    TurnFrame = 4;
                }

                m_OverrideAnimFrame = 5 + TurnFrame;
            }
            else
            {
                m_OverrideAnimFrame = -1;
            }
        }
    }

    /// <summary>
    /// Ping-pong position over a cycle of 2 × Duration. A timer in [0, D] runs the outward leg, (D,
    /// 2D] runs the inverted return leg, and anything past 2D is wrapped back by 2D into m_Timer. A
    /// tick step of 1/60 never overshoots by more than one cycle.
    /// </summary>
    Vector2 UpdateBeeFishPosition()
    {
        float Timer = m_Timer;
        float Duration = m_Duration;

        if (Timer <= Duration)
        {
            float TValue = Timer / Duration;
            // Both legs pass through EaseT with 0.4 before mapping to a position.
            TValue = EaseT(TValue, 0.4f, Duration);

            return GetOffset(TValue);
        }
        else
        {
            Timer -= Duration;

            if (Timer <= Duration)
            {
                float TValue = Timer / Duration;
                TValue = EaseT(TValue, 0.4f, Duration);
                // Inverting makes the return leg retrace the outward path. With D = 1 and a timer
                // of 1.5, the eased 0.5 maps back toward the start.
                TValue = 1.0f - TValue; // Invert TValue

                return GetOffset(TValue);
            }
            else
            {
                // Writes back to the field, so the wrap persists. With D = 1, a timer of 2.01
                // becomes 0.01.
                m_Timer = Timer - Duration;

                float TValue = m_Timer / Duration;
                TValue = EaseT(TValue, 0.4f, Duration);

                return GetOffset(TValue);
            }
        }
    }

    /// <summary>
    /// Spline bee: samples the spline as a one-way loop, eases a smoothed position toward the
    /// sample, turns when the sample moves left or right of that position, and hit-tests with the
    /// bee's box.
    /// </summary>
    void UpdateSplineBee(Map BaseMap, Player CurPlayer, BBox PlayerBBox)
    {
        // If no spline was resolved, the bee stays where it is and cannot hurt the player.
        if (m_SplineObject == null)
        {
            return;
        }

        float T = 1.0f / 60.0f;

        m_Timer += T;
        // Wraps by one Duration, so the spline restarts from its beginning instead of reversing.
        if (m_Timer > m_Duration)
        {
            m_Timer -= m_Duration;
        }

        m_AnimFrame += T * 10.0f;

        // Parameter runs from 0 to 1 along the spline.
        float splineT = m_Timer / m_Duration;

        Vector2 Result = m_SplineObject.GetSplinePos(splineT);

        m_ChaseDestX = Result.x - 20.0f;
        m_ChaseDestY = Result.y + 20.0f;

        if (m_TurnTimer <= 0)
        {
            m_OverrideAnimFrame = -1;

            bool OldFacingRight = m_bFacingRight;

            // Compares the new sample with last tick's smoothed X, since easing happens below. The
            // 0.35 tolerance counts a sample that has barely moved left as facing right.
            if (m_ChaseDestX > m_CurChaseDestX - 0.35f)
            {
                m_bFacingRight = true;
            }
            else
            {
                m_bFacingRight = false;
            }

            if (OldFacingRight != m_bFacingRight)
            {
                m_bTurnFacingRight = m_bFacingRight;
                m_TurnTimer = 0.4f;
            }
        }

        if (m_TurnTimer > 0)
        {
            m_TurnTimer -= T;

            int TurnFrame = 0;

            if (m_TurnTimer <= 0.0f)
            {
                m_TurnTimer = 0.0f;
                m_OverrideAnimFrame = -1;
                m_AnimFrame = 0.0f;
            }
            else if (m_TurnTimer < 0.2f)
            {
                m_bFacingRight = m_bTurnFacingRight;

                TurnFrame = (int)(m_TurnTimer * 5.0f * 5.0f);
                if (TurnFrame > 4)
                {
                    TurnFrame = 4;
                }

                m_OverrideAnimFrame = 5 + TurnFrame;
            }
            else if (m_TurnTimer <= 0.4f)
            {
                m_bFacingRight = !m_bTurnFacingRight;

                TurnFrame = (int)((0.4f - m_TurnTimer) * 5.0f * 5.0f);
                if (TurnFrame > 4)
                {
                    TurnFrame = 4;
                }

                m_OverrideAnimFrame = 5 + TurnFrame;
            }
            else
            {
                m_OverrideAnimFrame = -1;
            }

        }

        // Moves each axis of the smoothed position toward the sample, with rate 34 × m_SmoothLevel
        // (6.12 at the default) and the fixed step.
        Helpers.DeltaTend(ref m_CurChaseDestX, m_ChaseDestX, 34.0f * m_SmoothLevel, T);
        Helpers.DeltaTend(ref m_CurChaseDestY, m_ChaseDestY, 34.0f * m_SmoothLevel, T);

        m_XY.x = m_CurChaseDestX;
        m_XY.y = m_CurChaseDestY;

        // Same 31 by 23 box as the plain bee, placed on the smoothed position.
        BBox BBoxLocal = new BBox(
            m_XY.x + 5,
            m_XY.y - 26,
            31,
            23);

        if (PlayerBBox.IsIntersecting(BBoxLocal))
        {
            CurPlayer.SetPlayerKilled(eKilledReason.Enemy, null);
        }
    }

    /// <summary>
    /// Same as UpdateSplineBee except for an animation rate of 5 and the fish's circular hit shape.
    /// </summary>
    void UpdateSplineFish(Map BaseMap, Player CurPlayer, BBox PlayerBBox)
    {
        if (m_SplineObject == null)
        {
            return;
        }

        float T = 1.0f / 60.0f;

        m_Timer += T;
        if (m_Timer > m_Duration)
        {
            m_Timer -= m_Duration;
        }

        m_AnimFrame += T * 5.0f;

        float splineT = m_Timer / m_Duration;

        Vector2 Result = m_SplineObject.GetSplinePos(splineT);

        m_ChaseDestX = Result.x - 20.0f;
        m_ChaseDestY = Result.y + 20.0f;

        if (m_TurnTimer <= 0)
        {
            m_OverrideAnimFrame = -1;

            bool OldFacingRight = m_bFacingRight;

            if (m_ChaseDestX > m_CurChaseDestX - 0.35f)
            {
                m_bFacingRight = true;
            }
            else
            {
                m_bFacingRight = false;
            }

            if (OldFacingRight != m_bFacingRight)
            {
                m_bTurnFacingRight = m_bFacingRight;
                m_TurnTimer = 0.4f;
            }
        }

        if (m_TurnTimer > 0)
        {
            m_TurnTimer -= T;

            int TurnFrame = 0;

            if (m_TurnTimer <= 0.0f)
            {
                m_TurnTimer = 0.0f;
                m_OverrideAnimFrame = -1;
                m_AnimFrame = 0.0f;
            }
            else if (m_TurnTimer < 0.2f)
            {
                m_bFacingRight = m_bTurnFacingRight;

                TurnFrame = (int)(m_TurnTimer * 5.0f * 5.0f);
                if (TurnFrame > 4)
                {
                    TurnFrame = 4;
                }

                m_OverrideAnimFrame = 5 + TurnFrame;
            }
            else if (m_TurnTimer <= 0.4f)
            {
                m_bFacingRight = !m_bTurnFacingRight;

                TurnFrame = (int)((0.4f - m_TurnTimer) * 5.0f * 5.0f);
                if (TurnFrame > 4)
                {
                    TurnFrame = 4;
                }

                m_OverrideAnimFrame = 5 + TurnFrame;
            }
            else
            {
                m_OverrideAnimFrame = -1;
            }

        }

        Helpers.DeltaTend(ref m_CurChaseDestX, m_ChaseDestX, 34.0f * m_SmoothLevel, T);
        Helpers.DeltaTend(ref m_CurChaseDestY, m_ChaseDestY, 34.0f * m_SmoothLevel, T);

        m_XY.x = m_CurChaseDestX;
        m_XY.y = m_CurChaseDestY;

        // Same radius-14 circle as the plain fish.
        BCircle Circle = new BCircle(m_XY.x + 20.0f, m_XY.y - 19, 14);

        if (PlayerBBox.IsIntersecting(Circle))
        {
            CurPlayer.SetPlayerKilled(eKilledReason.Enemy, null);
        }
    }

    /// <summary>
    /// Chase bee: bobs in place until the player enters the activation radius, then chases for the
    /// rest of the run, since nothing in this method ends the chase. It does not use the turn
    /// timer: it flips facing at once or holds frame 2.
    /// </summary>
    void UpdateChaseBee(Map BaseMap, Player CurPlayer, BBox PlayerBBox)
    {
        // XY is position of Bee
        // Player is chasing XY

        float DT = 1.0f / 60.0f;

        if (!m_bIsChasing)
        {
            // Idle bobbing is always worked out from m_InternalXY, so the bob never drifts.
            Vector2 OldPos = new Vector2(m_InternalXY.x, m_InternalXY.y);

            m_AnimFrame += DT * 8.0f;

            // Distance is measured from last tick's displayed position. While idle the bee has no
            // hit test.
            float DistSq = CurPlayer.GetDistanceSq(m_XY.x, m_XY.y);
            if (DistSq < m_ActivationRadius * m_ActivationRadius)
            {
                m_bIsChasing = true;

                // The chase starts from the bob position with zero velocity, so there is no jump
                // when chasing begins.
                m_ChaseDestX = OldPos.x;
                m_ChaseDestY = OldPos.y + Mathf.Sin(m_AnimFrame * 0.3f) * 12.0f;

                m_ChaseVelX = 0.0f;
                m_ChaseVelY = 0.0f;
            }

            // Bee
            m_XY.x = OldPos.x;
            // Bob of ±12 units, with phase from m_AnimFrame × 0.3.
            m_XY.y = OldPos.y + Mathf.Sin(m_AnimFrame * 0.3f) * 12.0f;
        }
        else
        {
            // Chasing !!
            m_AnimFrame += DT * 8.0f;

            Vector2 Diff = (CurPlayer.GetPosition() - new Vector2(m_XY.x, m_XY.y));

            if (CurPlayer.IsKilled())
            {
                // Player is being eaten? So change target to player mouth
                Diff.x += 750;
                Diff.y -= 230;
            }

            // Only the direction is kept. Unity's Normalize leaves a near-zero vector at zero, so
            // no steering is added when the bee sits on its target.
            Diff.Normalize();

            Diff *= 2.5f;

            // Steering adds 2.5 × 0.062 = 0.155 per tick toward the target.
            m_ChaseVelX += Diff.x * 0.062f;
            m_ChaseVelY += Diff.y * 0.062f;

            bool bHorizontalClear = true;
            bool bVerticalClear = true;

            // The sign of the velocity picks which side to probe. The probes use the position from
            // before this tick's move: x + 4 when moving toward negative X, x + 36 otherwise, each
            // at heights y - 34 and y - 7.
            if (m_ChaseVelX < 0)
            {
                uint PointLeftTop = BaseMap.GetPoint(m_ChaseDestX + 4, m_ChaseDestY + 6 - 40, eCollisionLayer.Foreground);
                uint PointLeftBottom = BaseMap.GetPoint(m_ChaseDestX + 4, m_ChaseDestY + 33 - 40, eCollisionLayer.Foreground);

                // Both Solid and Path cells block.
                if ((PointLeftTop & (uint)eCollisionType.Solid) != 0 ||
                    (PointLeftTop & (uint)eCollisionType.Path) != 0)
                {
                    bHorizontalClear = false;
                }

                if ((PointLeftBottom & (uint)eCollisionType.Solid) != 0 ||
                    (PointLeftBottom & (uint)eCollisionType.Path) != 0)
                {
                    bHorizontalClear = false;
                }
            }
            else
            {
                uint PointLeftTop = BaseMap.GetPoint(m_ChaseDestX + 36, m_ChaseDestY + 6 - 40, eCollisionLayer.Foreground);
                uint PointLeftBottom = BaseMap.GetPoint(m_ChaseDestX + 36, m_ChaseDestY + 33 - 40, eCollisionLayer.Foreground);

                if ((PointLeftTop & (uint)eCollisionType.Solid) != 0 || 
                    (PointLeftTop & (uint)eCollisionType.Path) != 0)
                {
                    bHorizontalClear = false;
                }

                if ((PointLeftBottom & (uint)eCollisionType.Solid) != 0 ||
                    (PointLeftBottom & (uint)eCollisionType.Path) != 0)
                {
                    bHorizontalClear = false;
                }
            }

            // The vertical probes sit at x + 9 and x + 30, on row y - 36 for negative Y velocity
            // and on row y otherwise.
            if (m_ChaseVelY < 0)
            {
                uint PointLeftTop = BaseMap.GetPoint(m_ChaseDestX + 9, m_ChaseDestY + 4 - 40, eCollisionLayer.Foreground);
                uint PointLeftBottom = BaseMap.GetPoint(m_ChaseDestX + 30, m_ChaseDestY + 4 - 40, eCollisionLayer.Foreground);

                if ((PointLeftTop & (uint)eCollisionType.Solid) != 0 ||
                    (PointLeftTop & (uint)eCollisionType.Path) != 0)
                {
                    bVerticalClear = false;
                }

                if ((PointLeftBottom & (uint)eCollisionType.Solid) != 0 ||
                    (PointLeftBottom & (uint)eCollisionType.Path) != 0)
                {
                    bVerticalClear = false;
                }
            }
            else
            {
                uint PointLeftTop = BaseMap.GetPoint(m_ChaseDestX + 9, m_ChaseDestY, eCollisionLayer.Foreground);
                uint PointLeftBottom = BaseMap.GetPoint(m_ChaseDestX + 30, m_ChaseDestY, eCollisionLayer.Foreground);

                if ((PointLeftTop & (uint)eCollisionType.Solid) != 0 ||
                    (PointLeftTop & (uint)eCollisionType.Path) != 0)
                {
                    bVerticalClear = false;
                }

                if ((PointLeftBottom & (uint)eCollisionType.Solid) != 0 ||
                    (PointLeftBottom & (uint)eCollisionType.Path) != 0)
                {
                    bVerticalClear = false;
                }
            }

            if (!bHorizontalClear)
            {
                // A blocked axis bounces back with 1.6 times the speed. A velocity of -2 becomes
                // +3.2 and is applied before the clamp below.
                m_ChaseVelX = -m_ChaseVelX * 1.6f;
            }

            if (!bVerticalClear)
            {
                m_ChaseVelY = -m_ChaseVelY * 1.6f;
            }

            m_OverrideAnimFrame = -1;
            // Facing changes only above 0.8 speed; below that the bee keeps its facing and shows
            // frame 2.
            if (m_ChaseVelX > 0.8f)
            {
                m_bFacingRight = true;
            }
            else if (m_ChaseVelX < -0.8f)
            {
                m_bFacingRight = false;
            }
            else
            {
                m_OverrideAnimFrame = 2;
            }

            // Position moves by the unclamped velocity. In a bounce tick the step can reach (2.15
            // + 0.155) × 1.6 ≈ 3.69 before the clamp takes effect on the next tick.
            m_ChaseDestX += m_ChaseVelX;
            m_ChaseDestY += m_ChaseVelY;

            m_ChaseVelX = Mathf.Clamp(m_ChaseVelX, -2.15f, 2.15f);
            m_ChaseVelY = Mathf.Clamp(m_ChaseVelY, -2.15f, 2.15f);

            // Bee
            m_XY.x = m_ChaseDestX;
            m_XY.y = m_ChaseDestY;

            // Are we intersenting the player
            BCircle Circle = new BCircle(m_XY.x + 20.0f, m_XY.y - 20.0f, 15.0f);

            if (PlayerBBox.IsIntersecting(Circle))
            {
                CurPlayer.SetPlayerKilled(eKilledReason.Enemy, null);
            }
        }
    }

    /// <summary>
    /// Chase fish: bobs and faces the player while idle, and starts chasing only when the player is
    /// close, in water and alive. It returns home when the player dies or leaves the water, and
    /// goes back to idle on arrival. It plays the shared turn animation for every facing change,
    /// both idle and chasing.
    /// </summary>
    void UpdateChaseFish(Map BaseMap, Player CurPlayer, BBox PlayerBBox)
    {
        // XY is position of Fish
        // Player is chasing XY

        float DT = 1.0f / 60.0f;

        if (!m_bIsChasing)
        {
            Vector2 OldPos = new Vector2(m_InternalXY.x, m_InternalXY.y);

            m_AnimFrame += DT * 8.0f;

            float DistSq = CurPlayer.GetDistanceSq(m_XY.x, m_XY.y);
            // All three conditions must hold, so a player out of the water can pass close by
            // without waking the fish.
            if ((DistSq < m_ActivationRadius * m_ActivationRadius) && CurPlayer.IsInWater() && !CurPlayer.IsKilled())
            {
                m_bIsChasing = true;

                m_ChaseDestX = OldPos.x;
                // The bob phase factor here is 0.2, slower than the bee's 0.3.
                m_ChaseDestY = OldPos.y + Mathf.Sin(m_AnimFrame * 0.2f) * 12.0f;

                m_ChaseVelX = 0.0f;
                m_ChaseVelY = 0.0f;
            }

            // Shows frame 0 on the tick the chase starts; the turn block at the end can still
            // replace it.
            m_OverrideAnimFrame = 0;
            if (!m_bIsChasing)
            {
                if (m_TurnTimer <= 0)
                {
                    m_OverrideAnimFrame = -1;
                    bool OldFacingRight = m_bFacingRight;

                    // The fish turns only once the player is more than 35 units to one side.
                    // Inside that band it keeps its facing.
                    float DiffX = m_InternalXY.x - CurPlayer.GetX();
                    if (DiffX < -35.0f)
                    {
                        m_bFacingRight = true;
                    }
                    else if (DiffX > 35)
                    {
                        m_bFacingRight = false;
                    }

                    if (OldFacingRight != m_bFacingRight)
                    {
                        m_bTurnFacingRight = m_bFacingRight;

                        m_TurnTimer = 0.4f;
                    }
                }
            }

            // Fish
            m_XY.x = OldPos.x;
            // Bob of ±12 units around m_InternalXY.
            m_XY.y = OldPos.y + Mathf.Sin(m_AnimFrame * 0.2f) * 12.0f;
        }
        else
        {
            // Chasing !!
            m_AnimFrame += DT * 8.0f;

            Vector2 Diff = (CurPlayer.GetPosition() - new Vector2(m_XY.x, m_XY.y));

            bool bReturnHome = false;
            // A dead or out-of-water player sends the fish toward its start point instead.
            if ((CurPlayer.IsKilled() || !CurPlayer.IsInWater()))
            {
                // Player isn't in water, so return to home
                // Home Target
                Diff.x = m_StartX - m_XY.x;
                Diff.y = m_StartY - m_XY.y;

                bReturnHome = true;

                // The rest of this tick still moves the fish. The chase is already off, so the
                // idle branch takes over next tick.
                if (Diff.magnitude < 10.0f)
                {
                    // We made it home, stop chasing.
                    m_bIsChasing = false;

                    // Bobbing resumes around where the fish stopped, up to 10 units from the start
                    // point. Resetting m_AnimFrame starts the sine at 0, so the bob begins without
                    // a jump.
                    m_InternalXY = m_XY;
                    m_AnimFrame = 0.0f;
                }
            }

            Diff.Normalize();

            // Chasing adds 1.15 × 0.062 ≈ 0.071 per tick with a cap of 1.25. Going home adds 1.4 ×
            // 0.062 ≈ 0.087 with a cap of 0.5.
            float MaxSpeed = 1.25f;

            if (bReturnHome)
            {
                Diff *= 1.4f;
                MaxSpeed = 0.5f;
            }
            else
            {
                Diff *= 1.15f;
            }

            m_ChaseVelX += Diff.x * 0.062f;
            m_ChaseVelY += Diff.y * 0.062f;

            bool bHorizontalClear = true;
            bool bVerticalClear = true;

            if (m_ChaseVelX < 0)
            {
                // Same probe points and blocking cells as the chase bee.
                uint PointLeftTop = BaseMap.GetPoint(m_ChaseDestX + 4, m_ChaseDestY + 6 - 40, eCollisionLayer.Foreground);
                uint PointLeftBottom = BaseMap.GetPoint(m_ChaseDestX + 4, m_ChaseDestY + 33 - 40, eCollisionLayer.Foreground);

                if ((PointLeftTop & (uint)eCollisionType.Solid) != 0 ||
                    (PointLeftTop & (uint)eCollisionType.Path) != 0)
                {
                    bHorizontalClear = false;
                }

                if ((PointLeftBottom & (uint)eCollisionType.Solid) != 0 ||
                    (PointLeftBottom & (uint)eCollisionType.Path) != 0)
                {
                    bHorizontalClear = false;
                }
            }
            else
            {
                uint PointLeftTop = BaseMap.GetPoint(m_ChaseDestX + 36, m_ChaseDestY + 6 - 40, eCollisionLayer.Foreground);
                uint PointLeftBottom = BaseMap.GetPoint(m_ChaseDestX + 36, m_ChaseDestY + 33 - 40, eCollisionLayer.Foreground);

                if ((PointLeftTop & (uint)eCollisionType.Solid) != 0 ||
                    (PointLeftTop & (uint)eCollisionType.Path) != 0)
                {
                    bHorizontalClear = false;
                }

                if ((PointLeftBottom & (uint)eCollisionType.Solid) != 0 ||
                    (PointLeftBottom & (uint)eCollisionType.Path) != 0)
                {
                    bHorizontalClear = false;
                }
            }

            if (m_ChaseVelY < 0)
            {
                uint PointLeftTop = BaseMap.GetPoint(m_ChaseDestX + 9, m_ChaseDestY + 4 - 40, eCollisionLayer.Foreground);
                uint PointLeftBottom = BaseMap.GetPoint(m_ChaseDestX + 30, m_ChaseDestY + 4 - 40, eCollisionLayer.Foreground);

                if ((PointLeftTop & (uint)eCollisionType.Solid) != 0 ||
                    (PointLeftTop & (uint)eCollisionType.Path) != 0)
                {
                    bVerticalClear = false;
                }

                if ((PointLeftBottom & (uint)eCollisionType.Solid) != 0 ||
                    (PointLeftBottom & (uint)eCollisionType.Path) != 0)
                {
                    bVerticalClear = false;
                }
            }
            else
            {
                uint PointLeftTop = BaseMap.GetPoint(m_ChaseDestX + 9, m_ChaseDestY, eCollisionLayer.Foreground);
                uint PointLeftBottom = BaseMap.GetPoint(m_ChaseDestX + 30, m_ChaseDestY, eCollisionLayer.Foreground);

                if ((PointLeftTop & (uint)eCollisionType.Solid) != 0 ||
                    (PointLeftTop & (uint)eCollisionType.Path) != 0)
                {
                    bVerticalClear = false;
                }

                if ((PointLeftBottom & (uint)eCollisionType.Solid) != 0 ||
                    (PointLeftBottom & (uint)eCollisionType.Path) != 0)
                {
                    bVerticalClear = false;
                }
            }

            if (!bHorizontalClear)
            {
                // The fish bounces softly: a velocity of 1.0 becomes -0.3.
                m_ChaseVelX = -m_ChaseVelX * 0.3f;
            }

            if (!bVerticalClear)
            {
                m_ChaseVelY = -m_ChaseVelY * 0.3f;
            }

            // Only speeds above 0.8 change facing. Going home, the velocity is capped at 0.5 after
            // the first tick and can reach about 0.59, so after the first homing tick facing holds
            // until the fish is back.
            if (m_TurnTimer <= 0)
            {
                m_OverrideAnimFrame = -1;
                bool OldFacingRight = m_bFacingRight;

                if (m_ChaseVelX > 0.8f)
                {
                    m_bFacingRight = true;
                }
                else if (m_ChaseVelX < -0.8f)
                {
                    m_bFacingRight = false;
                }

                if (OldFacingRight != m_bFacingRight)
                {
                    m_bTurnFacingRight = m_bFacingRight;

                    m_TurnTimer = 0.4f;
                }
            }

            m_ChaseDestX += m_ChaseVelX;
            m_ChaseDestY += m_ChaseVelY;

            // The cap applies after the move, as in the chase bee.
            m_ChaseVelX = Mathf.Clamp(m_ChaseVelX, -MaxSpeed, MaxSpeed);
            m_ChaseVelY = Mathf.Clamp(m_ChaseVelY, -MaxSpeed, MaxSpeed);

            // Fish is 36x28, bbox = (X = 6 , Y = 34) W=28 H=28
            m_XY.x = m_ChaseDestX;
            m_XY.y = m_ChaseDestY;

            // Are we intersenting the player?
            BBox BBoxLocal = new BBox(
                m_XY.x + 6,
                m_XY.y - 34,
                28,
                28);

            if (PlayerBBox.IsIntersecting(BBoxLocal))
            {
                CurPlayer.SetPlayerKilled(eKilledReason.Enemy, null);
            }
        }

        // Apply Overriden Anim Frame
        if (m_TurnTimer > 0)
        {
            // Shared turn timeline, run at the end so that it covers turns started in both the
            // idle and chasing branches; see UpdateBee for the frame numbers.
            m_TurnTimer -= DT;

            int TurnFrame = 0;

            if (m_TurnTimer <= 0.0f)
            {
                m_TurnTimer = 0.0f;
                m_OverrideAnimFrame = -1;
                m_AnimFrame = 0.0f;
            }
            else if (m_TurnTimer < 0.2f)
            {
                m_bFacingRight = m_bTurnFacingRight;

                TurnFrame = (int)(m_TurnTimer * 5.0f * 5.0f);
                if (TurnFrame > 4)
                {
                    TurnFrame = 4;
                }

                m_OverrideAnimFrame = 5 + TurnFrame;
            }
            else if (m_TurnTimer <= 0.4f)
            {
                m_bFacingRight = !m_bTurnFacingRight;

                TurnFrame = (int)((0.4f - m_TurnTimer) * 5.0f * 5.0f);
                if (TurnFrame > 4)
                {
                    TurnFrame = 4;
                }

                m_OverrideAnimFrame = 5 + TurnFrame;
            }
            else
            {
                m_OverrideAnimFrame = -1;
            }

        }
    }

    /// <summary>
    /// Linear map from the start point: 0 gives the start point and 1 gives start plus offset. With
    /// the default offset (100, -100), 0.5 gives start + (50, -50).
    /// </summary>
    Vector2 GetOffset(float TValue)
    {
        return new Vector2(m_StartX + m_OffsetX * TValue, m_StartY + m_OffsetY * TValue);
    }
}
