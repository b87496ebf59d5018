// Stand-in for Unity's YieldInstruction, Coroutine, WaitForSeconds and AsyncOperation (coroutines, scene loads).
namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float m_fSeconds;

		public WaitForSeconds(float seconds)
		{
			m_fSeconds = seconds;
		}
	}

	// The level loads at once; it becomes the pending level (built by the player after the frame) while activation is allowed.
	public class AsyncOperation : YieldInstruction
	{
		private string m_levelName;
		private bool m_bAllowSceneActivation = true;

		internal AsyncOperation(string levelName)
		{
			m_levelName = levelName;
			EngineHost.PendingLevel = levelName;
		}

		public bool allowSceneActivation
		{
			set
			{
				m_bAllowSceneActivation = value;
				EngineHost.PendingLevel = value ? m_levelName : null;
			}
		}

		public float progress
		{
			get { return m_bAllowSceneActivation ? 1f : 0.9f; }
		}
	}
}
