using UnityEngine;

/// <summary>
/// Plays looping music tracks by index through one AudioSource, scaling the saved music volume by a
/// fade factor and sweeping a low-pass filter in and out. Each frame, Update advances the filter
/// level and any fade, then applies the volume while a track plays. The fade factor starts at zero,
/// so music stays silent until FadeMusicIn or OverrideTransitionVolume raises it.
/// </summary>
public class MusicManager : MonoBehaviour
{
    public enum eMusicTrack { Frontend, Area1, Area2, Area3, Area4, Area5, Prestige };
    public AudioClip[] m_Tracks;
    public AudioSource m_AudioPlayback;
	public AudioLowPassFilter m_LowPassFilter;
    private bool m_InTransition;
    private int m_TransitionDir;
    private float m_TransitionVolume;
    private float m_LowPassLevel;
    private bool m_bLowPassActive;

    /// <summary>
    /// -1 means nothing is playing, which lets any track start.
    /// </summary>
    private int m_LastTrackPlayed = -1;
	
    public static MusicManager instance;
    void Awake()
    {
        instance = this;
        m_AudioPlayback.loop = true;
    }
    public void Update()
    {
        // The level moves 4 per second, so a full sweep takes a quarter of a second.
        if(m_bLowPassActive)
            m_LowPassLevel += Time.deltaTime*4f;
        else
            m_LowPassLevel -= Time.deltaTime*4f;
        
        m_LowPassLevel = Mathf.Clamp(m_LowPassLevel,0f,1f);
		
		if(m_LowPassLevel > 0f)
		{
			m_LowPassFilter.enabled = true;
			// The cutoff falls from 22,000 Hz at level 0 to 1,000 Hz at level 1; level 0.5 gives
			// 11,500 Hz.
			m_LowPassFilter.cutoffFrequency = 22000f - (21000f * m_LowPassLevel);
		}
		else
			m_LowPassFilter.enabled = false;
		
        if (m_InTransition)
        {
            switch (m_TransitionDir)
            {
                case -1:
                    // At 2.3 per second a full fade takes about 0.43 seconds.
                    m_TransitionVolume -= (Time.deltaTime * 2.3f);
                    if (m_TransitionVolume <= 0f)
                    {
                        m_InTransition = false;
                        m_TransitionVolume = 0f;
                    }
                    break;
                case 1:
                    m_TransitionVolume += (Time.deltaTime * 2.3f);
                    if (m_TransitionVolume >= 1f)
                    {
                        m_InTransition = false;
                        m_TransitionVolume = 1f;
                    }
                    break;
            }
        }
        if (m_AudioPlayback.isPlaying)
        {
            float fVolume = SaveManager.instance.GetVolumeMusic();
            m_AudioPlayback.audio.volume = fVolume * m_TransitionVolume;
        }
    }
    public void OverrideTransitionVolume(float fVolume)
    {
        m_TransitionVolume = fVolume;
    }
    public void SetLowPassActive(bool bActive)
    {
        m_bLowPassActive = bActive;
    }
    /// <summary>
    /// Out-of-range indices are clamped to the first or last track, and asking for the track
    /// already playing does nothing.
    /// </summary>
    public void PlayMusic(int Track)
    {
        if (Track < 0)
            Track = 0;
        if (Track >= m_Tracks.Length)
            Track = m_Tracks.Length - 1;

        AudioClip clip = m_Tracks[Track];
        if (m_LastTrackPlayed != -1)
        {
            if (Track == m_LastTrackPlayed)
                return;
        }
        m_LastTrackPlayed = Track;

        // Update runs first so the volume is current before playback restarts.
        Update();
        m_AudioPlayback.Stop();
        m_AudioPlayback.clip = clip;
        m_AudioPlayback.Play();

        SetLowPassActive(false);
    }
    public void FadeMusicOut()
    {
        m_InTransition = true;
        m_TransitionDir = -1;
        m_TransitionVolume = 1f;
    }
    public void FadeMusicIn()
    {
        m_InTransition = true;
        m_TransitionDir = 1;
        m_TransitionVolume = 0f;
    }
    public void StopMusic()
    {
        m_AudioPlayback.Stop();
        // Resetting the last track lets the same track be played again.
        m_LastTrackPlayed = -1;
    }
}
