/*
 * Runs a ghost enemy with one of two motions: an eased out-and-back trip between its start and
 * start plus the level offset, or a looping ride along a named spline. InitDefaultValues sets the
 * timer from the time offset across the full out-and-back cycle. InitDefaultValuesPostCreate, run
 * from PostCreate and after each Reset, looks the spline up, turns a plain ghost into the spline
 * kind when one is found, and places a spline ghost on its path. UpdateObject dispatches on the
 * type and reports the ghost's position to the map every frame. Both motions kill the player on
 * overlap with a fixed box and play a short turn animation when facing changes. On high-powered
 * devices, a trail's particle lifetime and emission follow the ghost's speed.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;

//----------------------------------------------------------------------------
//----------------------------------------------------------------------------

public class FireGhost : Enemy
{
	//properties
	protected float		m_TurnTimer;
	private Vector2	    m_InternalXY;
	protected float		m_TopY;
	protected float		m_BottomY;
	protected float		m_OffsetX;
	protected float		m_OffsetY;
	protected bool		m_bIsChasing;
	protected float		m_ChaseDestX;
	protected float		m_ChaseDestY;
	protected float		m_ChaseVelX;
	protected float		m_ChaseVelY;
	protected float		m_CurChaseDestX;
	protected float		m_CurChaseDestY;
	protected float		m_ActivationRadius;
	protected float		m_Timer;
	protected string	m_Spline;
	protected Spline	m_SplineObject;
	/// <summary>
	/// Fraction of a full cycle, clamped to 0..1 in InitDefaultValues.
	/// </summary>
	protected float		m_TimeOffset;
	protected float		m_Duration;
	/// <summary>
	/// For the ping-pong ghost, the fraction of the remaining gap covered per frame; for the spline
	/// ghost, multiplied by 34 to give the easing rate.
	/// </summary>
	protected float		m_SmoothLevel;

    protected ParticleSystem m_GhostParticleSys;

    //----------------------------------------------------------------------------
    //----------------------------------------------------------------------------

    public FireGhost()
	{
	}

	//----------------------------------------------------------------------------
	//----------------------------------------------------------------------------

	public override void Create(GameObject ObjectRoot, LevelComponentObject ObjectInfo, string pfbName)
	{
		base.Create(ObjectRoot, ObjectInfo, pfbName);

		m_OffsetX			= ObjectInfo.GetAttributeFloat("offsetX", 50.0f) * 2.0f;
		m_OffsetY			= ObjectInfo.GetAttributeFloat("offsetY", -50.0f) * 2.0f;
		m_ActivationRadius	= ObjectInfo.GetAttributeFloat("activationRadius", 80.0f) * 2.0f;
		m_Spline			= ObjectInfo.GetAttributeString("spline", "null");
		// Seconds for one leg of the trip, or for one lap of the spline.
		m_Duration			= ObjectInfo.GetAttributeFloat("duration", 1.0f);
		m_SmoothLevel		= ObjectInfo.GetAttributeFloat("smoothLevel", 0.18f);
		m_TimeOffset		= ObjectInfo.GetAttributeFloat("timeOffset", 0.0f);

		InitDefaultValues();

        //create FX, only on High Power
        if (Helpers.IsHighPowered())
        {
            m_GameObjectFX = GamePrefabStore.instance.CreatePrefab("pfbFXFireGhostTrail");
            m_GameObjectFX.transform.parent = ObjectRoot.transform;

            m_GhostParticleSys = (ParticleSystem)m_GameObjectFX.GetComponent(typeof(ParticleSystem));
        }
        else
        {
            m_GameObjectFX = null;
            m_GhostParticleSys = null;
        }
    }

	//----------------------------------------------------------------------------
	//----------------------------------------------------------------------------

	private void InitDefaultValues()
	{
		m_SplineObject = null;
		m_Timer				= 0.0f;
		m_bIsChasing		= false;
		m_TurnTimer			= 0.0f;

		switch (m_Type)
		{
			case Enemy.eType.fireGhost:
			case Enemy.eType.splineFireGhost:
			{
				m_NumAnimFrames = 4;
				m_FrameU = 0;
				m_FrameV = 0;				
			}
			break;
		}

		// A full cycle is out and back, so an offset of 0.75 with duration 1 starts the timer at
		// 1.5 seconds, halfway back.
		float TotalDuration = m_Duration * 2.0f;
		m_TimeOffset = Mathf.Clamp(m_TimeOffset, 0.0f, 1.0f);
		m_Timer = m_TimeOffset * TotalDuration;

		m_AnimFrame = UnityEngine.Random.Range(0.0f, 100.0f);
		m_InternalXY.x = (float)m_StartX;
		m_InternalXY.y = (float)m_StartY;
	}

	//----------------------------------------------------------------------------
	//----------------------------------------------------------------------------

	private void InitDefaultValuesPostCreate(Map BaseMap)
	{
		if (m_Spline != "null")
		{
			m_SplineObject = BaseMap.GetSpline(m_Spline);
			// A named spline that can't be found is reported and m_SplineObject stays null. The
			// type is left unchanged, so a plain ghost keeps its ping-pong motion and a spline
			// ghost stays where it is.
			if (m_SplineObject == null)
			{
				Debug.LogError("Couldn't find spline: " + m_Spline);
				Helpers.AddError("Enemy '" + m_Name + "' - couldn't find spline called: " + m_Spline);
				return;
			}
		}

		if (m_SplineObject != null)
		{
			if (m_Type == Enemy.eType.fireGhost)
			{
				// The conversion survives Reset, because InitDefaultValues does not restore
				// m_Type.
				m_Type = Enemy.eType.splineFireGhost;
			}
		}

		switch (m_Type)
		{
			case eType.splineFireGhost:
			{
				// The timer is scaled for a full out-and-back cycle, so it is wrapped once as
				// UpdateSplineFireGhost does.
				if (m_Timer > m_Duration)
				{
					m_Timer -= m_Duration;
				}
				float TValue = m_Timer / m_Duration;
				Vector2 SplinePos = m_SplineObject.GetSplinePos(TValue);
				// Spline ghosts are shifted by (−20, +20) from the spline point, the same shift
				// UpdateSplineFireGhost applies.
				m_XY.x = SplinePos.x - 20.0f;
				m_XY.y = SplinePos.y + 20.0f;

				// Seeds the smoothed position so the first update eases from here rather than from
				// zero.
				m_CurChaseDestX = m_XY.x;
				m_CurChaseDestY = m_XY.y;
			}
			break;
		}
	}

	//----------------------------------------------------------------------------
	//----------------------------------------------------------------------------

	public override bool Reset(Map BaseMap)
	{
		base.Reset(BaseMap);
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

	public override bool UpdateObject(Map BaseMap, Player CurPlayer, BBox PlayerBBox)
	{
		switch (m_Type)
		{
			case Enemy.eType.fireGhost:
			{
				UpdateFireGhost(BaseMap, CurPlayer, PlayerBBox);
			}
			break;

			case Enemy.eType.splineFireGhost:
			{
				UpdateSplineFireGhost(BaseMap, CurPlayer, PlayerBBox);
			}
			break;
		}

		// Reported every frame for both kinds, including a spline ghost whose spline is missing.
		BaseMap.AddEnemyPosition(m_XY);
		return false;
	}

	//----------------------------------------------------------------------------
	//----------------------------------------------------------------------------

	private void UpdateFireGhost(Map BaseMap, Player CurPlayer, BBox PlayerBBox)
	{
		Vector2 OldXY = new Vector2(m_XY.x, m_XY.y);

		float DT			= 1.0f / 60.0f;
		m_Timer			   += DT;
		// The timer runs from 0 to twice the duration: the first leg moves outward, the second
		// back.
		float TValue		= m_Timer;
		if (TValue <= m_Duration)
		{
			float Scaled = (TValue/m_Duration);
			Scaled = EaseT(Scaled, 0.4f, m_Duration);
			m_XY = GetOffset(Scaled);
		}
		else
		{
			TValue -= m_Duration;
			if (TValue <= m_Duration)
			{
				float Scaled = (TValue/m_Duration);
				Scaled = EaseT(Scaled, 0.4f, m_Duration);
				// Inverted on the return leg so the ghost eases from the offset back to the start.
				Scaled = 1.0f - Scaled;
				m_XY = GetOffset(Scaled);
			}
			else
			{
				// Past both legs the timer wraps by two durations: with duration 1, a timer of
				// 2.01 gives a TValue of 1.01 and a new timer of 0.01.
				m_Timer = TValue - m_Duration;

				float Scaled = (m_Timer/m_Duration);
				Scaled = EaseT(Scaled, 0.4f, m_Duration);
				m_XY = GetOffset(Scaled);
			}
		}

		//add distance 
		Vector2 Dist = m_XY - OldXY;
		// Moves under 80 units are cut to a fraction of the step, 18% at the default smooth level;
		// larger jumps are taken at once.
		if (Dist.magnitude < 80.0f)
		{
			m_XY = Dist * m_SmoothLevel + OldXY;
		}

		m_AnimFrame += DT * 5.0f;

		//update col box
		BBox Col = new BBox(m_XY.x + 5.0f, m_XY.y - 35.0f, 31.0f, 32.0f);
		if (PlayerBBox.IsIntersecting(Col))
		{
			CurPlayer.SetPlayerKilled(eKilledReason.Enemy);
		}

		bool bOldFacingRight = m_bFacingRight;

		//set facing dir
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
			if (Dist.x < 0.0f)
			{
				m_bFacingRight = false;
			}
			else
			{
				m_bFacingRight = true;
			}
		}

        if (m_GhostParticleSys != null)
        {
            // Speed clamped to 1..10: a still ghost gives lifetime 10.85 and emission 2.5, a fast
            // one 1.085 and 25.
            float Mag = Dist.magnitude;
            Mag = Mathf.Clamp(Mag, 1.0f, 10.0f);

            m_GhostParticleSys.startLifetime = (1.0f / Mag) * 7.0f * 1.55f;
            m_GhostParticleSys.emissionRate = 25.0f * Mag * 0.1f;
        }

		//check if we turned, start turning animation
		if (bOldFacingRight != m_bFacingRight)
		{
			m_TurnTimer = 0.2f;
		}

		m_TurnTimer -= DT;
		if (m_TurnTimer > 0.0f)
		{
			// The 0.2-second turn shows frame 7 for the first 0.04 seconds, then 6 until 0.06
			// seconds remain, then 5; afterwards the override goes back to -1.
			if (m_TurnTimer > 0.16f)
			{
				m_OverrideAnimFrame = 7;
			}
			else if (m_TurnTimer > 0.06f)
			{
				m_OverrideAnimFrame = 6;
			}
			else
			{
				m_OverrideAnimFrame = 5;
			}
		}
		else
		{
			m_TurnTimer = 0.0f;
			m_OverrideAnimFrame = -1;
		}
	}

	//----------------------------------------------------------------------------
	//----------------------------------------------------------------------------

	private void UpdateSplineFireGhost(Map BaseMap, Player CurPlayer, BBox PlayerBBox)
	{
		if (m_SplineObject == null) { return; }
		
		float DT			= 1.0f / 60.0f;
		m_Timer			   += DT;
		// A spline lap wraps every duration, unlike the ping-pong timer, which runs to twice that.
		if (m_Timer > m_Duration)
		{
			m_Timer -= m_Duration;
		}

		m_AnimFrame += DT * 5.0f;

		float TValue		= m_Timer / m_Duration;
		Vector2 SplinePos	= m_SplineObject.GetSplinePos(TValue);

        if (m_GhostParticleSys != null)
        {
            // Uses the previous frame's target before it is overwritten below, so the trail
            // follows how far the target jumped this frame; lifetime is 2.325/Mag and emission 10
            // × Mag.
            Vector2 DeltaPos = new Vector2(SplinePos.x - 20.0f - m_ChaseDestX, SplinePos.y + 20.0f - m_ChaseDestY);
            float Mag = DeltaPos.magnitude;
            Mag = Mathf.Clamp(Mag, 1.0f, 10.0f);

            m_GhostParticleSys.startLifetime = (1.0f / Mag) * 1.5f * 1.55f;
            m_GhostParticleSys.emissionRate = 25.0f * Mag * 0.1f * 4.0f;
        }

		m_ChaseDestX = SplinePos.x - 20.0f;
		m_ChaseDestY = SplinePos.y + 20.0f;

        bool bOldFacingRight = m_bFacingRight;
		// Facing flips left only when the target is more than 0.35 left of the smoothed position,
		// so tiny backward jitter keeps it facing right.
		if(m_ChaseDestX > m_CurChaseDestX-0.35f)
			m_bFacingRight = true;
		else
			m_bFacingRight = false;
        
		//check if we turned, start turning animation
        if (bOldFacingRight != m_bFacingRight)
        {
            m_TurnTimer = 0.2f;
        }

        m_TurnTimer -= DT;
        if (m_TurnTimer > 0.0f)
        {
            switch(m_Type)
			{
				case eType.fireGhost:
				case eType.splineFireGhost:
				// The spline ghost holds frame 6 for the whole turn.
				m_OverrideAnimFrame = 6;
				break;
			}
        }
        else
        {
            m_TurnTimer = 0.0f;
            m_OverrideAnimFrame = -1;
        }


		// Eases the displayed position toward the target at rate 34 × smooth level, which is 6.12
		// at the default 0.18.
		Helpers.DeltaTend(ref m_CurChaseDestX, m_ChaseDestX, 34.0f * m_SmoothLevel, DT);
		Helpers.DeltaTend(ref m_CurChaseDestY, m_ChaseDestY, 34.0f * m_SmoothLevel, DT);
		
		m_XY.x = m_CurChaseDestX;
		m_XY.y = m_CurChaseDestY;

		//update col box
		BBox Col = new BBox(m_XY.x + 5.0f, m_XY.y - 35.0f, 31.0f, 32.0f);
		if (PlayerBBox.IsIntersecting(Col))
		{
			CurPlayer.SetPlayerKilled(eKilledReason.Enemy);
		}
	}

	//----------------------------------------------------------------------------
	//----------------------------------------------------------------------------

	private Vector2 GetOffset(float TValue)
	{
		return new Vector2(m_StartX + m_OffsetX * TValue, m_StartY + m_OffsetY * TValue);
	}
}
