/*
 * A damped spring that follows a target value at a fixed 1/60 s step, with two preset constant
 * sets for a strong or a mild wobble.
 */
using UnityEngine;

public class SteerableSpring
{
	private float m_SpringKs;
	private float m_SpringKd;
	private float m_SpringL;
	private float m_Velocity;
	private float m_Current;
	private float m_Target;
	private float m_OldTarget;
	
	public float Stiffness = 200.0f;
	public float Damping = 3.0f;
    public float Mass = 3.0f;
	
	public void SetConstants(float SpringKs, float SpringKd, float SpringRestLength)
	{
		m_SpringKs = SpringKs;
		m_SpringKd = SpringKd;
		m_SpringL = SpringRestLength;
	}
	
	public void SetCurrent(float Current, bool SetTarget)
	{
		m_Current = Current;
		if(SetTarget)
		{
			m_OldTarget = m_Target = Current;
		}
	}
	
	public void SetTarget(float Target)
	{
		m_OldTarget = m_Target;
		m_Target = Target;
	}

    public float GetCurrent()
    {
        return m_Current;
    }

    public float GetTarget()
    {
        return m_Target;
    }

    public void AddCurrent(float Val)
    {
        m_Velocity += Val;
    }
	
    /// <summary>
    /// Damping ratio c/(2*sqrt(k*m)): high gives 3/(2*sqrt(600)), about 0.06, so it oscillates for
    /// a long time; low gives 28/(2*sqrt(1260)), about 0.39, so it settles within a few swings.
    /// </summary>
    public void SetHighWobble( bool bHigh )
    {
        if( bHigh )
        {
            Stiffness = 200.0f;
		    Damping = 3.0f;
            Mass = 3.0f;
        }
        else
        {
            Stiffness = 180.0f;
            Damping = 28.0f;
            Mass = 7.0f;
        }
    }


    public void Update()
	{
        // Runs exactly once, so each call is a single 1/60 s step.
        for(int i=0; i<1; i++)
        {
		    float x;
		    float F_spring;
		    float a;// acceleration
            float T =  1.0f/60.0f;

		    // Displacement from the target, so after SetTarget(5) from rest at 0 the first step
		    // moves current to about 0.28 with the high constants.
		    x = m_Current - m_Target;

		    F_spring = (-Stiffness*x) - (Damping*m_Velocity);

		    a = F_spring/Mass;
    		
		    m_Velocity = m_Velocity + a*T;
		    m_Current = m_Current + (m_Velocity*T);
        }
	}
	
	public void Clear()
	{
		m_Current = 0.0f;
		m_Target = 0.0f;
		m_OldTarget = 0.0f;
	}
}
