/*
 * Spawns a dust particle prefab centred on the object's rectangle and rotated with it. It scales
 * the particle system to the area, derives the emission rate from that area and prewarms it. The
 * other overrides only pass through to FXEmitter.
 */
using UnityEngine;

public class Dust : FXEmitter
{
	// Constructor
	public Dust()
	{
	}

	// General
	override public void Create( GameObject ObjectRoot, LevelComponentObject ObjectInfo )
	{
		base.Create( ObjectRoot, ObjectInfo );

		// Create Dust
		m_GameObject = GamePrefabStore.instance.CreatePrefab( "pfbFXDust", false );
		m_GameObject.transform.parent = ObjectRoot.transform;
		m_GameObject.transform.position = new Vector3( Mathf.Floor(m_XY.x + m_WH.x / 2), Mathf.Floor(-(m_XY.y + m_WH.y / 2)), 400 );
		m_GameObject.transform.eulerAngles = new Vector3( 0, 0, m_StartAngle );
		SetupDustFX();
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
	private void SetupDustFX()
	{
		ParticleSystem FX1 = (ParticleSystem)m_GameObject.GetComponent(typeof(ParticleSystem));

		if ( FX1 != null )
		{
			float AreaWidthunits = m_WH.x / 40;
			float AreaHeightunits = m_WH.y / 40;
			// Scale is measured in 40-unit tiles, so a 400 by 200 area gives a scale of 10 by 5.
			m_GameObject.transform.localScale = new Vector3( AreaWidthunits, AreaHeightunits, 1 );
			// Emission is 34 particles per second for every 91 tiles of area. A 400 by 200 area is
			// 50 tiles, about 0.55 area units, giving 18.7 per second.
			float AreaSizeUnits = ( m_WH.x * m_WH.y ) / ( 40 * 40 * 91 );
			float FX1Emission = AreaSizeUnits * 34;
			FX1.emissionRate = FX1Emission;
			// Two seconds of simulation before Play mean the dust is already spread out when first
			// shown.
			FX1.Simulate( 2.0f, false, false );
			FX1.Play();
		}
	}
}
