/*
 * Forces the world rotation back to identity every frame, undoing any rotation inherited from a
 * parent.
 */
using UnityEngine;

public class StopSpriteRotation : MonoBehaviour
{
	public void Update()
	{
		transform.rotation = Quaternion.identity;
	}
}
