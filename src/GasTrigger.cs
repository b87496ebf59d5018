/*
 * Gas area trigger that fills its box with a particle effect. Create spawns the gas prefab at the
 * box centre, then SetupGasFX stretches it to the box, sets an emission rate proportional to the
 * area (lowered on devices that are not high powered) and starts it playing.
 */
using UnityEngine;
public class GasTrigger : Trigger
{
	public GasTrigger()
	{
	}
	
	//------------------------------------------------
	// Create
	//------------------------------------------------
	
	public override void Create(GameObject ObjectRoot, LevelComponentObject ObjectInfo)
	{
		base.Create(ObjectRoot, ObjectInfo);
		
		m_GameObject = GamePrefabStore.instance.CreatePrefab("pfbFXGas", false);
		m_GameObject.transform.parent = ObjectRoot.transform;
		
		m_GameObject.transform.position = new Vector3(Mathf.Floor(m_XY.x + m_WH.x * 0.5f), Mathf.Floor(-(m_XY.y + m_WH.y * 0.5f)), 400.0f);
		
		// This must come after the prefab is created, because SetupGasFX reads the ParticleSystem
		// from m_GameObject.
		SetupGasFX();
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
	}
	
	//------------------------------------------------
	// PostCreate - tidy up after everything has been created
	//------------------------------------------------
	
	public override void PostCreate(Map BaseMap)
	{
		base.PostCreate(BaseMap);
	}
	
	//------------------------------------------------
	// SetupGasFX
	//------------------------------------------------
	
	private void SetupGasFX()
	{
		// Reduce the emission on low power devices
		
		float EmissionMod = 1.0f;
		
		if (Helpers.IsHighPowered() == false)
		{
			EmissionMod = 0.75f;
		}
		
		ParticleSystem GAS_P = m_GameObject.GetComponent(typeof(ParticleSystem)) as ParticleSystem;
		if (GAS_P != null)
		{
			// The prefab is scaled in 40-unit cells, so a 160 by 80 box gives a scale of 4 by 2.
			float GridMultiplierX = m_WH.x / 40.0f;
			float GridMultiplierY = m_WH.y / 40.0f;
			
			m_GameObject.transform.localScale = new Vector3(GridMultiplierX, GridMultiplierY, 1.0f);
			
			// Emission rate depends on the area covered
			
			float AreaUnits = m_WH.x * m_WH.y;
			
			// Rate = area / 145600 * 8; e.g. a 160 by 80 box gives 12800 / 145600 * 8 ≈ 0.70 per
			// second, or ≈ 0.53 after the 0.75 low-power factor.
			float EmissionRate = AreaUnits / (40 * 40 * 91);
			
			EmissionRate *= 8.0f;
			
			GAS_P.emissionRate = EmissionRate * EmissionMod;
			
			// The effect is started only after scale and rate are set.
			GAS_P.Play();
		}
	}
}
