// Stand-in for UnityEngine.Time and UnityEngine.Random: fixed 1/60 s frames, one seeded System.Random.
namespace UnityEngine
{
	public sealed class Time
	{
		internal static float s_fDeltaTime;
		internal static float s_fTime;
		internal static float s_fRealtime;
		internal static int s_iFrameCount;
		private static float s_fTimeScale;

		static Time()
		{
			Reset();
		}

		public static float deltaTime
		{
			get { return s_fDeltaTime; }
		}

		public static float smoothDeltaTime
		{
			// This equals deltaTime rather than being smoothed over recent frames as in Unity.
			get { return s_fDeltaTime; }
		}

		public static float realtimeSinceStartup
		{
			get { return s_fRealtime; }
		}

		public static float timeScale
		{
			get { return s_fTimeScale; }
			set { s_fTimeScale = value; }
		}

		public static int frameCount
		{
			get { return s_iFrameCount; }
		}

		internal static void Reset()
		{
			s_fTimeScale = 1f;
			s_fDeltaTime = EngineHost.FRAME_TIME;
			s_fTime = 0f;
			s_fRealtime = 0f;
			s_iFrameCount = 0;
		}

		internal static void Advance()
		{
			s_fTime += s_fDeltaTime;
			s_fRealtime += EngineHost.FRAME_TIME;
			s_iFrameCount++;
			s_fDeltaTime = EngineHost.FRAME_TIME * s_fTimeScale;
		}
	}

	public sealed class Random
	{
		/// <summary>
		/// Fixed seed 0 makes every run draw the same numbers, unlike Unity's seeding at start-up.
		/// </summary>
		internal static System.Random s_random = new System.Random(0);

		public static float value
		{
			get { return (float)s_random.NextDouble(); }
		}

		public static float Range(float min, float max)
		{
			return min + (float)s_random.NextDouble() * (max - min);
		}

		// max is exclusive.
		public static int Range(int min, int max)
		{
			return max > min ? s_random.Next(min, max) : min;
		}
	}
}
