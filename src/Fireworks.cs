/*
 * Launches a randomly coloured firework prefab near the player at intervals, but only while the
 * player is inside the object's rectangle. The countdown starts between 0.5 and 1.5 seconds. Each
 * time it expires it resets to between 0.7 and 1.7 seconds, whether or not a firework spawns. The
 * fireworks it creates are neither parented nor tracked here.
 */
using UnityEngine;
using System;

public class Fireworks : FXEmitter
{
	protected float m_FireworksTimer;
	
	// Constructor
	public Fireworks()
	{
	}

	// General
	override public void Create( GameObject ObjectRoot, LevelComponentObject ObjectInfo )
	{
		base.Create( ObjectRoot, ObjectInfo );
		m_FireworksTimer = UnityEngine.Random.Range( 0.5f, 1.5f );
	}
	
	override public void Kill()
	{
		base.Kill();
	}
	
	override public void Update( Map BaseMap, Vector2 PlayerPos, bool bMapActive )
	{
		base.Update( BaseMap, PlayerPos, bMapActive );

		float DeltaTime = 1.0f / 60.0f;

		// Firework
		m_FireworksTimer -= DeltaTime;
		if ( m_FireworksTimer < 0 )
		{
			m_FireworksTimer = UnityEngine.Random.Range( 0.7f, 1.7f );

			// The left, right and top bounds are exclusive, while the bottom edge is inclusive.
			if ( PlayerPos.x > m_XY.x && PlayerPos.x < m_XY.x + m_WH.x &&
				 PlayerPos.y > m_XY.y && PlayerPos.y <= m_XY.y + m_WH.y )
			{

				GameObject FireworksPrefab = null;
				int NumColours = 3;
				// The integer overload of Random.Range excludes its upper bound, so Select is 0, 1
				// or 2, one per prefab.
				int Select = UnityEngine.Random.Range( 0, NumColours );
				switch ( Select )
				{
				case 0:
					FireworksPrefab = GamePrefabStore.instance.CreatePrefab( "pfbFireworkYellow", false );
					break;
				case 1:
					FireworksPrefab = GamePrefabStore.instance.CreatePrefab( "pfbFireworkGreen", false );
					break;
				case 2:
					FireworksPrefab = GamePrefabStore.instance.CreatePrefab( "pfbFireworkRed", false );
					break;
				}
					
				// The horizontal spread reaches 350 units either side of the player and is not
				// clamped to the rectangle. The height is 20 to 80 units above the rectangle's
				// bottom edge.
				float OffsetX = PlayerPos.x + UnityEngine.Random.Range( -350.0f, 350.0f );
				float OffsetY = UnityEngine.Random.Range( 0.0f, 60 ) + 20;
				FireworksPrefab.transform.position = new Vector3( Mathf.Floor(OffsetX), Mathf.Floor(-( m_XY.y + m_WH.y - OffsetY )), 400 + 40 );
				FireworksPrefab.transform.eulerAngles = new Vector3( -90, 0, 0 );
			}
		}
	}

	// Extra
	override public void PostCreate( Map BaseMap )
	{
		base.PostCreate( BaseMap );
	}
}
