// Stand-in for Unity's Shuriken particle system (Unity 4 setters): keeps the values set and draws nothing.
namespace UnityEngine
{
	public enum ParticleSystemSimulationSpace
	{
		World = 1,
	}

	public sealed class ParticleSystem : Component
	{
		public struct Particle
		{
			public Color32 color { get; set; }
			public Vector3 position { get; set; }
			public float size { get; set; }
		}

		private bool m_bPlaying;
		private float m_time;
		private Particle[] m_particles = new Particle[0];

		public Color startColor { get; set; }
		public ParticleSystemSimulationSpace simulationSpace { get; set; }
		public float emissionRate { get; set; }
		public float startLifetime { get; set; }

		public void Play()
		{
			m_bPlaying = true;
		}

		public void Stop()
		{
			m_bPlaying = false;
		}

		// Fast-forwards the system's clock; no particles are simulated.
		public void Simulate(float t)
		{
			Simulate(t, true, true);
		}

		public void Simulate(float t, bool withChildren, bool restart)
		{
			m_time = restart ? t : m_time + t;
			m_bPlaying = false;
		}

		public void SetParticles(Particle[] particles, int size)
		{
			m_particles = new Particle[size];
			System.Array.Copy(particles, m_particles, size);
		}
	}
}
