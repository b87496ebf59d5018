/*
 * Spawns an aurora particle prefab centred on the object's rectangle, rotated by m_StartAngle, and
 * sizes its three child particle systems to the rectangle's width. The other overrides only pass
 * through to FXEmitter. Placement and scaling read m_XY, m_WH and m_StartAngle, so they run after
 * base.Create.
 */
using UnityEngine;

public class Aurora : FXEmitter
{
	// Constructor
	public Aurora()
	{
	}

	// General
	override public void Create( GameObject ObjectRoot, LevelComponentObject ObjectInfo )
	{
		base.Create( ObjectRoot, ObjectInfo );

		// Create Aurora
		m_GameObject = GamePrefabStore.instance.CreatePrefab( "pfbFXAurora", false );
		m_GameObject.transform.parent = ObjectRoot.transform;
		// The rectangle's centre has its y negated to map level coordinates into world space, and
		// Mathf.Floor snaps it to whole units.
		m_GameObject.transform.position = new Vector3( Mathf.Floor(m_XY.x + m_WH.x / 2), Mathf.Floor(-(m_XY.y + m_WH.y / 2)), 470 );
		m_GameObject.transform.eulerAngles = new Vector3( 0, 0, m_StartAngle );
		SetupAuroraFX();
	}
	
	override public void Kill()
	{
		base.Kill();
	}
	
	override public void Update( Map BaseMap, Vector2 PlayerPos, bool bMapActive )
	{
		base.Update( BaseMap, PlayerPos, bMapActive );
	}

	// Extra
	override public void PostCreate( Map BaseMap )
	{
		base.PostCreate( BaseMap );
	}

	// Private	
	private void SetupAuroraFX()
	{
		// Children 0 to 2 must exist, because GetChild throws on a missing index. Only FX1 is
		// null-checked, so FX2 and FX3 must also carry a ParticleSystem.
		ParticleSystem FX1 = (ParticleSystem)m_GameObject.transform.GetChild(0).gameObject.GetComponent(typeof(ParticleSystem));
		ParticleSystem FX2 = (ParticleSystem)m_GameObject.transform.GetChild(1).gameObject.GetComponent(typeof(ParticleSystem));
		ParticleSystem FX3 = (ParticleSystem)m_GameObject.transform.GetChild(2).gameObject.GetComponent(typeof(ParticleSystem));
		
		if ( FX1 != null )
		{
			// Worked example: a 400-wide area gives an x scale of 10 and AreaSizeUnits of 0.64, so
			// the emission rates are 1.28, 0.85 and 1.70 per second.
			float AreaWidthunits = m_WH.x / 40;
			m_GameObject.transform.localScale = new Vector3( AreaWidthunits, 1, 1 );
			float AreaSizeUnits = m_WH.x / 625;
			float FX1Emission = AreaSizeUnits * 2.0f;
			float FX2Emission = AreaSizeUnits * 1.33f;
			float FX3Emission = AreaSizeUnits * 2.66f;
			FX1.emissionRate = FX1Emission;
			// Simulating two seconds before Play prewarms each system, so particles are already on
			// screen when it appears.
			FX1.Simulate( 2.0f, false, false );
			FX1.Play();
			FX2.emissionRate = FX2Emission;
			FX2.Simulate( 2.0f, false, false );
			FX2.Play();
			FX3.emissionRate = FX3Emission;
			FX3.Simulate( 2.0f, false, false );
			FX3.Play();
		}
	}	
}
