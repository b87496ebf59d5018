using UnityEngine;

/// <summary>
/// Bat.
/// </summary>
public class Bat : Enemy
{
	/// <summary>
	/// Two movements: bat ping-pongs between its start point and start plus offset, and splineBat
	/// follows a named map spline. Both bob vertically and kill on contact.
	/// </summary>
	protected float		m_TurnTimer;
	private Vector2		m_InternalXY;
	
	/// <summary>
	/// The top Y attribute.
	/// </summary>
	protected float		m_TopY;
	/// <summary>
	/// The bottom Y attribute.
	/// </summary>
	protected float		m_BottomY;
	/// <summary>
	/// The offset X attribute.
	/// </summary>
	protected float		m_OffsetX;
	/// <summary>
	/// The offset Y attribute.
	/// </summary>
	protected float		m_OffsetY;
	/// <summary>
	/// The is chasing attribute.
	/// </summary>
	protected bool		m_bIsChasing;
	/// <summary>
	/// The chase dest attribute.
	/// </summary>
	protected float		m_ChaseDestX, m_ChaseDestY;
	/// <summary>
	/// The current chase dest attribute.
	/// </summary>
	protected float		m_CurChaseDestX, m_CurChaseDestY;
	
	/// <summary>
	/// The bob attribute.
	/// </summary>
	protected float		m_BobOffset;
	/// <summary>
	/// The bob speed attribute.
	/// </summary>
	protected float		m_BobSpeed;
	/// <summary>
	/// The timer.
	/// </summary>
	protected float		m_Timer;
    protected string	m_Spline;
    protected Spline	m_SplineObject;
    protected float		m_TimeOffset;
    protected float		m_Duration;
    protected float		m_SmoothLevel;
	
	protected float	   	m_BobTimer;	
	
		/// <summary>
		/// Create the specified ObjectRoot, ObjectInfo and pfbName.
		/// </summary>
		/// <param name='ObjectRoot'>
		/// Object root.
		/// </param>
		/// <param name='ObjectInfo'>
		/// Object info.
		/// </param>
		/// <param name='pfbName'>
		/// Pfb name.
		/// </param>
		public override void Create( GameObject ObjectRoot, LevelComponentObject ObjectInfo, string pfbName )
	{
		base.Create( ObjectRoot, ObjectInfo, pfbName );
		
		// Offsets are doubled like the other map coordinates.
		m_OffsetX 							 = ObjectInfo.GetAttributeFloat( "offsetX", 50.0f ) * 2.0f;
		m_OffsetY 							 = ObjectInfo.GetAttributeFloat( "offsetY", -50.0f )* 2.0f;
        m_Spline							 = ObjectInfo.GetAttributeString("spline","null");
        m_Duration							 = ObjectInfo.GetAttributeFloat("duration",1f);
        m_SmoothLevel						 = ObjectInfo.GetAttributeFloat("smoothLevel",0.18f);
        m_TimeOffset						 = ObjectInfo.GetAttributeFloat("timeOffset",0f);
        m_BobSpeed							 = ObjectInfo.GetAttributeFloat("bobSpeed",1f);
        m_BobOffset							 = ObjectInfo.GetAttributeFloat("bobOffset",30f);
		
		InitDefaultValues();
	}

    /// <summary>
    /// Inits the default values.
    /// </summary>
	private void InitDefaultValues()
	{
        m_SplineObject = null;
        m_Timer = 0;
        m_bIsChasing = false;
        m_TurnTimer = 0f;
        // A random start frame keeps the wings of nearby bats out of step.
        m_AnimFrame = Random.Range(0, 100f);
		
		switch( m_Type )
		{
			case eType.bat:
            case eType.splineBat:
				m_NumAnimFrames = 8;
				m_FrameU = 0;
				m_FrameV = 0;
	            break;
		}
		
        float durationDbl = m_Duration * 2;
        // timeOffset is a fraction of one full out-and-back trip of 2 times duration; 0.5 with
        // duration 1 starts the bat at timer 1, at the far end.
        m_TimeOffset = Mathf.Clamp(m_TimeOffset, 0f, 1f);
        m_Timer = m_TimeOffset * durationDbl;
		m_BobTimer = m_Timer;
		
		m_InternalXY = new Vector2( m_StartX, m_StartY );
	}
    
	public override bool Reset( Map BaseMap )
	{
		base.Reset( BaseMap );
		InitDefaultValues();
        InitDefaultValuesPostCreate(BaseMap);
		
		return false;
	}

    /// <summary>
    /// Inits the default values post create.
    /// </summary>
    /// <param name='BaseMap'>
    /// Base map.
    /// </param>
    private void InitDefaultValuesPostCreate(Map BaseMap)
    {
        // The string "null" marks no spline. A missing spline is reported and leaves the bat with
        // no position set, so UpdateSplineBat then does nothing.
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
		
        // A plain bat that names a spline is promoted to splineBat. This needs the map, so it runs
        // in PostCreate and again on Reset.
        if (m_SplineObject != null && m_Type == eType.bat)
        {
            m_Type = eType.splineBat;
        }
		
        switch (m_Type)
        {
            case eType.bat:
    		    m_InternalXY = UpdateBatPosition();
                m_XY = m_InternalXY;
                m_XY.y += Mathf.Sin(m_BobTimer * m_BobSpeed * 4) * m_BobOffset;
                break;

            case eType.splineBat:
                // A single subtraction assumes the timer is under twice the duration; the clamped
                // timeOffset can set it up to that.
                if (m_Timer > m_Duration)
                {
                    m_Timer -= m_Duration;
                }

                float d = m_Timer / m_Duration;

                Vector2 v = m_SplineObject.GetSplinePos(d);

                // The minus 20 and plus 20 offsets line the sprite up with the spline point, the
                // same as in UpdateSplineBat.
                m_XY.x = v.x - 20;
                m_XY.y = v.y + 20;

                m_CurChaseDestX = m_XY.x;
                m_CurChaseDestY = m_XY.y;
                m_ChaseDestX = m_XY.x;
                m_ChaseDestY = m_XY.y;
				
                m_InternalXY.x = m_XY.x;
                m_InternalXY.y = m_XY.y;
                break;
        }
    }

    /// <summary>
    /// Called after creation.
    /// </summary>
    /// <param name='BaseMap'>
    /// Base map.
    /// </param>
    public override void PostCreate(Map BaseMap)
    {
        base.PostCreate(BaseMap);
        InitDefaultValuesPostCreate(BaseMap);
    }
    
	/// <summary>
	/// Updates the object.
	/// </summary>
	/// <returns>
	/// The object.
	/// </returns>
	/// <param name='BaseMap'>
	/// Base map.
	/// </param>
	/// <param name='CurPlayer'>
	/// Current player.
	/// </param>
	/// <param name='PlayerBBox'>
	/// Player bounds.
	/// </param>
	public override bool UpdateObject( Map BaseMap, Player CurPlayer, BBox PlayerBBox )
	{
		switch( m_Type )
		{
			case eType.bat:
				UpdateBat( BaseMap, CurPlayer, PlayerBBox );
				break;

            case eType.splineBat:
                UpdateSplineBat(BaseMap, CurPlayer, PlayerBBox);
                break;
		}
        
        // Every update reports the bat position to the map, whether or not it moved.
        BaseMap.AddEnemyPosition(m_XY);
        
		return false;
	}
	
	/// <summary>
	/// Updates the bat.
	/// </summary>
	/// <param name='BaseMap'>
	/// Base map.
	/// </param>
	/// <param name='CurPlayer'>
	/// Current player.
	/// </param>
	/// <param name='PlayerBBox'>
	/// Player bounds.
	/// </param>
	private void UpdateBat( Map BaseMap, Player CurPlayer, BBox PlayerBBox )
	{	
		Vector2				LastXY		= new Vector2( m_InternalXY.x, m_InternalXY.y);
		
      	float deltaTime					= 1.0f / 60.0f;
      	m_Timer							+= deltaTime;
		m_InternalXY 					= UpdateBatPosition();
		
		Vector2 DiffVec 				= m_InternalXY - LastXY;
		
		// A jump of 80 units or more, such as a wrap of the timer, is taken at once rather than
		// smoothed. A smaller step moves only smoothLevel of the way, 0.18 by default.
		if( DiffVec.magnitude < 80 )
		{
			m_InternalXY = DiffVec * m_SmoothLevel + LastXY;
		}
		
		bool bFacingRight = m_bFacingRight;
		
		// A bat with no horizontal offset faces the player; otherwise it faces its direction of
		// travel.
		if( Mathf.Abs( m_OffsetX ) < 0.1f )
		{
			if( m_XY.x < CurPlayer.GetX() )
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
			if( DiffVec.x < 0 )
			{
		    	m_bFacingRight = false;
			}
			else
			{
		    	m_bFacingRight = true;
			}
        }

		if( bFacingRight != m_bFacingRight )
		{
			// A change of facing plays frames 11, 10 and 9 over 0.3 seconds, one each 0.1 seconds.
			m_TurnTimer = 0.3f;
		}
		
		m_TurnTimer -= deltaTime;
		
		if( m_TurnTimer > 0.0f )
		{
			if( m_TurnTimer > 0.2f )
				m_OverrideAnimFrame = 11;
			else
			if( m_TurnTimer > 0.1f )
				m_OverrideAnimFrame = 10;
			else
				m_OverrideAnimFrame = 9;
		}
		else
		{
			m_TurnTimer = 0.0f;
			m_OverrideAnimFrame = -1;
		}

        m_XY                            = m_InternalXY;
        m_BobTimer += 1.0f / 60.0f;
        m_XY.y += Mathf.Sin(m_BobTimer * m_BobSpeed * 4) * m_BobOffset;
		m_AnimFrame 					+= deltaTime * 15;
		
 		// The hit box is 30 by 20, offset from m_XY, and includes the bob.
 		BBox BatBBox = new BBox( m_XY.x+3, m_XY.y-28,  30,20 );
 		
		if( PlayerBBox.IsIntersecting( BatBBox ) )
		{
      		CurPlayer.SetPlayerKilled( eKilledReason.Enemy );
		}
	}
	
	/// <summary>
	/// Updates the spline bat.
	/// </summary>
	/// <param name='BaseMap'>
	/// Base map.
	/// </param>
	/// <param name='CurPlayer'>
	/// Current player.
	/// </param>
	/// <param name='PlayerBBox'>
	/// Player bound.
	/// </param>
    private void UpdateSplineBat(Map BaseMap, Player CurPlayer, BBox PlayerBBox)
    {
        if (m_SplineObject == null)
        {
            return;
        }
        float dt = 1f / 60f;
        m_Timer += dt;
        if (m_Timer > m_Duration)
        {
            m_Timer -= m_Duration;
        }

        float f = m_Timer / m_Duration;

        Vector2 v = m_SplineObject.GetSplinePos(f);

        m_ChaseDestX = v.x - 20;
        m_ChaseDestY = v.y + 20;

        // The 0.2 margin keeps a bat facing right when it is almost still, so it does not flicker
        // between directions.
        if (m_ChaseDestX > m_CurChaseDestX - 0.2f)
        {
            m_bFacingRight = true;
        }
        else
        {
            m_bFacingRight = false;
        }

        // The displayed point is eased toward the spline point at a rate of 34 times smoothLevel,
        // about 6.1 by default.
        Helpers.DeltaTend(ref m_CurChaseDestX, m_ChaseDestX, 34f * m_SmoothLevel, dt);
        Helpers.DeltaTend(ref m_CurChaseDestY, m_ChaseDestY, 34f * m_SmoothLevel, dt);

        m_XY.x = m_CurChaseDestX;
        m_XY.y = m_CurChaseDestY;
        m_BobTimer += 1.0f / 60.0f;
        m_XY.y += Mathf.Sin(m_BobTimer * m_BobSpeed * 4) * m_BobOffset;
        m_AnimFrame += dt * 30f;

        BBox SplineBatBBox = new BBox(m_XY.x + 3, m_XY.y - 32, 34, 24);

        if (PlayerBBox.IsIntersecting(SplineBatBBox))
        {
            CurPlayer.SetPlayerKilled(eKilledReason.Enemy);
        }

    }

	/// <summary>
	/// Gets the offset.
	/// </summary>
	/// <returns>
	/// The offset.
	/// </returns>
	/// <param name='TValue'>
	/// T value.
	/// </param>
	private Vector2 GetOffset( float TValue )
	{
		return new Vector2( m_StartX + (m_OffsetX * TValue), m_StartY + (m_OffsetY * TValue) );
	}
	
    /// <summary>
    /// Updates the bat position.
    /// </summary>
    /// <returns>
    /// The bat position.
    /// </returns>
	private Vector2 UpdateBatPosition()
	{
		
		// The timer covers one cycle of 2 times duration: out from 0 to 1, then back from 1 to 0.
		// Past 2 times duration it wraps and keeps the remainder.
		float TimeCompleted	= m_Timer;
		
		if( TimeCompleted <= m_Duration )
		{
			float TValue = (TimeCompleted / m_Duration);
			TValue = EaseT( TValue, 0.4f, m_Duration );
			return GetOffset( TValue );
		}
		
		TimeCompleted -= m_Duration;
		if( TimeCompleted <= m_Duration )
		{
			float TValue = (TimeCompleted / m_Duration);
			TValue = EaseT( TValue, 0.4f, m_Duration );
			TValue = 1.0f - TValue;
			return GetOffset( TValue );
		}
		
		// The wrap writes m_Timer here, so this position call also changes the bat's state.
		m_Timer = TimeCompleted - m_Duration;
		
		float TValue1 = (m_Timer / m_Duration);
		TValue1 = EaseT( TValue1, 0.4f, m_Duration );
		
		return GetOffset( TValue1 );
	}
	
}
