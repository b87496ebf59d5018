using UnityEngine;

/// <summary>
/// Holds editable spring constants equal to SteerableSpring's low-wobble values.
/// </summary>
public class SteerableSpringTweaker : MonoBehaviour {
	public float Stiffness = 180.0f;
	public float Damping = 28.0f;
	public float Mass = 7.0f;

    public void Update()
    {
    }
}
