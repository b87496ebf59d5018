/*
 * Enemy that crawls along a spline named in the level, covering it once every m_Duration seconds
 * with a fixed 1/60 second step per update. PostCreate, and later Reset, look the spline up in the
 * map and place and orient the worm on it. UpdateObject then advances m_Timer, samples two points
 * a short length either side of the current parameter, and eases the position toward their
 * midpoint and the rotation toward the direction between them. Touching its collision circle kills
 * the player.
 */
using System;

using UnityEngine;

public class Worm : Enemy
{
    /// <summary>
    /// Z rotation in degrees, kept within half a turn of the target angle by the wrap step in
    /// UpdateWorm.
    /// </summary>
    float m_RenderAngle;

    protected float m_Timer;
    protected string m_Spline;
    protected Spline m_SplineObject;
    protected float m_TimeOffset;
    protected float m_Duration;
    protected float m_SmoothLevel;
    protected bool m_bClockWise;

    /// <summary>
    /// Spline parameter matching 12 units of length; it sets how far apart the two sample points
    /// sit.
    /// </summary>
    float m_SplineTOffset;
    /// <summary>
    /// Spline length divided by duration, i.e. crawl speed in length units per second; it also
    /// scales the turn rate and the animation speed.
    /// </summary>
    float m_SplineRotSpeed;

    protected float m_ChaseDestX;
    protected float m_ChaseDestY;

    public override void Create(GameObject ObjectRoot, LevelComponentObject ObjectInfo, string pfbName)
    {
        base.Create(ObjectRoot, ObjectInfo, pfbName);

        string sDir = ObjectInfo.GetAttributeString("direction", "cw");
        // Only the exact string ccw selects anticlockwise; anything else, including a missing
        // attribute, is clockwise.
        if (sDir == "ccw")
        {
            m_bClockWise = false;
        }
        else
        {
            m_bClockWise = true;
        }

        m_Spline = ObjectInfo.GetAttributeString("spline", "null");
        m_Duration = ObjectInfo.GetAttributeFloat("duration", 13.0f);
        m_SmoothLevel = 0.35f;
        m_TimeOffset = ObjectInfo.GetAttributeFloat("timeOffset", 0f);

        // Runs Worm's own defaults after Enemy's; the spline itself is not looked up until
        // PostCreate.
        InitDefaultValues();
    }

    void InitDefaultValues()
    {
        m_SplineObject = null;
        m_Timer = 0f;
        m_SplineTOffset = 0f;
        m_SplineRotSpeed = 0f;

        // The start time is a fraction of the lap, e.g. timeOffset 0.5 with duration 13 starts 6.5
        // seconds in; with a spline set, the fraction is first clamped to 0 to 1.
        m_Timer = m_TimeOffset * m_Duration;

        if (m_Spline != "null")
        {
            float fSplineDuration = m_Duration;

            m_TimeOffset = Mathf.Clamp(m_TimeOffset, 0f, 1f);
            m_Timer = m_TimeOffset * fSplineDuration;
        }

        if (m_bClockWise)
        {
            m_bFacingRight = true;
        }
        else
        {
            m_bFacingRight = false;
        }

        switch (m_Type)
        {
            case eType.worm:
            {
                m_RenderZValue = 275.0f;
                // This line and the eulerAngles write below need the prefab that Create builds
                // from pfbName.
                m_RenderSprite.anchor = SpriteRoot.ANCHOR_METHOD.BOTTOM_CENTER;
                m_NumAnimFrames = 4;
                m_FrameU = 0;
                m_FrameV = 0;
            }
            break;
        }

        m_XY = new Vector2(m_StartX, m_StartY);

        // Reapplies the last computed angle; on the first call m_RenderAngle is still 0.
        m_GameObject.transform.eulerAngles = new Vector3(0.0f, 0.0f, m_RenderAngle);

        m_AnimFrame = UnityEngine.Random.Range(0f, 100f);
    }

    public override bool Reset(Map BaseMap)
    {
        base.Reset(BaseMap);
        InitDefaultValues();

        // Needed on Reset because InitDefaultValues cleared m_SplineObject and the start position.
        InitDefaultValuesPostCreate(BaseMap);

        return false;
    }

    public override void PostCreate(Map BaseMap)
    {
        base.PostCreate(BaseMap);
        InitDefaultValuesPostCreate(BaseMap);
    }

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
        else
        {
            Helpers.AddError("Enemy '" + m_Name + "' - doesn't have a spline set up.");
            return;
        }

        // Places the worm directly on the spline at its start time, so the easing in UpdateWorm
        // starts with nothing to catch up.
        float fT = m_Timer / m_Duration;
        if (m_bClockWise == false)
        {
            fT = (1f - m_Timer) / m_Duration;
        }

        Vector2 vPos = m_SplineObject.GetSplinePos(fT);
        m_XY.x = vPos.x;
        m_XY.y = vPos.y;

        m_ChaseDestX = m_XY.x;
        m_ChaseDestY = m_XY.y;

        m_SplineTOffset = m_SplineObject.GetSplineTFromLength(12f);
        m_SplineRotSpeed = m_SplineObject.GetSplineLength() / m_Duration;

        Vector2 vPosA = m_SplineObject.GetSplinePos(fT - m_SplineTOffset);
        Vector2 vPosB = m_SplineObject.GetSplinePos(fT + m_SplineTOffset);

        Vector2 vLookDir = (vPosB - vPosA).normalized;
        // Adding 180 degrees to the angle of (-x, y) puts a direction of (1, 0) at 360 degrees and
        // (0, 1) at 270 degrees.
        m_RenderAngle = Mathf.Atan2(vLookDir.y, -vLookDir.x) * Mathf.Rad2Deg + 180f;

        m_GameObject.transform.eulerAngles = new Vector3(0.0f, 0.0f, m_RenderAngle);
    }

    public override bool UpdateObject( Map BaseMap, Player CurPlayer, BBox PlayerBBox )
    {
        UpdateWorm( BaseMap, CurPlayer, PlayerBBox );

        m_GameObject.transform.eulerAngles = new Vector3(0.0f, 0.0f, m_RenderAngle);
        
        return false;
    }
    
    void UpdateWorm(Map BaseMap, Player CurPlayer, BBox PlayerBBox)
    {
        if (m_SplineObject == null)
            return;

        float deltaTime = 1.0f/60.0f;

        m_AnimFrame += deltaTime * m_SplineRotSpeed * 0.15f;

        m_Timer += deltaTime;
        // The timer wraps by subtracting the duration, so any time past the end carries into the
        // next lap.
        if (m_Timer > m_Duration)
        {
            m_Timer -= m_Duration;
        }

        float fT = m_Timer / m_Duration;
        if (m_bClockWise == false)
        {
            fT = (1f - m_Timer) / m_Duration;
        }

        Vector2 vPosA = m_SplineObject.GetSplinePos(fT - m_SplineTOffset);
        Vector2 vPosB = m_SplineObject.GetSplinePos(fT + m_SplineTOffset);

        Vector2 vLookDir = (vPosB - vPosA).normalized;
        Vector2 vPosCenter = (vPosA + vPosB) / 2;

        float fRenderAngle = Mathf.Atan2(vLookDir.y, -vLookDir.x) * Mathf.Rad2Deg + 180f;

        // Shifting the current angle by 360 when it is more than half a turn from the target makes
        // DeltaTend turn the short way; e.g. 350 toward 10 becomes -10 toward 10.
        float AngleDiff = m_RenderAngle - fRenderAngle;
        if (AngleDiff > 180f)
            m_RenderAngle -= 360f;

        if (AngleDiff < -180f)
            m_RenderAngle += 360f;

        Helpers.DeltaTend(ref m_RenderAngle, fRenderAngle, m_SplineRotSpeed / 10f, deltaTime);

        // Tend to the correct position
        m_ChaseDestX = vPosCenter.x;
        m_ChaseDestY = vPosCenter.y;

        // Position follows the midpoint of the two samples with a rate argument of 34 × 0.35,
        // about 11.9, instead of snapping to it.
        Helpers.DeltaTend(ref m_XY.x, m_ChaseDestX, 34.0f * m_SmoothLevel, deltaTime);
        Helpers.DeltaTend(ref m_XY.y, m_ChaseDestY, 34.0f * m_SmoothLevel, deltaTime);

        // The 15-unit hit circle sits 5 units to one side of the travel direction, along (y, -x)
        // of the look vector.
        BCircle bc = new BCircle( m_XY.x +(vLookDir.y * 5f),  m_XY.y + (-vLookDir.x * 5f), 15f );
        if (PlayerBBox.IsIntersecting(bc))
        {
            CurPlayer.SetPlayerKilled(eKilledReason.Enemy, null);
        }
    }
}
