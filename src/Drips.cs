/*
 * Emits water drips from the undersides of solid tiles inside the object's area. Each drip falls
 * until it reaches ground or water, then plays a splash animation and sound. PostCreate scans the
 * tile map for ceiling spots, pairs each one with a landing point, and builds a fixed pool of
 * hidden drip objects sized from the frequency attribute. Update may activate one free drip when
 * the player is near, then steps each active drip through three phases: forming (negative timer),
 * falling (timer zero) and splashing (positive timer).
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Drips : FXEmitter
{
	/// <summary>
	/// One pooled drip. m_LastFrameSet stores the last frame shown, so the sprite rectangle is only
	/// reset when the frame changes.
	/// </summary>
	public class Drip
	{
		public bool m_bActive;
		public int m_DripPosIndex;
		public float m_Timer;
		public float m_YOffset;
		public float m_YAccel;
		public GameObject m_GameObject;
		public SimpleSprite m_RenderSprite;
		public int m_LastFrameSet = -1;
	}

	/// <summary>
	/// Read from the "frequency" attribute, default 3. It sets both the chance of a spawn on each
	/// update and the pool size.
	/// </summary>
	private float m_DripFrequency;
	List<Drip> m_Drips = new List<Drip>();
	List<Vector2> m_DripSrcPos = new List<Vector2>();
	/// <summary>
	/// Runs parallel to m_DripSrcPos, so both lists share indices. The x component is a water flag
	/// (1 for water, 0 for ground), not a position; y is the landing height.
	/// </summary>
	List<Vector2> m_DripDstPos = new List<Vector2>();
	
	public Drips()
	{
	}

	override public void Create( GameObject ObjectRoot, LevelComponentObject ObjectInfo )
	{
		base.Create( ObjectRoot, ObjectInfo );
		m_Drips.Clear();
		m_DripFrequency = ObjectInfo.GetAttributeFloat( "frequency", 3.0f );
	}
	
	override public void Kill()
	{
		base.Kill();
		// Pooled drips are destroyed here. Nulling each reference lets a repeated Kill skip them.
		foreach ( Drip TheDrip in m_Drips )
		{
			if ( TheDrip.m_GameObject != null )
			{
				GameObject.Destroy( TheDrip.m_GameObject );
				TheDrip.m_GameObject = null;
			}
		}
	}

	override public void Update( Map BaseMap, Vector2 PlayerPos, bool bMapActive )
	{
		base.Update( BaseMap, PlayerPos, bMapActive );
		float DeltaTime = 1.0f / 60.0f;
		
		// Drip
		if ( m_DripSrcPos.Count > 0 && UnityEngine.Random.Range(0.0f, 60.0f) < m_DripFrequency )
		{
			float Dist = Helpers.Vector2DistanceSqr( PlayerPos, m_XY );
			// The squared distance is compared with 950 squared, so no square root is needed. When
			// every pool entry is busy, the spawn chance is simply lost.
			if ( Dist < 950 * 950 )
			{
				foreach ( Drip TheDrip in m_Drips )
				{
					if ( !TheDrip.m_bActive )
					{
						TheDrip.m_bActive = true;
						// A timer of -2 starts the forming phase. It climbs by 4 per second, so
						// forming lasts half a second.
						TheDrip.m_Timer = -2.0f;
						TheDrip.m_YOffset = 0;
						TheDrip.m_YAccel = 0;
						TheDrip.m_DripPosIndex = UnityEngine.Random.Range( 0, m_DripSrcPos.Count );
	
						TheDrip.m_GameObject.SetActive( true );
						Vector2 Pos = m_DripSrcPos[TheDrip.m_DripPosIndex];
						TheDrip.m_GameObject.transform.position = new Vector3( Pos.x, -Pos.y, 400 );
						break;
					}
				}
			}
		}

		// Update
		foreach ( Drip TheDrip in m_Drips )
		{
			if ( TheDrip.m_bActive )
			{
				int CurrentFrame = 0;
				if ( TheDrip.m_Timer < 0 )
				{
					// While the timer is between -2 and 0, (timer + 2) * 1.5 shows frames 0 to 2.
					// Once the timer is clamped to 0, the drip falls from the next update.
					CurrentFrame = (int)(( TheDrip.m_Timer + 2.0f ) * 1.5f);
					TheDrip.m_Timer += DeltaTime * 4.0f;
					if ( TheDrip.m_Timer > 0 )
					{
						TheDrip.m_Timer = 0;
					}
				}
				else if ( TheDrip.m_Timer > 0 )
				{
					// The splash timer gains 3 per second, so the frame advances about 14 times a
					// second from 4, capped at 11. The drip hides once the timer passes 1.5, about
					// half a second after landing.
					CurrentFrame = 4 + (int)(( TheDrip.m_Timer ) * 4.66f);
					if ( CurrentFrame > 11 )
					{
						CurrentFrame = 11;
					}

					if ( TheDrip.m_Timer > 1.5f )
					{
						TheDrip.m_bActive = false;
						TheDrip.m_GameObject.SetActive( false );
					}
					TheDrip.m_Timer += DeltaTime * 3.0f;
					// Over water, the splash is re-placed each update using WaterSurface's height
					// at the drip's x, so it follows the surface.
					if ( m_DripDstPos[TheDrip.m_DripPosIndex].x > 0 )
					{
						Vector2 SrcPos = m_DripSrcPos[TheDrip.m_DripPosIndex];
						float Height = WaterSurface.instance.GetWorldHeight( SrcPos.x );
						TheDrip.m_GameObject.transform.position = new Vector3( SrcPos.x, -(m_DripDstPos[TheDrip.m_DripPosIndex].y - 40 - Height), 400 );
					}
				}
				else
				{
					CurrentFrame = 3;
					Vector2 Pos = m_DripSrcPos[TheDrip.m_DripPosIndex];
					// Speed grows by 0.25 per update, starting at 0, and hits the 10-unit cap
					// after 40 updates.
					TheDrip.m_YOffset += TheDrip.m_YAccel;
					TheDrip.m_YAccel += 0.25f;
					if ( TheDrip.m_YAccel > 10.0f )
					{
						TheDrip.m_YAccel = 10.0f;
					}

					TheDrip.m_GameObject.transform.position = new Vector3( Pos.x, -(Pos.y + TheDrip.m_YOffset), 400 );
					
					if ( m_DripDstPos[TheDrip.m_DripPosIndex].x > 0 )
					{
						float Height = WaterSurface.instance.GetWorldHeight( Pos.x );
						// Water landings add the current surface height to the drip's y before
						// comparing. The drip counts as landed within 10 units of the stored
						// landing y.
						if ( Pos.y + TheDrip.m_YOffset + Height > m_DripDstPos[TheDrip.m_DripPosIndex].y - 10  )
						{
							TheDrip.m_GameObject.transform.position = new Vector3( Pos.x, -(m_DripDstPos[TheDrip.m_DripPosIndex].y - 40), 400 );
							// Setting the timer to 0.01 rather than 0 moves the drip into the
							// splash phase on the next update.
							TheDrip.m_Timer = 0.01f;
							float sDist = Helpers.Vector2DistanceSqr( PlayerPos, new Vector2( Pos.x, Pos.y + TheDrip.m_YOffset ) );
							// Volume falls linearly to zero at 300 units, so 150 units away gives
							// 0.5. Sounds quieter than 0.01 are skipped.
							float Vol = 1.0f - Mathf.Clamp( Mathf.Sqrt( sDist ), 0, 300 ) / 300;
							if ( Vol > 0.01f )
							{
								SoundFXManager.instance.PlaySound( "WaterDrip", Vol, true );
							}
							WaterSurface.instance.Splash( Pos.x, -3.5f );
						}
					}
					else if ( Pos.y + TheDrip.m_YOffset > m_DripDstPos[TheDrip.m_DripPosIndex].y - 10  )
					{
						TheDrip.m_GameObject.transform.position = new Vector3( Pos.x, -(m_DripDstPos[TheDrip.m_DripPosIndex].y - 40), 400 );
						TheDrip.m_Timer = 0.01f;
						float sDist = Helpers.Vector2DistanceSqr( PlayerPos, new Vector2( Pos.x, Pos.y + TheDrip.m_YOffset ) );
						float Vol = 1.0f - Mathf.Clamp( Mathf.Sqrt( sDist ), 0, 300 ) / 300;
						if ( Vol > 0.01f )
						{
							SoundFXManager.instance.PlaySound( "WaterDripGround", Vol, true );
						}
					}
				}
				
				if ( TheDrip.m_LastFrameSet != CurrentFrame )
				{
					TheDrip.m_LastFrameSet = CurrentFrame;
					TheDrip.m_RenderSprite.SetLowerLeftPixelAndDimensions( CurrentFrame * 20, 19, 20, 20 );
				}
			}
		}
	}

	override public void PostCreate( Map BaseMap )
	{
		base.PostCreate( BaseMap );

		// Drips
		SetupDripsFX( BaseMap );
	}

	// Private	
	private void SetupDripsFX( Map BaseMap )
	{
		m_DripSrcPos.Clear();
		m_DripDstPos.Clear();
		
		for ( float AreaPosy = m_XY.y; AreaPosy < m_XY.y + m_WH.y; AreaPosy += 40 )
		{
			for ( float AreaPosx = m_XY.x; AreaPosx < m_XY.x + m_WH.x; AreaPosx += 40 )
			{
				// The scan steps over the area in 40-unit cells. A solid foreground tile with an
				// empty tile directly below it marks a ceiling underside.
				if ( BaseMap.GetTile( AreaPosx, AreaPosy + 1, eCollisionLayer.Foreground, false ) != 0 )
				{
					if ( BaseMap.GetTile( AreaPosx, AreaPosy + 40 + 1, eCollisionLayer.Foreground, false ) == 0 )
					{
						// Each ceiling tile gets four sources, each jittered within its own band
						// across the 40-unit width. All of them sit at the cell's lower edge,
						// AreaPosy + 40.
						AddDripCandidate( BaseMap, AreaPosx + UnityEngine.Random.Range(3.0f, 8.0f), AreaPosy + 40 );
						AddDripCandidate( BaseMap, AreaPosx + UnityEngine.Random.Range(13.0f, 17.0f), AreaPosy + 40 );
						AddDripCandidate( BaseMap, AreaPosx + UnityEngine.Random.Range(23.0f, 28.0f), AreaPosy + 40 );
						AddDripCandidate( BaseMap, AreaPosx + UnityEngine.Random.Range(33.0f, 37.0f), AreaPosy + 40 );
					}
				}
			}
		}
		
		// Number of drips based on drip frequency
		int NumEmitters = (int)( m_DripFrequency );
		if ( NumEmitters <= 0 )
		{
			NumEmitters = 1;
		}
		
		for ( int Count = 0; Count < NumEmitters; Count++ )
		{
			Drip TheDrip = new Drip();
			TheDrip.m_bActive = false;

			TheDrip.m_GameObject = GamePrefabStore.instance.CreatePrefab( "pfbDrip", false );
			TheDrip.m_GameObject.transform.parent = m_ObjectRoot.transform;
			TheDrip.m_RenderSprite = ( SimpleSprite )( TheDrip.m_GameObject.GetComponent( typeof( SimpleSprite ) ) );
			TheDrip.m_GameObject.SetActive( false );

			m_Drips.Add( TheDrip );
		}
	}
	
	private void AddDripCandidate( Map BaseMap, float a_X, float a_Y )
	{
		float TopY = -1;
		// Searches up to 39 units upward for a solid foreground point and sets TopY just below it.
		// If nothing is found, TopY stays -1 and the candidate is dropped.
		for ( float SearchY = 0; SearchY > -40; SearchY -= 1 )
		{
			if ( ( BaseMap.GetPoint( null, a_X, a_Y + SearchY, eCollisionLayer.Foreground ) & ( 1 << (int)eCollisionLayer.Foreground ) ) > 0 )
			{
				TopY = a_Y + SearchY + 1;
				break;
			}
		}
		
		if ( TopY > 0 )
		{
			float BottomY = -1;
			bool bIsWater = false;
			// Searches up to 600 units down for ground or water. At each 40-unit boundary where
			// both the foreground and water tiles are empty, it jumps ahead a whole cell.
			for ( float SearchY = 0; SearchY < 600; SearchY += 1 )
			{
				if ( ( (int)( SearchY % 40) == 0 ) && ( BaseMap.GetTile( a_X, a_Y + SearchY, eCollisionLayer.Foreground, false) == 0 ) && ( BaseMap.GetTile( a_X, a_Y + SearchY, eCollisionLayer.Water, false) == 0 ) )
				{
					SearchY += 40;	// There is no point searching this "tile" that is empty
				}
				else
				{
				
					if ( ( BaseMap.GetPoint( null, a_X, a_Y + SearchY, eCollisionLayer.Foreground ) & ( 1 << (int)eCollisionLayer.Foreground ) ) > 0 )
					{
						BottomY = a_Y + SearchY - 1;
						// If GetPoint's lowest bit is set 3 units to either side, the landing
						// point moves 4 units further down.
						if ( ( BaseMap.GetPoint( null, a_X - 3, a_Y + SearchY, eCollisionLayer.Foreground ) & 1 ) > 0 )
						{
							BottomY += 4;
						}
						else if ( ( BaseMap.GetPoint( null, a_X + 3, a_Y + SearchY, eCollisionLayer.Foreground ) & 1 ) > 0 )
						{
							BottomY += 4;
						}
						bIsWater = false;
						break;
					}
					else if ( ( BaseMap.GetPoint( null, a_X, a_Y + SearchY, eCollisionLayer.Water ) & ( 1 << (int)eCollisionLayer.Water ) ) > 0 )
					{
						BottomY = a_Y + SearchY - 1;
						bIsWater = true;
						break;
					}
				}
			}
			
			// A candidate is kept only when both ends were found. Both lists gain an entry
			// together, which keeps their indices aligned.
			if ( BottomY > 0 )
			{
				m_DripSrcPos.Add( new Vector2( a_X, TopY ) );
				m_DripDstPos.Add( new Vector2( bIsWater ? 1 : 0, BottomY ) );
			}
		}
	}
}
