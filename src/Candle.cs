/*
 * Places a candle prefab at the object's point. On high-powered devices it also adds a heat-haze
 * prefab beside the candle, wired to the scene's HeatHazeCamera. Nothing changes after Create, and
 * the other overrides only pass through to FXEmitter.
 */
using UnityEngine;

public class Candle : FXEmitter
{
	// Constructor
	public Candle()
	{
	}

	// General
	override public void Create( GameObject ObjectRoot, LevelComponentObject ObjectInfo )
	{
		base.Create( ObjectRoot, ObjectInfo );

		// Adjust it upwards a bit
		if ( m_bUsingDefaultSize )
		{
			// Only default-sized objects get the 200-unit y shift. It is applied before any
			// positioning, so both the candle and the haze use it.
			m_XY.y += 200;
		}
		
		// Create Candle
		m_GameObject = GamePrefabStore.instance.CreatePrefab( "pfbCandle", false );
		m_GameObject.transform.parent = ObjectRoot.transform;
		m_GameObject.transform.position = new Vector3( Mathf.Floor(m_XY.x), Mathf.Floor(-m_XY.y), 400 );
		
		if ( Helpers.IsHighPowered() == true )
		{
			// Create HeatHazeFX
			m_GameObjectChild = GamePrefabStore.instance.CreatePrefab( "pfbFXCandleHeatHaze", false );
			m_GameObjectChild.AddComponent( typeof( HeatHazeFXUpdater ) );
			HeatHazeFXUpdater HeatHazeFX = ( HeatHazeFXUpdater )( m_GameObjectChild.GetComponent( typeof( HeatHazeFXUpdater ) ) );
			// GameObject.Find returns null when no object is named HeatHazeCamera, and
			// GetComponent would then throw. That camera must therefore exist whenever
			// IsHighPowered is true.
			HeatHazeFX.m_HeatHazeCamera = ( Camera )GameObject.Find( "HeatHazeCamera" ).GetComponent( typeof( Camera ) );
			m_GameObjectChild.transform.parent = ObjectRoot.transform;
			// Subtracting 20 from level y before negating puts the haze 20 units higher on screen.
			// It also sits 20 units to the right and 45 further along z than the candle.
			m_GameObjectChild.transform.position = new Vector3( Mathf.Floor(m_XY.x + 20), Mathf.Floor(-(m_XY.y - 20)), 400 + 45 );
		}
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
}
