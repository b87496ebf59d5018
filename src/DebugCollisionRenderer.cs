/*
 * A camera component that exposes a line material for the inspector and defines an empty
 * post-render hook.
 */
using UnityEngine;

public class DebugCollisionRenderer : MonoBehaviour {
	public Material				m_LineMaterial;

	void OnPostRender() {
	}
}
