/*
 * Plain data for one runner obstacle: its sprite, position, motion, rotation, width, score flag
 * and hit flag.
 */
using UnityEngine;

public class RunnerObstacle {
	public GameObject			m_sprObstacle;
	public float				m_X;
	public float				m_Y;
	public float				m_RenderYOffset;
	public float				m_YAccel;
	public float				m_Rot;
	public float				m_Width;
	public bool					m_bAddedToScore;
	public bool					m_bHit;
}
