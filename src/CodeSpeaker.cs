/*
 * Drives a speaker that does three things as the player approaches: it animates a four-frame
 * sprite, fades in a looping static sound and dims the music. It also reads its text aloud one
 * character clip at a time. Every 1.4 seconds Update plays the next character's clip, then a
 * "stop" clip after the last character, then pauses and starts over. Coming within earshot sets
 * m_bHasBeenHeard, which OnStageCompleted stores as a save flag. Reset clears that flag and
 * restores full music volume.
 */
using UnityEngine;
using System;

public class CodeSpeaker : FXEmitter
{
	protected string m_SpeakerText;
	protected float m_SpeakerFrame;
	protected float m_SpeakerTimer;
	protected int m_SpeakerCharacterOffset;
	protected AudioSource m_SpeakerAudio;
	protected AudioSource m_SpeakerAudioStatic;
	protected bool m_bHasBeenHeard;

	// Constructor
	public CodeSpeaker()
	{
	}

	// General
	override public void Create( GameObject ObjectRoot, LevelComponentObject ObjectInfo )
	{
		base.Create( ObjectRoot, ObjectInfo );

		m_SpeakerText = ObjectInfo.GetAttributeString( "text", "placeholder" );
		m_SpeakerText = m_SpeakerText.ToUpper();
		m_SpeakerFrame = 0;
		m_SpeakerTimer = 0;
		m_SpeakerCharacterOffset = 0;
		m_bHasBeenHeard = false;

		// Adjust it upwards a bit
		if ( m_bUsingDefaultSize )
		{
			m_XY.y += 200;
		}
		
		// Create Speaker
		m_GameObject = GamePrefabStore.instance.CreatePrefab( "pfbEnemy_CodeSpeaker", false );
		m_GameObject.transform.parent = ObjectRoot.transform;
		m_GameObject.transform.position = new Vector3( Mathf.Floor(m_XY.x), Mathf.Floor(-m_XY.y), 400 + 30 );
		m_Sprite = ((SimpleSprite)m_GameObject.GetComponent(typeof(SimpleSprite)));
		m_SpeakerAudio = ((AudioSource)m_GameObject.GetComponent(typeof(AudioSource)));
		m_SpeakerAudioStatic = ((AudioSource)m_GameObject.transform.GetChild(0).gameObject.GetComponent(typeof(AudioSource)));
		m_SpeakerAudioStatic.clip = SoundFXManager.instance.GetClip("radiostatic");
		m_SpeakerAudioStatic.volume = 0.0f;
		// The static loop starts silent. Update then sets its volume from the player's distance
		// every frame.
		m_SpeakerAudioStatic.Play();
	}
	
	override public void Reset( Map BaseMap )
	{
		base.Reset( BaseMap );
		m_bHasBeenHeard = false;
		MusicManager.instance.OverrideTransitionVolume( 1.0f );
	}
	
	override public void Kill()
	{
		base.Kill();
	}
	
	override public void OnStageCompleted()
	{
		if ( m_bHasBeenHeard )
		{
			SaveManager.instance.SetFlag( m_FlagName, 1, false );
		}
	}
	
	override public void Update( Map BaseMap, Vector2 PlayerPos, bool bMapActive )
	{
		base.Update( BaseMap, PlayerPos, bMapActive );
		
		float DeltaTime = 1.0f / 60.0f;
		
		m_SpeakerFrame += DeltaTime;
		if ( m_GameObject != null )
		{
			// The animation runs at 6 frames per second over 4 frames. After 1 second
			// m_SpeakerFrame is 1 and RenderFrame is 6 % 4 = 2, so the sprite rectangle starts at
			// x 40.
			int RenderFrame = (int)( m_SpeakerFrame * 6.0f );
			RenderFrame = RenderFrame % 4;
			m_Sprite.SetLowerLeftPixelAndDimensions( RenderFrame * 20, 19, 20, 20 );
		}
		
		float Volume = 0.0f;
		Vector2 Diff = m_XY - PlayerPos;
		float Dist = Diff.magnitude;
		// The first 150 units count as zero distance. At 400 units Dist becomes 250, so Volume is
		// 0.5 and the music transition volume is 0.55. Within 150 units Volume is 1 and the music
		// drops to 0.1.
		Dist -= 150;
		if ( Dist < 0 )
		{
			Dist = 0;
		}
		if ( Dist > 500 )
		{
			Volume = 0.0f;
			m_SpeakerAudioStatic.volume = 0.0f;
		}
		else
		{
			m_bHasBeenHeard = true;
			Volume = 1.0f - ( Dist / 500 );
			
			MusicManager.instance.OverrideTransitionVolume( 1.0f - ( Volume * 0.9f ) );
			
			m_SpeakerAudioStatic.volume = Volume;
		}
		
		m_SpeakerTimer += DeltaTime;
		if ( m_SpeakerTimer > 1.4f )
		{
			int SpeakerChar = 0;
			AudioClip SpeakerClip = null;
			AudioClip SpeakerClip2 = null;
			if ( m_SpeakerCharacterOffset < m_SpeakerText.Length )
			{
				// Subtracting 48 turns a digit character into its value. For example, '7' (55)
				// gives 7, which loads the clip named "7".
				SpeakerChar = (int)m_SpeakerText[m_SpeakerCharacterOffset] - 48;
				SpeakerClip = SoundFXManager.instance.GetClip( ( SpeakerChar % 10 ).ToString() );
				SpeakerClip2 = null;
			}
			else
			{
				SpeakerChar = -1;
				SpeakerClip = SoundFXManager.instance.GetClip( "stop" );
				SpeakerClip2 = null;
			}
			m_SpeakerAudio.clip = SpeakerClip;
			// Clips use the distance volume computed this frame, so a speaker more than 650 units
			// away plays them silently.
			m_SpeakerAudio.volume = Volume;
			m_SpeakerAudio.Play();
			m_SpeakerTimer = 0;
			m_SpeakerCharacterOffset++;

			// The offset runs one past the text length so that the "stop" clip gets a turn. It
			// then wraps to 0 and the timer restarts at -2, so the next clip comes 3.4 seconds
			// later.
			if ( m_SpeakerCharacterOffset > m_SpeakerText.Length )
			{
				m_SpeakerCharacterOffset = 0;
				m_SpeakerTimer = -2.0f;
			}
		}
	}

	// Extra
	override public void PostCreate( Map BaseMap )
	{
		base.PostCreate( BaseMap );
	}
}
