// Stand-in for the scene's start state of EZ GUI panels: every panel wakes, then all are hidden until brought in.
using UnityEngine;

namespace UnityPlayer
{
	public class PanelHider : MonoBehaviour
	{
		public GameObject m_Panels;

		// Added after the panels, so it wakes after their managers have set their instances.
		void Awake()
		{
			foreach (Transform panel in m_Panels.transform)
			{
				panel.gameObject.SetActive(false);
			}
		}
	}
}
