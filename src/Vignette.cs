using UnityEngine;

/// <summary>
/// Lays out three vignette sprites for the screen aspect: the middle one is stretched and the outer
/// two are placed at its edges.
/// </summary>
public class Vignette : MonoBehaviour {

	public SimpleSprite[] m_VignetteSprites;

	// Use this for initialization
	void Start () 
	{
		if(m_VignetteSprites.Length != 3)
			return;

		float aspect = ((float)Screen.width/(float)Screen.height);
		aspect *= 320.0f;

		// At 16:9, 1.778 * 320 is about 569, minus 400 gives a middle width near 169, so the side
		// sprites sit about 84 units either side.
		float tweakedAspect = aspect - 400.0f;

		m_VignetteSprites[1].Setup(tweakedAspect, 320.0f);
		m_VignetteSprites[0].transform.localPosition = new Vector3(-tweakedAspect/2.0f, 0.0f, 0.0f);
		m_VignetteSprites[2].transform.localPosition = new Vector3(tweakedAspect/2.0f, 0.0f, 0.0f);
	}
}
