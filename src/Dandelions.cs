/*
 * Particle effect driven from outside: UpdateDandelionFX sets an emission rate from a speed and
 * moves the prefab to a given point, and each Update pushes the current rate into the
 * ParticleSystem and then decays it. Bursts therefore fade out unless UpdateDandelionFX keeps
 * being called.
 */
using UnityEngine;

public class Dandelions : Trigger
{
	/// <summary>
	/// Particles per second for the effect. It stays between 0 and 25 and is zeroed once it decays
	/// below 1.
	/// </summary>
	private float m_DandelionEmissionRate;
	
	public Dandelions()
	{
	}
	
	//------------------------------------------------
	// Create
	//------------------------------------------------
	
	public override void Create(GameObject ObjectRoot, LevelComponentObject ObjectInfo)
	{
		base.Create(ObjectRoot, ObjectInfo);
		
		m_DandelionEmissionRate = 0.0f;
		
		m_GameObject = GamePrefabStore.instance.CreatePrefab("pfbFXDandelions", false);
		m_GameObject.transform.parent = ObjectRoot.transform;
		
		// Starts at the box centre; the level's y is negated to give the scene position.
		m_GameObject.transform.position = new Vector3(Mathf.Floor(m_XY.x + m_WH.x * 0.5f), Mathf.Floor(-(m_XY.y + m_WH.y * 0.5f)), 400.0f);
	}
	
	//------------------------------------------------
	// Destroy
	//------------------------------------------------
	
	public override void Kill()
	{
		base.Kill();
	}
	
	//------------------------------------------------
	// Reset (for restarting at a checkpoint)
	//------------------------------------------------
	
	public override void Reset(Map BaseMap)
	{
		base.Reset(BaseMap);
	}
	
	//------------------------------------------------
	// Update
	//------------------------------------------------
	
	public override void Update(Map BaseMap, bool bMapActive)
	{
		base.Update(BaseMap, bMapActive);
		// -------
		// Update particle system
		
		ParticleSystem FX_P = m_GameObject.GetComponent(typeof(ParticleSystem)) as ParticleSystem;
		// The component is looked up every frame. If the prefab has none, the rate is still
		// decayed below.
		if (FX_P != null)
		{
			// The rate is applied before decaying, so the frame right after UpdateDandelionFX uses
			// the full value.
			FX_P.emissionRate = m_DandelionEmissionRate;
		}
		
		// Decay the values
		m_DandelionEmissionRate *= 0.98f;
		// Decays by 2% per frame: a rate of 25 falls below 1 after about 160 frames (0.98^160 ≈
		// 0.039) and then snaps to 0.
		if (m_DandelionEmissionRate < 1.0f)
		{
			m_DandelionEmissionRate = 0.0f;
		}
	}
	
	//------------------------------------------------
	// PostCreate - tidy up after everything has been created
	//------------------------------------------------
	
	public override void PostCreate(Map BaseMap)
	{
		base.PostCreate(BaseMap);
	}
	
	//------------------------------------------------
	// UpdateDandelionFX
	//------------------------------------------------
	
	public void UpdateDandelionFX(float X, float Y, float fSpeed)
	{
		// Set the dandelion emission rate
		m_DandelionEmissionRate = Mathf.Clamp(Mathf.Abs(fSpeed * 20.0f), 0.0f, 25.0f);
		
		// Move the fx to the given position
		m_GameObject.transform.position = new Vector3(X, -Y, 400.0f);
	}
}
