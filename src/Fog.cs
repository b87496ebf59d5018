/*
 * Spawns a fog particle prefab centred on the object's rectangle and scaled to its size in 40-unit
 * tiles. The emission rate is proportional to the area. Unlike the dust emitter, the fog starts
 * playing without prewarming.
 */
using UnityEngine;

public class Fog : FXEmitter
{
	// Constructor
	public Fog()
	{
	}

	// General
	override public void Create( GameObject ObjectRoot, LevelComponentObject ObjectInfo )
	{
		base.Create( ObjectRoot, ObjectInfo );

		// Create Fog
		m_GameObject = GamePrefabStore.instance.CreatePrefab( "pfbFXFog", false );
		m_GameObject.transform.parent = ObjectRoot.transform;
		m_GameObject.transform.position = new Vector3( Mathf.Floor(m_XY.x + m_WH.x / 2), Mathf.Floor(-(m_XY.y + m_WH.y / 2)), 400 );
		SetupFogFX();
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
	private void SetupFogFX()
	{
		ParticleSystem FX1 = (ParticleSystem)m_GameObject.GetComponent(typeof(ParticleSystem));

		if ( FX1 != null )
		{
			float AreaWidthunits = m_WH.x / 40;
			float AreaHeightunits = m_WH.y / 40;
			m_GameObject.transform.localScale = new Vector3( AreaWidthunits, AreaHeightunits, 1 );
			// This uses the same area measure as dust, but at 8 particles per second per 91 tiles.
			// A 400 by 200 area, which is 50 tiles, emits about 4.4 per second.
			float AreaSizeUnits = ( m_WH.x * m_WH.y ) / ( 40 * 40 * 91 );
			float FX1Emission = AreaSizeUnits * 8;
			FX1.emissionRate = FX1Emission;
			FX1.Play();
		}
	}	
}
