/*
 * Spawns a lava-ember particle prefab below the object's rectangle. On high-powered devices it
 * also adds a heat-haze particle prefab near the rectangle's top, wired to the HeatHazeCamera.
 * Both emission rates scale with the rectangle's area. When the object has a parent component,
 * Update recomputes m_XY from the parent's position plus the stored offset and moves both prefabs
 * to follow it. In that case the embers simulate in world space, so particles already emitted are
 * not dragged along.
 */
using UnityEngine;

public class Embers : FXEmitter
{
	// Constructor
	public Embers()
	{
	}

	// General
	override public void Create( GameObject ObjectRoot, LevelComponentObject ObjectInfo )
	{
		base.Create( ObjectRoot, ObjectInfo );

		// Create Embers
		m_GameObject = GamePrefabStore.instance.CreatePrefab( "pfbFXLavaEmbers", false );
		m_GameObject.transform.parent = ObjectRoot.transform;
		// The embers sit half a width right of the rectangle's left edge and one and a half
		// heights below its top. A 200 by 100 area at (0,0) puts them at world (100, -150).
		m_GameObject.transform.position = new Vector3( Mathf.Floor(m_XY.x + m_WH.x / 2), Mathf.Floor(-(m_XY.y + m_WH.y * 1.5f)), 400 + 40 );
		
		SetupEmbersFX();

		if ( Helpers.IsHighPowered() == true )
		{
			// Create HeatHazeFX
			m_GameObjectChild = GamePrefabStore.instance.CreatePrefab( "pfbFXHeatHaze", false );
			m_GameObjectChild.AddComponent( typeof( HeatHazeFXUpdater ) );
			HeatHazeFXUpdater HeatHazeFX = ( HeatHazeFXUpdater )( m_GameObjectChild.GetComponent( typeof( HeatHazeFXUpdater ) ) );
			HeatHazeFX.m_HeatHazeCamera = ( Camera )GameObject.Find( "HeatHazeCamera" ).GetComponent( typeof( Camera ) );
			m_GameObjectChild.transform.parent = ObjectRoot.transform;
			// The haze sits 15 units below the top edge and 45 further along z than the embers.
			m_GameObjectChild.transform.position = new Vector3( Mathf.Floor(m_XY.x + m_WH.x / 2), Mathf.Floor(-(m_XY.y + 15)), 400 + 85 ); 

			SetupHeatHazeFX();
		}
	}
	
	override public void Kill()
	{
		base.Kill();
	}
	
	override public void Update( Map BaseMap, Vector2 PlayerPos, bool bMapActive )
	{
		base.Update( BaseMap, PlayerPos, bMapActive );

		if ( m_ParentComponentObject != null )
		{
			// Recomputed every frame before either prefab moves. The placement formulas match
			// Create, so attached and unattached objects line up the same way.
			m_XY = m_ParentComponentOffset + m_ParentComponentObject.GetPosition();

			if ( m_GameObject != null )
			{
				m_GameObject.transform.position = new Vector3( Mathf.Floor(m_XY.x + m_WH.x / 2), Mathf.Floor(-(m_XY.y + m_WH.y * 1.5f)), 400 + 40 );
			}

			if ( m_GameObjectChild != null )
			{
				m_GameObjectChild.transform.position = new Vector3( Mathf.Floor(m_XY.x + m_WH.x / 2), Mathf.Floor(-(m_XY.y + 15)), 400 + 85 ); 
			}
		}		
	}

	// Extra
	override public void PostCreate( Map BaseMap )
	{
		base.PostCreate( BaseMap );
	}

	// Private	
	private void SetupHeatHazeFX()
	{
		ParticleSystem FX1 = (ParticleSystem)m_GameObjectChild.GetComponent(typeof(ParticleSystem));

		if ( FX1 != null )
		{
			float AreaWidthunits = m_WH.x / 40;
			float AreaHeightunits = 1;
			m_GameObjectChild.transform.localScale = new Vector3( AreaWidthunits, AreaHeightunits, 1 );
			// Both rates count area in 80-unit squares. A 200 by 100 area is 3.125 squares, giving
			// 46.9 haze particles per second against 6.25 embers.
			float AreaSizeUnits = ( m_WH.x * m_WH.y ) / ( 80 * 80 );
			float FX1Emission = AreaSizeUnits * 15;
			FX1.emissionRate = FX1Emission;
			FX1.Play();
			m_GameObjectChild.transform.eulerAngles = new Vector3( 0, 0, 0 );
		}
	}

	private void SetupEmbersFX()
	{
		ParticleSystem FX1 = (ParticleSystem)m_GameObject.GetComponent(typeof(ParticleSystem));

		if ( FX1 != null )
		{
			float AreaWidthunits = m_WH.x / 40;
			float AreaHeightunits = 1;
			m_GameObject.transform.localScale = new Vector3( AreaWidthunits, AreaHeightunits, 1 );
			float AreaSizeUnits = ( m_WH.x * m_WH.y ) / ( 80 * 80 );
			float FX1Emission = AreaSizeUnits * 2;
			FX1.emissionRate = FX1Emission;
			FX1.Play();
			m_GameObject.transform.eulerAngles = new Vector3( -90, 0, 0 );

			// Any value other than the string "null" marks an attached object. World space then
			// leaves each ember where it was emitted while the host moves.
			if ( m_ParentComponent != "null" )
			{
				FX1.simulationSpace = ParticleSystemSimulationSpace.World;
			}
		}
	}
}
