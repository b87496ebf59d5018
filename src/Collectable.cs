/*
 * Holds one collectable's 2D position, type, collected flag and background effect.
 */
using UnityEngine;

[System.Serializable]
public class Collectable
{
	public Vector2 m_Pos;
	/// <summary>
	/// Starts false, so each new collectable begins uncollected.
	/// </summary>
	public bool m_bCollected = false;
	public eCollectableType m_Type;
	
	public Vector3 m_BackgroundFXPos;
	public GameObject m_BackgroundFX;
}
