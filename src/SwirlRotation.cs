/*
 * Spins the object about Z by -38 degrees per second and eases the sprite colour toward the colour
 * last passed to SetColour.
 */
using UnityEngine;

public class SwirlRotation : MonoBehaviour
{
	public SimpleSprite SwirlMaterial;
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

		// Each frame closes 10% of the remaining colour gap, so the fade speed depends on frame
		// rate.
		CurColour = Color.Lerp(CurColour, DstColour, 0.1f);
		CurColour.a = 1.0f;
		
		SwirlMaterial.SetColor(CurColour);
	}
}
