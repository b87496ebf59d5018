/*
 * Drives a lava blob that waits at its start point, leaps straight up, and falls back under a
 * fixed per-frame gravity, killing the player on contact. m_CurrentDelay doubles as the state:
 * zero or above means waiting and counting down, negative means airborne until the blob reaches
 * m_StartY again and the delay restarts. Once less than 1.2 s of a wait remains, a LavaWarningFX
 * particle prefab is spawned over the start point, but not before the first leap.
 */
using UnityEngine;

/////////////////////////////////////////////////////////////////////////////////
// Class Declarations
/////////////////////////////////////////////////////////////////////////////////
public class LavaBlob : Enemy
{
	///////////////////////////////////////////////
	// Data
	///////////////////////////////////////////////

	protected float m_Delay;
	/// <summary>
	/// Sets the leap: launch speed grows with its square root.
	/// </summary>
	protected float m_Height;

	protected float m_CurrentDelay;
	protected float m_BlobYVel;

	/// <summary>
	/// Shortens only the first wait; later waits use the full m_Delay.
	/// </summary>
	protected float m_TimeOffset;
	/// <summary>
	/// True suppresses the warning; each landing clears it so the next wait can show one.
	/// </summary>
	protected bool m_bWarningStarted;

	///////////////////////////////////////////////
	// Functions
	///////////////////////////////////////////////	
	
	/////////////////////////////////////////////
	public override void Create( GameObject ObjectRoot, LevelComponentObject ObjectInfo, string pfbName )
	{
		base.Create( ObjectRoot, ObjectInfo, pfbName );
		
		m_Delay = ObjectInfo.GetAttributeFloat( "delay", 0.5f );
		m_Height = ObjectInfo.GetAttributeFloat( "height", 60.0f );
		m_TimeOffset = ObjectInfo.GetAttributeFloat( "timeOffset", 0.0f );
		
		m_RenderSprite.anchor = SpriteRoot.ANCHOR_METHOD.MIDDLE_CENTER;
		
		// Shifts the start by 20 and -20 to suit the middle-centre anchor, before
		// InitDefaultValues uses it.
		m_StartX += 20;
		m_StartY -= 20;

		InitDefaultValues();
	}
	
	/////////////////////////////////////////////
	private void InitDefaultValues()
	{
		m_NumAnimFrames = 8;
		m_FrameU = 0;
		m_FrameV = 0;

		// Starting true means the first leap comes with no warning effect.
		m_bWarningStarted = true;

		// E.g. delay 0.5 and offset 0.2 give a first wait of 0.3 s; an offset larger than the
		// delay clamps to 0, which launches on the next update.
		m_CurrentDelay = m_Delay - m_TimeOffset;

		if( m_CurrentDelay < 0 )
		{
			m_CurrentDelay = 0;
		}

		m_BlobYVel = 0.0f;
	}
	
	/////////////////////////////////////////////
	public override bool Reset( Map BaseMap )
	{
		base.Reset( BaseMap );
												
		InitDefaultValues();
		
		return false;
	}
	
	/////////////////////////////////////////////
	public override bool UpdateObject( Map BaseMap, Player CurPlayer, BBox PlayerBBox )
	{
		UpdateLavaBlob( BaseMap, CurPlayer, PlayerBBox );
		
		return false;
	}
	
	/////////////////////////////////////////////
	private void UpdateLavaBlob( Map BaseMap, Player CurPlayer, BBox PlayerBBox )
	{
		float dt = 1.0f / 60.0f;
        
		m_AnimFrame += dt * 1.5f * 9.0f;

		float StartX = m_XY.x;
		float StartY = m_XY.y;

		if( m_CurrentDelay < 0.0f )
		{
			StartY += m_BlobYVel;

			float LastBlobYVel = m_BlobYVel;
			// Gravity: velocity grows by 0.45 units per frame each frame.
			m_BlobYVel += 0.45f;

			//Transition point to catch the blob before it poofs again. 14 is offset
			if( LastBlobYVel < 0 && m_BlobYVel >= 0 )
			{
				// At the apex, where velocity turns from negative to non-negative, the blob is
				// moved 14 units up.
				StartY -= 14;
			}
			
			m_OverrideAnimFrame = -1;

			//Catch between animations
			if( m_BlobYVel < 0.0f )
			{
				//Rotate up
				m_RenderSprite.gameObject.transform.eulerAngles = new Vector3( 0, 0, 180 + 90 );

				// Splashes only while moving faster than 7.5 units per frame, at x+5, with
				// strength 0.4 when rising and -0.4 when falling.
				if( Mathf.Abs( m_BlobYVel ) > 7.5f )
				{
					WaterSurface.instance.Splash( m_XY.x + 5, 0.4f );
				}
			}
			else if( m_BlobYVel >= 0.0f )
            {
				//Rotate down
				m_RenderSprite.gameObject.transform.eulerAngles = new Vector3( 0, 0, 90 );

				if( Mathf.Abs( m_BlobYVel ) > 7.5f )
				{
					WaterSurface.instance.Splash( m_XY.x + 5, -0.4f );
				}
			}

			if( Mathf.Abs( m_BlobYVel ) < 2.5f )
			{
			    // Near the apex, below 2.5 units per frame, frame 8 is forced.
			    m_OverrideAnimFrame = 8;
			}

            // Reaching or passing m_StartY ends the leap: snap back, restart the full delay and
            // re-arm the warning.
            if (StartY >= m_StartY)
            {
                StartX = m_StartX;
                StartY = m_StartY;

                m_CurrentDelay = m_Delay;
                m_BlobYVel = 0.0f;

				m_bWarningStarted = false;
            }
        }
        else
        {
            m_CurrentDelay -= dt;
			
			if( m_CurrentDelay < 0.0f )
			{
				// A negative delay marks the blob airborne for the next update.
				m_CurrentDelay = -dt;

				// Launch speed is -sqrt(0.2025 × height) × 2.83 units per frame; the default
				// height 60 gives about -9.86.
				m_BlobYVel = 0.2025f * m_Height;
				m_BlobYVel = -Mathf.Sqrt( m_BlobYVel ) * 2.83f;
			}
			else if( m_CurrentDelay < 1.2f && !m_bWarningStarted )
			{
				m_bWarningStarted = true;
				
				GameObject warningObject = GamePrefabStore.instance.CreatePrefab( "LavaWarningFX" );
				
				// The warning sits 40 units above the start; y is negated for world space and z
				// set to 400.
				Vector3 position = new Vector3( m_StartX, m_StartY - 40.0f, 0.0f );
				position.y = -position.y;
				position.z = 400.0f;
				warningObject.transform.position = position;
				
				ParticleSystem warningSystem = warningObject.GetComponent( typeof( ParticleSystem ) ) as ParticleSystem;
				
				if( warningSystem != null )
				{
					warningSystem.Play();
				}
			}
        }

		//Now modify enemy position
		m_XY.x = StartX;
		m_XY.y = StartY;

		{
			// The hit box is 18 × 18 and centred on x, above the blob's point while rising and
			// below it otherwise.
			if( m_BlobYVel < 0 )
			{
				//Raising blob
				BBox HiddenCollisionBox = new BBox( m_XY.x - 9.0f, m_XY.y - 18.0f, 18.0f, 18.0f );
				
				if( PlayerBBox.IsIntersecting( HiddenCollisionBox ) )
				{
					CurPlayer.SetPlayerKilled( eKilledReason.Enemy );					
				}
			}
			else
			{
				BBox HiddenCollisionBox = new BBox( m_XY.x - 9.0f, m_XY.y, 18.0f, 18.0f );
				
				if( PlayerBBox.IsIntersecting( HiddenCollisionBox ) )
				{
					CurPlayer.SetPlayerKilled( eKilledReason.Enemy );					
				}
			}
		}

		m_bFacingRight = false;
	}	
}
