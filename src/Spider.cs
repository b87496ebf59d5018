using System;
using UnityEngine;


/// <summary>
/// Hazard that crawls along a named spline, smoothing toward it and turning to follow its tangent.
/// </summary>
public class Spider : Enemy
{
	float m_RenderAngle;

	protected float m_Timer; // time into the spline.
	protected string m_Spline;
	protected Spline m_SplineObject;
	protected float m_TimeOffset; // legacy, although we want to use it to offset time into the spline.
	protected float m_Duration;	// time between start and end
	protected float m_SmoothLevel;
	protected bool m_bClockWise;
	float m_SplineTOffset;		// T wrt the spline.
	float m_SplineRotSpeed;
	
	// spider chase settings;
	protected float m_ChaseDestX;
	protected float m_ChaseDestY;

	public override void Create(GameObject ObjectRoot, LevelComponentObject ObjectInfo, string pfbName)
	{
		base.Create(ObjectRoot, ObjectInfo, pfbName);
		
		// allow for differing spline directions.
		if (ObjectInfo.GetAttributeString("direction", "cw") == "ccw")
		{
			m_bClockWise = false;
		}
		else
		{
			m_bClockWise = true;
		}

		// The text "null" marks that no spline is set; the lookup and the error report both depend
		// on this value.
		m_Spline = ObjectInfo.GetAttributeString("spline", "null");
		m_Duration = ObjectInfo.GetAttributeFloat("duration", 13.0f);
		m_SmoothLevel = 0.35f;
		m_TimeOffset = ObjectInfo.GetAttributeFloat("timeOffset", 0.0f);
		InitDefaultValues();
	}

	void InitDefaultValues()
	{
		m_SplineObject = null;
		m_Timer = 0.0f;
		m_SplineTOffset = 0.0f;
		m_SplineRotSpeed = 0.0f;

		m_Timer = m_TimeOffset*m_Duration;
		if (m_Spline != "null")
		{
			float Duration = m_Duration;
			// trying to adjust legacy attribute value
			m_TimeOffset = Mathf.Clamp(m_TimeOffset, 0.0f, 1.0f);
			m_Timer = m_TimeOffset*Duration;
		}

		if (m_bClockWise == true)
		{
			m_bFacingRight = true;
		}
		else
		{
			m_bFacingRight = false;
		}

		switch(m_Type)
		{		
		case eType.spider:
			// 275 draws the spider below the player and above the rest of the scene.
			m_RenderZValue = 275.0f;	// should be below the player but above everything else.
			m_RenderSprite.anchor = SpriteRoot.ANCHOR_METHOD.BOTTOM_CENTER;
			m_NumAnimFrames = 4;
			m_FrameU = 0;
			m_FrameV = 0;
			break;
		};
		
		m_XY = new Vector2(m_StartX, m_StartY);
		m_GameObject.transform.eulerAngles = new Vector3(0.0f, 0.0f, m_RenderAngle);
		
		m_AnimFrame = UnityEngine.Random.Range(0.0f, 100.0f);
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
		if (m_Spline != "null")
		{
			m_SplineObject = BaseMap.GetSpline(m_Spline);
			// Without a spline the method returns before placing the spider, and UpdateSpider then
			// does nothing.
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
		
		float CurT = m_Timer/m_Duration;
		if (m_bClockWise == false)
		{
			// Counter-clockwise runs the spline backwards by changing the T formula.
			CurT = (1.0f-m_Timer)/m_Duration;
		}
		Vector2 CurPos = m_SplineObject.GetSplinePos(CurT);
		m_XY.x = CurPos.x;
		m_XY.y = CurPos.y;

		m_ChaseDestX = m_XY.x;
		m_ChaseDestY = m_XY.y;
		
		// The T for a 12-pixel arc length sets how far apart the two samples used for the heading
		// are.
		m_SplineTOffset = m_SplineObject.GetSplineTFromLength(12.0f);
			
		// calculate the spider rotation speed if a spline is involved.
		m_SplineRotSpeed = m_SplineObject.GetSplineLength()/m_Duration;

		Vector2 Down = m_SplineObject.GetSplinePos(CurT - m_SplineTOffset);
		Vector2 Up = m_SplineObject.GetSplinePos(CurT + m_SplineTOffset);
		Vector2 LookAt = (Up-Down).normalized;
		// rotate so we're facing the direction of the spline.
		m_RenderAngle = Mathf.Atan2(LookAt.y, -LookAt.x)*Mathf.Rad2Deg + 180.0f;
		m_GameObject.transform.eulerAngles = new Vector3(0.0f, 0.0f, m_RenderAngle);

	}

	public override bool UpdateObject(Map BaseMap, Player CurPlayer, BBox PlayerBBox)
	{
		UpdateSpider(BaseMap, CurPlayer, PlayerBBox);
		m_GameObject.transform.eulerAngles = new Vector3(0.0f, 0.0f, m_RenderAngle);
		return false;
	}

	void UpdateSpider(Map BaseMap, Player CurPlayer, BBox PlayerBBox)
	{
		if (m_SplineObject == null)
		{
			return;
		}
		
		// update spring animation.
		float FrameTime = 1.0f/60.0f;	// hard coded 60 frames per second
		m_AnimFrame += FrameTime*m_SplineRotSpeed*0.1f;

		m_Timer += FrameTime;
		if (m_Timer > m_Duration)
		{
			m_Timer -= m_Duration;
		}
		float CurT = m_Timer/m_Duration;
		if (m_bClockWise == false)
		{
			CurT = (1.0f-m_Timer)/m_Duration;
		}
		
		// sample spline up and down to determine the angle we should be facing.
		Vector2 Down = m_SplineObject.GetSplinePos(CurT - m_SplineTOffset);
		Vector2 Up = m_SplineObject.GetSplinePos(CurT + m_SplineTOffset);
		Vector2 LookAt = (Up-Down).normalized;
		
		// update position to aim at
		Vector2 CurPos = (Down + Up)/2.0f;

		// rotate so we're facing the direction of the spline.
		float DestAngle = Mathf.Atan2(LookAt.y, -LookAt.x)*Mathf.Rad2Deg + 180.0f;
		
		// Shifting the current angle by 360 when the gap exceeds 180 keeps the turn on the short
		// way round.
		float DiffAngle = m_RenderAngle - DestAngle;
		if (DiffAngle > 180.0f)
		{
			m_RenderAngle -= 360.0f;
		}
		if (DiffAngle < -180.0f)
		{
			m_RenderAngle += 360.0f;
		}
		
		Helpers.DeltaTend(ref m_RenderAngle, DestAngle, m_SplineRotSpeed/10.0f, FrameTime);
		
		// try and catch up to our start position.
		m_ChaseDestX = CurPos.x;
		m_ChaseDestY = CurPos.y;
			
		// The position eases toward the midpoint of the two samples instead of jumping there, so
		// sharp bends are smoothed out.
		Helpers.DeltaTend(ref m_XY.x, m_ChaseDestX, 34.0f*m_SmoothLevel, FrameTime);
		Helpers.DeltaTend(ref m_XY.y, m_ChaseDestY, 34.0f*m_SmoothLevel, FrameTime);
		
		// Check for intersection with player
		BCircle Spider = new BCircle(m_XY.x + LookAt.y*5.0f, m_XY.y + -LookAt.x*5.0f, 15.0f);
		if (PlayerBBox.IsIntersecting(Spider) == true)
		{
			CurPlayer.SetPlayerKilled(eKilledReason.Enemy, null);
		}
	}
}
