/*
 * Moves a hoverfly enemy along a spline it requires, pausing at each spline point for hoverTime
 * and then flying the next segment at flySpeed with eased motion, while it bobs vertically and
 * faces the player. InitDefaultValuesPostCreate runs after creation and on Reset, resolving the
 * spline and deriving the cycle duration; without a spline the update does nothing.
 */
using System;
using UnityEngine;

public class Hoverfly : Enemy 
{
    protected float  		m_TurnTimer;
    private Vector2 		m_InternalXY;
    protected float 		m_BobOffset;
    protected float 		m_BobSpeed;	
    protected float 		m_Timer;	
	protected	string		m_Spline;
	protected	Spline		m_SplineObject;
	protected	float		m_TimeOffset;
	protected	float		m_HoverTime;
	protected	float		m_FlySpeed;
	protected	float		m_Duration;
	protected	float 		m_BobTimer;

    public Hoverfly()
    {
    }

    override public void Create(GameObject ObjectRoot, LevelComponentObject ObjectInfo, string pfbName)
    {
        base.Create(ObjectRoot, ObjectInfo, pfbName);

		m_Spline 				= ObjectInfo.GetAttributeString("spline", "null");
		m_TimeOffset			= ObjectInfo.GetAttributeFloat("timeOffset", 0.0f);
		m_HoverTime				= ObjectInfo.GetAttributeFloat("hoverTime", 1.0f);
		// flySpeed is in units per second, with a default of 480.
		m_FlySpeed				= ObjectInfo.GetAttributeFloat("flySpeed", 8.0f * 60.0f);
		
		m_BobSpeed = ObjectInfo.GetAttributeFloat("bobSpeed", 1.5f);
		m_BobOffset = ObjectInfo.GetAttributeFloat("bobOffset", 17.0f);
				
        InitDefaultValues();
    }
    
    void InitDefaultValues()
    {
        m_SplineObject      = null;
		m_Duration			= 0.0f;
		m_Timer = 0.0f;
        m_TurnTimer         = 0.0f;
                         
        m_AnimFrame         = UnityEngine.Random.Range(0.0f, 100.0f);
		// A random bob phase keeps neighbouring hoverflies from bobbing in step.
		m_BobTimer         = UnityEngine.Random.Range(0.0f, 10.0f);

        switch(m_Type)
        {
        	case eType.hoverfly:
            m_NumAnimFrames = 4;
            m_FrameU = 0;
            m_FrameV = 0;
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
	
	
	void InitDefaultValuesPostCreate( Map BaseMap )
    {		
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
		
		if( m_SplineObject == null )
		{
			Debug.LogError("Hoverfly enemy needs a spline: " + m_Name );
			Helpers.AddError("Hoverfly enemy needs a spline: " + m_Name );
			return;		
		}
		
		int SegmentCount = m_SplineObject.GetNumSplinePoints();
		// The cycle length is one hover per spline point plus the travel time: 4 points, a
		// hoverTime of 1 and a 960-unit spline at 480 per second give 4 + 2 = 6 s.
		m_Duration = SegmentCount * m_HoverTime;
		m_Duration += m_SplineObject.GetSplineLength() / m_FlySpeed;
		
		m_TimeOffset 	 = Mathf.Clamp( m_TimeOffset, 0.0f, 1.0f);
		m_Timer 		 = m_TimeOffset * m_Duration;
		
		float PosT = m_Timer / m_Duration;
		Vector2 NewPos = m_SplineObject.GetSplinePos(PosT);

		m_XY.x = NewPos.x - 20.0f;
		m_XY.y = NewPos.y + 20.0f;
		
		m_InternalXY = new Vector2( m_XY.x, m_XY.y);			
	}
	
	public override void PostCreate(Map BaseMap)
	{
		base.PostCreate(BaseMap);		
		InitDefaultValuesPostCreate(BaseMap);
	}	


    public override bool UpdateObject( Map BaseMap, Player CurPlayer, BBox PlayerBBox)
    {       
        UpdateHoverfly(BaseMap, CurPlayer, PlayerBBox);
        return false;            
    }    

    void UpdateHoverfly( Map BaseMap, Player CurPlayer, BBox PlayerBBox)
    {        
        if( m_SplineObject == null )
			return;		
		
		float deltaTime = (1.0f / 60.0f);
		
		m_Timer += deltaTime;
		if( m_Timer >= m_Duration)
		{
			m_Timer -= m_Duration;	
		}
		
		int SegmentCount = m_SplineObject.GetNumSplinePoints();
		
		float SegmentStart = 0.0f;
		Vector2 TempXY = new Vector2( 0.0f, 0.0f);
		// Walks the timeline segment by segment, hovering at the start of segment i and then
		// flying it; with a hoverTime of 1 and a 0.5 s segment, a timer of 0.8 hovers at point 0,
		// and a timer of 1.25 is halfway along the flight, which eases to 0.5.
		for( int i = 0; i < SegmentCount; i++)
		{
			SegmentStart += m_HoverTime;
			
			if( m_Timer <= SegmentStart )
			{						
   				TempXY = m_SplineObject.GetSplinePosOnSegment(i, 0.0f);
				break;
			}
			
			float SegmentTime = m_SplineObject.GetSegmentLength(i) / m_FlySpeed;			
			if( m_Timer <= (SegmentStart + SegmentTime) )
			{				
				float SegPosT = (m_Timer - SegmentStart) / SegmentTime;
				SegPosT = EaseT( SegPosT, 0.2f, 1.0f);
								
				TempXY = m_SplineObject.GetSplinePosOnSegment(i, SegPosT);
				break;
			}
						
			SegmentStart += SegmentTime;
		}
		
		m_XY.x = TempXY.x;
		m_XY.y = TempXY.y;
		
		Vector2 Goal = CurPlayer.GetPosition() - new Vector2(m_XY.x, m_XY.y);
		if( Goal.x > 0.0f)
			m_bFacingRight = true;
		else 
			m_bFacingRight = false;
		m_BobTimer += (1.0f / 60.0f);
		// The bob adds a sine wave of amplitude bobOffset, at bobSpeed * 4 radians per second, on
		// top of the spline position.
		m_XY.y += Mathf.Sin(m_BobTimer * m_BobSpeed * 4.0f) * m_BobOffset;
		m_AnimFrame += deltaTime * 15.0f;  			
		BBox GhostBBox = new BBox( m_XY.x + 3.0f, m_XY.y - 32.0f, 34, 24);							
        if( PlayerBBox.IsIntersecting(GhostBBox) )
        {
            CurPlayer.SetPlayerKilled(eKilledReason.Enemy, null);
        }    

    }

	/// <summary>
	/// A quadratic ease-in-out over 0..1 that reads only PosT: 0.25 maps to 0.125, 0.5 to 0.5 and
	/// 0.75 to 0.875.
	/// </summary>
	float EaseT( float PosT, float EaseDuration, float TotalDuration)
	{
		float Ret = 0;
		PosT *= 2.0f;
		if( PosT < 1.0f)
		{
			Ret = 0.5f*PosT*PosT;
		}
		else
		{
			PosT -= 1;
			Ret = -0.5f * (PosT * (PosT - 2.0f) - 1.0f);
		}	
		
		return Ret;	
	}
    
}
