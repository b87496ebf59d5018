/*
 * Plain data for one pipe pair: its sprites, position, gap height and scoring flag.
 */
using UnityEngine;

public class FlappyObstacle {
	public GameObject			m_sprPipeTop;
	public GameObject			m_sprPipeBottom;
	public float				m_X;
	public float				m_Y;
	public float				m_Gap;
	public bool					m_bAddedToScore;
}
