/*
 * Pairs a Trigger with a float timer; it holds data only.
 */
using UnityEngine;

public class PlayerCameraRegion {
	public float m_Timer;
	public Trigger m_Trigger;
}
