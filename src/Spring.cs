/*
 * Damped springs stepped at a fixed 1/60 s with semi-implicit Euler: the velocity is updated from
 * the force first, then the position moves by the new velocity. SlimeSpring pulls its current
 * value toward its target. Spring measures displacement from zero.
 */
using UnityEngine;

public class SlimeSpring
{
	private float m_SpringKs;
	private float m_SpringKd;
	private float m_SpringL;
	private float m_Velocity;
	private float m_Current;
	private float m_Target;
	private float m_OldTarget;

	public float Stiffness = 820.0f;
	public float Damping = 15.0f;
	public float Mass = 4.0f;
	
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

    /// <summary>
    /// Adds to the velocity rather than the position, acting as an impulse that shows up over the
    /// following Updates.
    /// </summary>
    public void AddCurrent(float Val)
    {
        m_Velocity += Val;
    }
	
	public void Update()
	{
		float x;
		float F_spring;
		float a;// acceleration
        // The step is fixed, so calling Update more or less than 60 times a second speeds up or
        // slows down the motion.
        float T = 1.0f / 60.0f;

		// Example: current 1, target 0, velocity 0 gives F = -820 and a = -205, so v is about
		// -3.42 and current is about 0.943 after one step.
		x = m_Current - m_Target;

		F_spring = (-Stiffness*x) - (Damping*m_Velocity);

		a = F_spring/Mass;
		
		m_Velocity = m_Velocity + a*T;
		m_Current = m_Current + (m_Velocity*T);
	}
	
	/// <summary>
	/// Velocity is not reset here, so a spring cleared while moving keeps moving on the next
	/// Update.
	/// </summary>
	public void Clear()
	{
		m_Current = 0.0f;
		m_Target = 0.0f;
		m_OldTarget = 0.0f;
	}
}

public class Spring
{
	private float m_SpringKs;
	private float m_SpringKd;
	private float m_SpringL;
	private float m_Velocity;
	private float m_Current;
	private float m_Target;
	private float m_OldTarget;
	
	public float Stiffness = 820.0f;
	public float Damping = 25.0f;
	public float Mass = 5.0f;
	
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
	
	public void AddCurrent(float Val)
	{
		m_Velocity += Val;
	}
	
	public void Update()
	{
		float x;
		float F_spring;
		float a;// acceleration
        float T = 1.0f / 60.0f;
			
		// The rest point is zero whatever the target is. With current 1, velocity 0 and mass 5, a
		// = -164, so current becomes about 0.954 after one step.
		x = m_Current;
		
		F_spring = (-Stiffness*x) - (Damping*m_Velocity);
		
		a = F_spring/Mass;
		
		m_Velocity = m_Velocity + a*T;
		m_Current = m_Current + (m_Velocity*T);
	}
	
	public void Clear()
	{
		m_Current = 0.0f;
		m_Target = 0.0f;
		m_OldTarget = 0.0f;
	}
}
