/*
 * Pulses the X and Y scale between 1.0 and 1.2 along a sine wave advancing 8 radians per second.
 */
using UnityEngine;

public class TextPulse : MonoBehaviour
{
	float ZRot = 0;

	public void Update()
	{
		ZRot = ZRot - Time.deltaTime * 8.0f;
		float Scale = Mathf.Sin(ZRot)*0.1f + 1.1f;

		transform.localScale = new Vector3(Scale, Scale, 1.0f);
	}
}
