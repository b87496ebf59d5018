/*
 * Drives a ghost enemy that moves in one of two ways. A plain ghost swings from its start point
 * out to a fixed offset and back. A ghost given a spline follows that spline while easing toward
 * it. Create reads the level attributes, InitDefaultValues resets timers and animation, and
 * InitDefaultValuesPostCreate runs once the map exists, resolving the spline and switching the
 * type to splineGhost when the spline is found. UpdateObject picks the mover by type on each fixed
 * 1/60 s step, and both movers kill the player on box overlap and play a turn animation when their
 * facing flips.
 */
using System;
using UnityEngine;

public class Ghost : Enemy 
{
    protected float  		m_TurnTimer;
    private Vector2 		m_InternalXY;
    protected float 		m_TopY;
    protected float 		m_BottomY;	
    protected float			m_OffsetX;
    protected float			m_OffsetY;
    protected bool			m_bIsChasing;
    protected float			m_ChaseDestX;
    protected float			m_ChaseDestY;
    protected float			m_ChaseVelX;
    protected float			m_ChaseVelY;
    protected float			m_CurChaseDestX;
    protected float			m_CurChaseDestY;
    protected float			m_ActivationRadius;
    protected float			m_Timer;
	protected	string		m_Spline;
	protected	Spline		m_SplineObject;
	protected	float		m_TimeOffset;	
	protected	float		m_Duration;
	protected	float		m_SmoothLevel;		
	protected	ParticleSystem m_GhostParticleSys;

    public Ghost()
    {
    }

    override public void Create(GameObject ObjectRoot, LevelComponentObject ObjectInfo, string pfbName)
    {
        base.Create(ObjectRoot, ObjectInfo, pfbName);


		// Offsets and the activation radius are stored at twice the attribute value, so the
		// default offsetX of 50 becomes 100 units.
		m_OffsetX 				= ObjectInfo.GetAttributeFloat("offsetX", 50.0f) * 2.0f;
		m_OffsetY 				= ObjectInfo.GetAttributeFloat("offsetY", -50.0f) * 2.0f;
		m_ActivationRadius 		= ObjectInfo.GetAttributeFloat("activationRadius", 80.0f) * 2.0f;
		// The literal "null" marks that no spline is set; InitDefaultValuesPostCreate compares
		// against this same string.
		m_Spline 				= ObjectInfo.GetAttributeString("spline", "null");
		m_Duration				= ObjectInfo.GetAttributeFloat("duration", 1.0f);
		m_SmoothLevel			= ObjectInfo.GetAttributeFloat("smoothLevel", 0.18f);
		m_TimeOffset			= ObjectInfo.GetAttributeFloat("timeOffset", 0.0f);
				
        InitDefaultValues();

		// Trail particle effect
		if ( Helpers.IsHighPowered() )
		{
			// The trail effect exists only on high-powered devices; otherwise both fields stay
			// null and the update methods skip particle tuning.
			m_GameObjectFX = GamePrefabStore.instance.CreatePrefab("pfbFXGhostTrail", false);
			m_GameObjectFX.transform.parent = ObjectRoot.transform;
			m_GhostParticleSys = m_GameObjectFX.GetComponent(typeof(ParticleSystem)) as ParticleSystem;
		}
		else
		{
			m_GameObjectFX = null;
			m_GhostParticleSys = null;
		}		

    }
    
    void InitDefaultValues()
    {
        m_SplineObject      = null;
		m_Timer = 0.0f;
        m_bIsChasing        = false;
        m_TurnTimer         = 0.0f;

        switch(m_Type)
        {
            case eType.ghost:
            case eType.splineGhost:
            m_NumAnimFrames = 4;
            m_FrameU = 0;
            m_FrameV = 0;
            break;            
        }

		// A plain ghost's cycle goes out and back, so the timer is seeded within twice the
		// duration; with duration 1 and timeOffset 0.75 the timer starts at 1.5, halfway along the
		// return leg.
		float CycleDuration = m_Duration * 2.0f;		
		m_TimeOffset 	 = Mathf.Clamp( m_TimeOffset, 0.0f, 1.0f);
		m_Timer 		 = m_TimeOffset * CycleDuration;
                         
        m_AnimFrame         = UnityEngine.Random.Range(0.0f, 100.0f);

        m_InternalXY        = new Vector2((float)m_StartX, (float)m_StartY);
    }


    void InitDefaultValuesPostCreate( Map BaseMap )
    {
		// If a named spline is missing, the error is recorded and the method returns early, so the
		// ghost stays a plain offset mover.
		if( m_Spline != "null")
		{
			m_SplineObject = BaseMap.GetSpline(m_Spline);
			if( m_SplineObject == null)
			{
				Debug.LogError("Couldn't find spline: " + m_Spline);
				Helpers.AddError("Enemy '"+m_Name + "' - couldn't find spline called: "+m_Spline);
				return;
			}
		}

		if( m_SplineObject != null )
		{
			// The type change persists, so after Reset the ghost is still a splineGhost.
			if(m_Type == eType.ghost)
			    m_Type = eType.splineGhost;
		}

		switch( m_Type)
		{
		case eType.splineGhost:		
			
			// This starts the ghost at its spline position for the offset time. The timer is
			// scaled for a full out-and-back cycle, so it is wrapped once as UpdateSplineGhost does.
			if( m_Timer > m_Duration)
				m_Timer -= m_Duration;
			float PosT = m_Timer / m_Duration;
			Vector2 NewPos = m_SplineObject.GetSplinePos(PosT);
			// The -20/+20 shift is the same one UpdateSplineGhost applies to each spline sample.
			m_XY.x = NewPos.x - 20.0f;
			m_XY.y = NewPos.y + 20.0f;
			
			// Seeding the smoothed destination here keeps the first frames from sliding in from an
			// old position.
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

    public override bool UpdateObject( Map BaseMap, Player CurPlayer, BBox PlayerBBox)
    {       

        switch(m_Type)
        {
            case eType.ghost:
            UpdateGhost(BaseMap, CurPlayer, PlayerBBox);
            break;
            case eType.splineGhost:
            UpdateSplineGhost(BaseMap, CurPlayer, PlayerBBox);
            break;
        }

		// Both movers report their final position to the map every frame, and the method always
		// returns false.
		BaseMap.AddEnemyPosition(m_XY);
        return false;            
    }    

    void UpdateGhost( Map BaseMap, Player CurPlayer, BBox PlayerBBox)
    {        
		Vector2 OldXY = new Vector2( m_XY.x, m_XY.y);		
		// Time advances by a fixed 1/60 s per update, whatever the real frame time is.
		float deltaTime = (1.0f / 60.0f);
		
		m_Timer += deltaTime;						
		float Timer = m_Timer;
		// Timer phases: during the first duration the ghost moves out, during the second it moves
		// back, and past two durations the timer wraps; with duration 1, a timer of 2.01 becomes
		// 0.01 and the outward leg restarts.
		if( Timer <= m_Duration )
		{
			float PosT = Timer / m_Duration;
			PosT = EaseT( PosT, 0.40f, m_Duration);
			m_XY = GetOffset( PosT );
		}
		else 
		{
			Timer -= m_Duration;
			if( Timer <= m_Duration )
			{
				float PosT = Timer / m_Duration;
				PosT = EaseT( PosT, 0.40f, m_Duration);
				PosT = 1.0f - PosT;
				m_XY = GetOffset( PosT );							
			}
			else 
			{
				m_Timer = Timer - m_Duration;
				float PosT = m_Timer / m_Duration;
				PosT = EaseT( PosT, 0.40f, m_Duration);
				m_XY = GetOffset(PosT);
			}
		}	
		
		// Steps shorter than 80 units are blended by m_SmoothLevel, so at the default 0.18 a
		// 10-unit step moves 1.8 units, while longer jumps are taken in full; the unblended step
		// is still used below for facing and for the trail.
		Vector2 NewGoalVel = m_XY - OldXY;
		if( NewGoalVel.magnitude < 80.0f )
		{
			m_XY = (NewGoalVel * m_SmoothLevel) + OldXY;	
		}

		m_AnimFrame += deltaTime * 5.0f;  			
		// The kill box is offset from m_XY by (5, -35) and is 31 by 32 in size.
		BBox GhostBBox = new BBox( m_XY.x + 5.0f, m_XY.y - 35.0f, 31, 32);							
        if( PlayerBBox.IsIntersecting(GhostBBox) )
        {
            CurPlayer.SetPlayerKilled(eKilledReason.Enemy, null);
        }    
				
		bool WasFacingRight = m_bFacingRight;
		if( Mathf.Abs( m_OffsetX ) < 0.1f )
		{
			// If the x offset is set to zero then the ghost just looks at the player
			if( m_XY.x < CurPlayer.GetX())
				m_bFacingRight = true;
			else
				m_bFacingRight= false;
		}
		else 
		{
			// Otherwise he faces in the correct direction
			if( NewGoalVel.x < 0.0f)
				m_bFacingRight = false;
			else
				m_bFacingRight = true;
		}
		
			
		if(m_GhostParticleSys != null )
		{
			float SpeedScale = NewGoalVel.magnitude;
			
			// Speed is clamped to 1..10, so at speed 5 particles live 7 * 1.55 / 5 = 2.17 s and
			// are emitted at 12.5 per second.
			SpeedScale = Mathf.Clamp( SpeedScale, 1.0f, 10.0f);				
				
			m_GhostParticleSys.startLifetime = (1.0f / SpeedScale) * 7.0f * 1.55f;
			m_GhostParticleSys.emissionRate = 25 * SpeedScale  * 0.1f ;
		}


		
		if( WasFacingRight != m_bFacingRight)
		{			
			// A change of facing starts a 0.2 s turn animation that steps through override frames
			// 7, 6, then 5 as the timer falls past 0.16 and 0.06; a value of -1 clears the
			// override.
			m_TurnTimer = 0.2f;
		}
		
		
		m_TurnTimer -= deltaTime;
		if( m_TurnTimer > 0 )
		{
			if( m_TurnTimer > 0.160f )
			{
				m_OverrideAnimFrame = 7;
			}
			else if( m_TurnTimer > 0.060f )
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

	void UpdateSplineGhost( Map BaseMap, Player CurPlayer, BBox PlayerBBox)
	{
		if( m_SplineObject == null )
			return;		

		float deltaTime = (1.0f / 60.0f);
		
		m_Timer += deltaTime;
		// The spline ghost's timer wraps at one duration rather than two, so it runs the spline in
		// one direction and then restarts.
		if( m_Timer > m_Duration)
		{
			m_Timer -= m_Duration;	
		}
		
		m_AnimFrame += deltaTime * 5.0f;  			
		
		float PosT = m_Timer / m_Duration;
		Vector2 NewPos = m_SplineObject.GetSplinePos(PosT);
		
		if(m_GhostParticleSys != null )
		{			
			// Trail speed is the distance between this frame's spline target and last frame's, so
			// it must be computed before m_ChaseDest is overwritten.
			Vector2 diff = new Vector2( (NewPos.x - 20.0f) - m_ChaseDestX, 
										(NewPos.y + 20.0f) - m_ChaseDestY);
			
			float SpeedScale = diff.magnitude;
			
			SpeedScale = Mathf.Clamp( SpeedScale, 1.0f, 10.0f);				
				
			m_GhostParticleSys.startLifetime = (1.0f / SpeedScale) * 1.5f * 1.55f;
			m_GhostParticleSys.emissionRate = (25.0f * SpeedScale) * 0.1f * 4;			
		}
			
		m_ChaseDestX = NewPos.x - 20.0f;
		m_ChaseDestY = NewPos.y + 20.0f;		
		
		bool WasFacingRight = m_bFacingRight;
		// The 0.35 margin keeps the ghost facing right while the target sits level with, or barely
		// behind, the smoothed position.
		if( m_ChaseDestX > m_CurChaseDestX - 0.35f)
			m_bFacingRight = true;
		else 
			m_bFacingRight = false;

		if( WasFacingRight != m_bFacingRight)
		{			
			m_TurnTimer = 0.2f;
		}
		
		
		m_TurnTimer -= deltaTime;
		if( m_TurnTimer > 0)
		{		
			switch(m_Type)
	        {
	            case eType.ghost:
	            case eType.splineGhost:				
					if( m_TurnTimer > 0.160f )
					{
						m_OverrideAnimFrame = 7;
					}
					else if( m_TurnTimer > 0.060f )
					{
						m_OverrideAnimFrame = 6;
					}
					else 
					{
						m_OverrideAnimFrame = 5;	
					}
				break;
			}
		}					
		else
		{
			m_TurnTimer = 0.0f;
			m_OverrideAnimFrame = -1;		
		}	

		// Both axes tend toward the spline target at a rate of 34 times m_SmoothLevel, which is
		// 6.12 at the default 0.18, and the drawn position takes the smoothed values.
		Helpers.DeltaTend(ref m_CurChaseDestX, m_ChaseDestX, (50.0f * 0.68f) * m_SmoothLevel, deltaTime); 
		Helpers.DeltaTend(ref m_CurChaseDestY, m_ChaseDestY, (50.0f * 0.68f) * m_SmoothLevel, deltaTime); 		
		m_XY.x = m_CurChaseDestX;
		m_XY.y = m_CurChaseDestY;

		BBox GhostBBox = new BBox( m_XY.x + 5.0f, m_XY.y - 35.0f, 31, 32);							
        if( PlayerBBox.IsIntersecting(GhostBBox) )
        {
            CurPlayer.SetPlayerKilled(eKilledReason.Enemy, null);
        }
	}

    Vector2 GetOffset( float TValue )
    {
        // Linear interpolation from the start point: a TValue of 0 gives the start, and 1 gives
        // the start plus the doubled offsets.
        return new Vector2(m_StartX + (m_OffsetX * TValue), m_StartY + (m_OffsetY * TValue));
    }

}
