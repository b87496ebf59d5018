/*
 * Drives an enemy that loops around a named level spline. Each frame it eases toward its current
 * spline point, and the plain type also turns to follow the curve's tangent. Create reads the
 * level attributes and InitDefaultValues resets the timer, facing and per-type sprite setup.
 * InitDefaultValuesPostCreate runs from PostCreate and after every Reset: it resolves the spline,
 * snaps the enemy onto it and derives the sampling step and the rotation speed. Each update
 * advances a fixed-step timer that wraps at the duration, and kills the player when their box
 * meets a small circle beside the body.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;

//----------------------------------------------------------------------------
//----------------------------------------------------------------------------

public class Clinger : Enemy
{
	//properties
	private float		m_RenderAngle;
	/// <summary>
	/// Seconds into the current lap; it wraps back into range once it passes m_Duration.
	/// </summary>
	protected float		m_Timer;
	/// <summary>
	/// Spline name from the level; the literal text "null" means no spline was set.
	/// </summary>
	protected string	m_Spline;
	protected Spline	m_SplineObject;
	protected float		m_TimeOffset;
	protected float		m_Duration;
	protected float		m_SmoothLevel;
	protected bool      m_bClockWise;

    //internal
    private float       m_SplineTOffset;
    /// <summary>
    /// Spline length divided by duration, i.e. distance per second; it also scales the animation
    /// speed and how fast the plain clinger turns.
    /// </summary>
    private float       m_SplineRotSpeed;
	protected float		m_ChaseDestX;
	protected float		m_ChaseDestY;

	//----------------------------------------------------------------------------
	//----------------------------------------------------------------------------

	public Clinger()
	{
	}

	//----------------------------------------------------------------------------
	//----------------------------------------------------------------------------

	public override void Create(GameObject ObjectRoot, LevelComponentObject ObjectInfo, string pfbName)
	{
		base.Create(ObjectRoot, ObjectInfo, pfbName);

		//LVL files use cw / ccw, so anything other than ccw is treated as clockwise.
		if (ObjectInfo.GetAttributeString("direction", "cw") == "ccw")
		{
			m_bClockWise = false;
		}
		else
		{
			m_bClockWise = true;
		}

		m_Spline			= ObjectInfo.GetAttributeString("spline", "null");
		m_Duration			= ObjectInfo.GetAttributeFloat("duration", 13.0f);
		// Fixed rather than read from the level; UpdateClinger multiplies it by 34 to give an
		// easing rate of 11.9.
		m_SmoothLevel		= 0.35f;
		m_TimeOffset		= ObjectInfo.GetAttributeFloat("timeOffset", 0.0f);

		InitDefaultValues();
	}

	//----------------------------------------------------------------------------
	//----------------------------------------------------------------------------

	private void InitDefaultValues()
	{
		m_SplineObject = null;
		m_Timer = 0.0f;
        m_SplineTOffset = 0.0f;
        m_SplineRotSpeed = 0.0f;

		//we will init this value properly when level has loaded
		m_Timer = m_TimeOffset * m_Duration;
		// Clamped only when a spline is named, so the offset is a fraction of a lap: 0.5 with
		// duration 13 starts the timer at 6.5 seconds.
		if (m_Spline != "null")
		{
			m_TimeOffset = Mathf.Clamp(m_TimeOffset, 0.0f, 1.0f);
			m_Timer = m_TimeOffset * m_Duration;
		}

        if (m_bClockWise)
        {
            m_bFacingRight = true;
        }
        else
        {
            m_bFacingRight = false;
        }

		//init vars based on enemy type
		switch (m_Type)
		{
			case Enemy.eType.clinger:
			{
				m_RenderZValue = 275.0f;
                m_RenderSprite.anchor = SpriteRoot.ANCHOR_METHOD.BOTTOM_CENTER;
				m_NumAnimFrames = 4;
				m_FrameU = 0;
				m_FrameV = 0;		
			}
			break;

			case Enemy.eType.clingerSaw:
			{
				m_RenderZValue = 415.0f;
                m_RenderSprite.anchor = SpriteRoot.ANCHOR_METHOD.MIDDLE_CENTER;
				m_NumAnimFrames = 1;
				m_FrameU = 0;
				m_FrameV = 0;
                // The saw always faces right and spins instead of tilting, so for it the direction
                // attribute only sets the spin sense.
                m_bFacingRight = true;
			}
			break;
		}

		m_XY.x = (float)m_StartX;
		m_XY.y = (float)m_StartY;

		// Reapplies the angle computed most recently; on first creation that is the field's
		// default of zero until PostCreate sets the tangent angle.
		m_GameObject.transform.eulerAngles = new Vector3(0.0f, 0.0f, m_RenderAngle);
		// Random phase, so several clingers don't animate in step.
		m_AnimFrame = UnityEngine.Random.Range(0.0f, 100.0f);
	}
	
	//----------------------------------------------------------------------------
	//----------------------------------------------------------------------------

	public override bool Reset(Map BaseMap)
	{
		base.Reset(BaseMap);
		// Order matters: InitDefaultValues clears m_SplineObject and the timer, so the post-create
		// pass must follow to look the spline up again and snap back onto it.
		InitDefaultValues();
		InitDefaultValuesPostCreate(BaseMap);
        return false;
	}

	//----------------------------------------------------------------------------
	//----------------------------------------------------------------------------

	public override void PostCreate(Map BaseMap)
	{
		base.PostCreate(BaseMap);
		InitDefaultValuesPostCreate(BaseMap);
	}

	//----------------------------------------------------------------------------
	//----------------------------------------------------------------------------

	private void InitDefaultValuesPostCreate(Map BaseMap)
	{
		if (m_Spline != "null")
		{
			m_SplineObject = BaseMap.GetSpline(m_Spline);
			// If the lookup fails, the spline object stays null, the sampling values stay zero,
			// and UpdateClinger does nothing for this enemy.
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

        float TValue = m_Timer / m_Duration;
        if (!m_bClockWise)
        {
            // Counter-clockwise runs the parameter backward, so it falls as the timer grows
            // instead of rising.
            TValue = (1.0f - m_Timer) / m_Duration;
        }

        Vector2 SplinePos = m_SplineObject.GetSplinePos(TValue);
		m_XY.x = SplinePos.x;
		m_XY.y = SplinePos.y;

		m_ChaseDestX = m_XY.x;
		m_ChaseDestY = m_XY.y;
        // Half-width, in spline parameter units, of the window sampled on each side of the current
        // point to build a tangent.
        m_SplineTOffset = m_SplineObject.GetSplineTFromLength(12.0f);
        m_SplineRotSpeed = m_SplineObject.GetSplineLength() / m_Duration;

        Vector2 Pos1 = m_SplineObject.GetSplinePos(TValue - m_SplineTOffset);
        Vector2 Pos2 = m_SplineObject.GetSplinePos(TValue + m_SplineTOffset);
        Vector2 Tangent = (Pos2 - Pos1).normalized;


        // Converts the tangent to degrees in (0, 360]. A tangent of (1, 0) gives Atan2(0, -1) =
        // 180, plus 180 = 360; a tangent of (0, 1) gives 90 + 180 = 270.
        m_RenderAngle = Mathf.Atan2(Tangent.y, -Tangent.x) * Mathf.Rad2Deg + 180.0f;

        m_GameObject.transform.eulerAngles = new Vector3(0.0f, 0.0f, m_RenderAngle);
	}

    //----------------------------------------------------------------------------
	//----------------------------------------------------------------------------
	
	public override bool UpdateObject(Map BaseMap, Player CurPlayer, BBox PlayerBBox)
	{
		UpdateClinger(BaseMap, CurPlayer, PlayerBBox);
        // Applied after the update so the transform shows this frame's easing or spin.
        m_GameObject.transform.eulerAngles = new Vector3(0.0f, 0.0f, m_RenderAngle);
		return false;
	}
	
	//----------------------------------------------------------------------------
	//----------------------------------------------------------------------------
	
	private void UpdateClinger(Map BaseMap, Player CurPlayer, BBox PlayerBBox)
	{
		if (m_SplineObject == null) { return; }
		
		// Fixed step of one sixtieth of a second per call, independent of real frame time.
		float DT			= 1.0f / 60.0f;
		m_AnimFrame		   += DT * m_SplineRotSpeed * 0.1f;
		m_Timer			   += DT;
		if (m_Timer > m_Duration)
		{
			// Subtracting rather than zeroing keeps the overshoot, so every lap lasts exactly
			// m_Duration.
			m_Timer -= m_Duration;
		}

        float TValue = m_Timer / m_Duration;
        
        if (!m_bClockWise)
        {
            TValue = (1.0f - m_Timer) / m_Duration;
        }

        Vector2 Pos1 = m_SplineObject.GetSplinePos(TValue - m_SplineTOffset);
        Vector2 Pos2 = m_SplineObject.GetSplinePos(TValue + m_SplineTOffset);
        Vector2 Tangent = (Pos2 - Pos1).normalized;


        // The target point is the midpoint of the two tangent samples rather than a separate
        // lookup at TValue.
        Vector2 SplinePos = (Pos1 + Pos2) / 2.0f;
        float CurRotation = Mathf.Atan2(Tangent.y, -Tangent.x) * Mathf.Rad2Deg + 180.0f;

        if (m_Type == Enemy.eType.clingerSaw)
        {
            if (m_bClockWise)
            {
                // The saw spins a full turn per second, decreasing the angle when clockwise and
                // increasing it otherwise.
                m_RenderAngle -= 360.0f * DT;
            }
            else
            {
                m_RenderAngle += 360.0f * DT;
            }
        }
        else
        {
            // Unwrap before easing so the turn takes the short way. With the render angle at 350
            // and the target at 10, the difference of 340 exceeds 180, so the angle becomes -10
            // and easing covers 20 degrees instead of 340.
            float test = m_RenderAngle - CurRotation;
            if (test > 180.0f)
            {
                m_RenderAngle -= 360.0f;
            }

            if (test < -180.0f)
            {
                m_RenderAngle += 360.0f;
            }

            // Turn rate scales with travel speed: 50 units per second gives a rate of 5.
            Helpers.DeltaTend(ref m_RenderAngle, CurRotation, m_SplineRotSpeed / 10.0f, DT);
        }


		m_ChaseDestX = SplinePos.x;
		m_ChaseDestY = SplinePos.y;
		
        // Position eases toward the spline point at rate 11.9 instead of snapping, so the body
        // trails slightly behind it.
        Helpers.DeltaTend(ref m_XY.x, m_ChaseDestX, 34.0f * m_SmoothLevel, DT);
        Helpers.DeltaTend(ref m_XY.y, m_ChaseDestY, 34.0f * m_SmoothLevel, DT);

        // The kill circle has radius 15 and is centred 5 units along (Tangent.y, -Tangent.x), a
        // direction perpendicular to travel, so it sits off to one side of the path.
        BCircle ClingerBox = new BCircle(m_XY.x + Tangent.y * 5.0f, m_XY.y + (-Tangent.x) * 5.0f, 15.0f);
        if (PlayerBBox.IsIntersecting(ClingerBox))
        {
            CurPlayer.SetPlayerKilled(eKilledReason.Enemy);
        }
	}
}
