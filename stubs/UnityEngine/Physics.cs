// Stand-in for Unity's 2D physics components: Rigidbody2D, Collider2D, Joint2D, AnchoredJoint2D, HingeJoint2D, DistanceJoint2D (no simulation).
namespace UnityEngine
{
	public sealed class Rigidbody2D : Component
	{
		public Vector2 velocity { get; set; }
		public bool isKinematic { get; set; }

		// A force acts for one physics step (Unity's fixed 0.02 s) on a body of mass 1; kinematic bodies ignore it.
		public void AddForce(Vector2 force)
		{
			if (!isKinematic)
			{
				velocity += force * 0.02f;
			}
		}
	}

	public class Collider2D : Behaviour
	{
		public bool isTrigger { get; set; }
	}

	public class Joint2D : Behaviour
	{
		public Rigidbody2D connectedBody { get; set; }
	}

	public class AnchoredJoint2D : Joint2D
	{
		public Vector2 anchor { get; set; }
		public Vector2 connectedAnchor { get; set; }
	}

	public sealed class HingeJoint2D : AnchoredJoint2D
	{
		public bool useLimits { get; set; }
	}

	public sealed class DistanceJoint2D : AnchoredJoint2D
	{
		public float distance { get; set; }
	}
}
