using UnityEngine;

/// <summary>
/// One platform of the jumping mini-game. A class, as the game changes list entries in place.
/// </summary>
public class DoodlePlatform
{
	public GameObject	m_sprPlatform;
	public int			m_Type;
	public float		m_X;
	public float		m_Y;
	public float		m_XV;
}
