/*
 * Does the same spin and colour easing as SwirlRotation, but writes the colour to a Material
 * instead of a sprite.
 */
using UnityEngine;

public class SwirlRotationRipple : MonoBehaviour
{
	public Material SwirlMaterial;
	float ZRot = 0;

	private Color CurColour = new Color(1.0f, 0.5f, 0.2f, 1.0f);
	private Color DstColour = new Color(1.0f, 0.5f, 0.2f, 1.0f);

	public void SetColour(Color NewColour)
	{
		DstColour = NewColour;
	}

	public void Update()
	{
		ZRot = ZRot - Time.deltaTime * 38.0f;
		transform.eulerAngles = new Vector3(0.0f, 0.0f, ZRot);

		CurColour = Color.Lerp(CurColour, DstColour, 0.1f);
		// Alpha is forced to 1 after each blend, so the alpha of DstColour has no effect.
		CurColour.a = 1.0f;

		SwirlMaterial.color = CurColour;
	}
}
