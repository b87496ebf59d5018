/*
 * Drives a spinning saw hazard in one of two modes: a sweep that eases from its start point to
 * start plus an offset and back, or a loop along a named spline of the map. Create reads the
 * attributes and InitDefaultValues sets the sprite and the starting phase. PostCreate or Reset
 * then resolves the spline and picks the mode, so a saw becomes a spline saw only once the map is
 * available. Each UpdateObject call advances one fixed 1/60 step, moves the saw, kills the player
 * on contact with a radius-30 circle and turns the sprite a full turn every 60 calls.
 */
using UnityEngine;

public class BigSaw : Enemy
{
    private float m_RenderAngle = 0;

    protected float m_TopY, m_BottomY, m_OffsetX, m_OffsetY;

    /// <summary>
    /// Used only by the spline mode: the Dest pair is the exact spline point for this step, and the
    /// CurDest pair is the smoothed point the saw actually sits on.
    /// </summary>
    protected float m_ChaseDestX, m_ChaseDestY, m_CurChaseDestX, m_CurChaseDestY;

    /// <summary>
    /// Time into the current cycle; the sweep cycle spans two durations (out and back), the spline
    /// cycle one.
    /// </summary>
    protected float m_Timer;

    protected string m_Spline;

    protected Spline m_SplineObject;

    protected float m_TimeOffset, m_Duration, m_SmoothLevel;

    protected bool m_bClockWise;

    public BigSaw() : base()
    {
        
    }

    public override void Create(GameObject ObjectRoot, LevelComponentObject ObjectInfo, string pfbName)
    {
        base.Create(ObjectRoot, ObjectInfo, pfbName);

        string direction = ObjectInfo.GetAttributeString("direction", "cw");
        if (direction == "ccw")
        {
            m_bClockWise = false;
        }
        else
        {
            m_bClockWise = true;
        }

        // Offsets are doubled from the attribute values, so with the defaults 50 and -50 the sweep
        // ends at start plus (100, -100).
        m_OffsetX = ObjectInfo.GetAttributeFloat("offsetX", 50) * 2;
        m_OffsetY = ObjectInfo.GetAttributeFloat("offsetY", -50) * 2;

        m_Spline = ObjectInfo.GetAttributeString("spline", "null");
        m_Duration = ObjectInfo.GetAttributeFloat("duration", 13);
        // Fraction of the gap closed per step by the sweep smoothing, and a factor of the spline
        // chase rate.
        m_SmoothLevel = 0.35f;
        m_TimeOffset = ObjectInfo.GetAttributeFloat("timeOffset", 0);

        InitDefaultValues();
    }

    private void InitDefaultValues()
    {
        m_SplineObject = null;

        m_Timer = 0;

        m_FrameSizeU = 40;
        m_FrameSizeV = 40;

        if (m_bClockWise)
        {
            m_bFacingRight = true;
        }
        else
        {
            m_bFacingRight = false;
        }

        // Starting phase: timeOffset is clamped to 0..1 and scaled by a full out-and-back cycle,
        // so duration 13 and timeOffset 0.25 start the timer at 6.5, halfway along the outward
        // leg.
        float Duration = m_Duration * 2;
        m_TimeOffset = Mathf.Clamp(m_TimeOffset, 0, 1);
        m_Timer = (m_TimeOffset * Duration);

        m_RenderZValue = 415;

        m_RenderSprite.anchor = SpriteRoot.ANCHOR_METHOD.BOTTOM_CENTER;

        m_NumAnimFrames = 1;
        m_FrameU = 0;
        m_FrameV = 0;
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

    private void InitDefaultValuesPostCreate(Map BaseMap)
    {
        // "null" is the attribute default and means no spline. A named spline that cannot be found
        // is reported, and the method returns before the type switch and before the render angle
        // is applied, leaving the type unchanged.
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

        if (m_SplineObject != null && m_Type == eType.bigSaw)
        {
            m_Type = eType.splineBigSaw;
        }

        switch (m_Type)
        {
            case eType.bigSaw:
                break;
            case eType.splineBigSaw:
                // A spline period is one duration, not two. The same timeOffset therefore places
                // spline saws and sweeping saws at different phases. The timer is wrapped once,
                // as UpdateSplineBigSaw does, so an offset above 0.5 starts inside the spline.
                if (m_Timer > m_Duration)
                {
                    m_Timer -= m_Duration;
                }
                float TValue = m_Timer / m_Duration;
                Vector2 SplinePos = m_SplineObject.GetSplinePos(TValue);
                m_XY.x = SplinePos.x;
                m_XY.y = SplinePos.y;

                // Seeding the chase point with the spline position keeps the first spline step
                // from sliding in from wherever the chase point was before.
                m_CurChaseDestX = m_XY.x;
                m_CurChaseDestY = m_XY.y;
                break;
        }

        m_GameObject.transform.eulerAngles = new Vector3(0, 0, m_RenderAngle);
    }

    /// <summary>
    /// Dispatches by type; any other type is not moved but still gets its render angle applied.
    /// Always returns false.
    /// </summary>
    public override bool UpdateObject(Map BaseMap, Player CurPlayer, BBox PlayerBBox)
    {
        switch (m_Type)
        {
            case eType.bigSaw:
                UpdateBigSaw(BaseMap, CurPlayer, PlayerBBox);
                break;
            case eType.splineBigSaw:
                UpdateSplineBigSaw(BaseMap, CurPlayer, PlayerBBox);
                break;
        }

        m_GameObject.transform.eulerAngles = new Vector3(0, 0, m_RenderAngle);

        return false;
    }

    private void UpdateBigSaw(Map BaseMap, Player CurPlayer, BBox PlayerBBox)
    {
        Vector2 OLDXY = new Vector2(m_XY.x, m_XY.y);
        // Each call is one fixed 1/60 step, whatever the real frame time.
        float DeltaTime = 1.0f / 60.0f;
        m_Timer += DeltaTime;

        // Ping-pong over two durations: a timer in 0..D moves outward, D..2D moves back with the
        // eased value mirrored, and past 2D the timer is wrapped by 2D and moves outward again.
        // With D = 13, a timer of 15 gives DurVal 2, T = 2/13 before easing, and the saw 1 - eased
        // T of the way out.
        float DurVal = m_Timer;
        if(DurVal <= m_Duration)
        {
        	float T = DurVal / m_Duration;
            T = EaseT(T, 0.4f, m_Duration);
            m_XY = GetOffset(T);
        }
        else
        {
            DurVal = DurVal - m_Duration;

            if (DurVal <= m_Duration)
            {
                float T = DurVal / m_Duration;
                T = EaseT(T, 0.4f, m_Duration);
                T = 1 - T;
                m_XY = GetOffset(T);
            }
            else
            {
                // Wraps to the timer minus two durations, so just past 26 becomes just past 0 for
                // D = 13.
                m_Timer = DurVal - m_Duration;
                float T = m_Timer / m_Duration;
                T = EaseT(T, 0.4f, m_Duration);
                m_XY = GetOffset(T);
            }
            
        }

        if (m_bClockWise)
        {
            m_RenderAngle -= 360 * DeltaTime;
        }
        else
        {
            m_RenderAngle += 360 * DeltaTime;
        }

        // Constant shift of the whole sweep path by 20 in x and -20 in y, applied after the offset
        // so both ends move.
        m_XY.x += 20;
        m_XY.y -= 20;

        // Smoothing: a step shorter than 80 closes only m_SmoothLevel (0.35) of the gap from last
        // step's position, so a 10-unit step moves 3.5; a jump of 80 or more is taken in full.
        Vector2 VectorDif = m_XY - OLDXY;
        if (VectorDif.magnitude < 80 )
        {
            m_XY = VectorDif * m_SmoothLevel + OLDXY;
        }

        // The contact test uses the smoothed position, not the raw path point.
        BCircle BSawCircle = new BCircle(m_XY.x, m_XY.y, 30);

        if( PlayerBBox.IsIntersecting(BSawCircle))
        {
        	CurPlayer.SetPlayerKilled(eKilledReason.Enemy);
        }
    }


    private void UpdateSplineBigSaw(Map BaseMap, Player CurPlayer, BBox PlayerBBox)
    {
        // Without a resolved spline this step does nothing: no move, no spin and no kill check.
        if (m_SplineObject == null)
        {
            return;
        }

        float DeltaTime = 1.0f / 60.0f;


        m_Timer += DeltaTime;
        // Wrapped by subtracting one duration, so T = m_Timer / m_Duration stays within 0..1 as
        // long as the duration is longer than one step.
        if (m_Timer > m_Duration)
        {
            m_Timer -= m_Duration;
        }
        m_AnimFrame += DeltaTime * 5;

        float T = m_Timer / m_Duration;
        Vector2 SplinePos = m_SplineObject.GetSplinePos(T);

        m_ChaseDestX = SplinePos.x;
        m_ChaseDestY = SplinePos.y;

        // Each axis is pulled toward the spline point by Helpers.DeltaTend at rate 34 *
        // m_SmoothLevel (11.9). The saw sits on the pulled point, not on the spline point itself.
        Helpers.DeltaTend(ref m_CurChaseDestX, m_ChaseDestX, 34 * m_SmoothLevel, DeltaTime);
        Helpers.DeltaTend(ref m_CurChaseDestY, m_ChaseDestY, 34 * m_SmoothLevel, DeltaTime);

        m_XY.x = m_CurChaseDestX;
        m_XY.y = m_CurChaseDestY;

        BCircle BSawCircle = new BCircle(m_XY.x, m_XY.y, 30);

        if (PlayerBBox.IsIntersecting(BSawCircle))
        {
            CurPlayer.SetPlayerKilled(eKilledReason.Enemy);
        }

        // Here the spin is applied after the kill check, unlike in the sweep mode; in both modes a
        // full turn takes 60 steps.
        if (m_bClockWise)
        {
            m_RenderAngle -= 360 * DeltaTime;
        }
        else
        {
            m_RenderAngle += 360 * DeltaTime;
        }
    }

    /// <summary>
    /// Linear in T: T = 0 is the start and T = 1 is start plus the doubled offset, so with offsetX
    /// 50 (stored as 100), T = 0.5 gives startX + 50.
    /// </summary>
    private Vector2 GetOffset(float TValue)
    {
        return new Vector2(m_StartX + (m_OffsetX * TValue), m_StartY + (m_OffsetY * TValue));
    }
}
