// Stand-in for Unity's audio classes: AudioClip, AudioSource (keeps its state, prints what it plays), AudioLowPassFilter, AudioReverbFilter.
namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
	}

	public sealed class AudioSource : Behaviour
	{
		private bool m_bPlaying;

		public AudioClip clip { get; set; }
		public bool loop { get; set; }
		public float volume { get; set; } = 1f;

		// No sound is mixed, so a clip plays until it is stopped.
		public bool isPlaying { get { return m_bPlaying; } }

		public void Play()
		{
			m_bPlaying = clip != null;
			if (m_bPlaying)
			{
				EngineHost.Print("sound: " + clip.name);
			}
		}

		public void PlayOneShot(AudioClip clip, float volumeScale)
		{
			if (clip != null)
			{
				EngineHost.Print("sound: " + clip.name);
			}
		}

		public void Stop()
		{
			m_bPlaying = false;
		}
	}

	public sealed class AudioLowPassFilter : Behaviour
	{
		public float cutoffFrequency { get; set; } = 5000f;
	}

	public sealed class AudioReverbFilter : Behaviour
	{
	}
}
