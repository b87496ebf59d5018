/*
 * Holds a static instance and screen-size settings for EZScreenPlacement objects.
 */
using UnityEngine;

class ResizeManager : MonoBehaviour
{
	/// <summary>
	/// Assigned in Awake.
	/// </summary>
	public static ResizeManager m_Instance = null;
	public EZScreenPlacement[] m_ResizePlacements;
	
	private bool			m_bLastFullscreen = false;
	private int 			m_ResizeGUI = 0;
	private int 			m_LastWidth = 0;
	private int 			m_LastHeight = 0;
	private int 			m_FullScreenWidth = 1136;
	private int 			m_FullScreenHeight = 640;
	private float           m_UpdateGUITimer = 3.0f;
	
	void Awake()
	{
		m_Instance = this;	
	}

	public void SetFullscreen(bool bFullscreen)
	{
		
		
	}
}
