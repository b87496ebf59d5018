/*
 * Builds a chain of physics links between two points, pins it to this object with distance joints,
 * and draws it with a LineRenderer. Each setup method (SetParams, SetHorizontalParams,
 * SetZipWireParams) adds a DistanceJoint2D with no connected body, makes this body kinematic,
 * computes an end point and calls CreateRope, which instantiates the links, joins neighbours with
 * HingeJoint2D and hooks the first link to that joint. The setup then snapshots every link's local
 * position so Reset can restore it, and Update copies link positions, scaled by m_RopeTileSize,
 * into the renderer each frame. Callers map between a point and a fractional hit point (link index
 * plus fraction toward the next link) with GetClosestPoint and GetRopePoint, in a space where y is
 * negated, and push the rope at such a point with ApplyForce.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;
using Random=UnityEngine.Random;

public class RopeObject : MonoBehaviour {
//--------------------------------------------------------------------------
	
	public LineRenderer m_Renderer;
	/// <summary>
	/// Instantiated once per link; half its renderer width (bounds.extents.x) sets link spacing,
	/// and the code expects each instance to carry a Rigidbody2D, Collider2D and HingeJoint2D.
	/// </summary>
	public GameObject m_pfbRopeLink;
	
	private int m_CurFrame = 0;
	
//--------------------------------------------------------------------------

	private List<GameObject> m_RopeObjList = new List<GameObject>(8);
	
	/// <summary>
	/// Index-aligned with m_RopeObjList and filled right after CreateRope; Reset reads it with the
	/// link list's count, so both must hold the same number of entries.
	/// </summary>
	private List<Vector3> m_RopeOrigPosList = new List<Vector3>(8);
	
	private static float m_RopeScale = 0.85f;
	
	private static float m_HorizontalRopeScale = 0.85f;
	
	private static float m_ZipWireRopeScale = 0.85f;
	
	/// <summary>
	/// Multiplier from link local positions to renderer positions and to the grab space used by
	/// GetClosestPoint and GetRopePoint.
	/// </summary>
	private static float m_RopeTileSize = 47.058823f;
	
//--------------------------------------------------------------------------

    void Start() {
		
	}

//--------------------------------------------------------------------------

    public void SetParams(float Length, float Angle, float TimeOffset, Material MatGfx) {
		// This joint is added before CreateRope because CreateRope attaches the first link to the
		// pivot's joint whose connectedBody is null.
		this.gameObject.AddComponent<DistanceJoint2D>();
		
		this.rigidbody2D.isKinematic = true;
		
		Vector3 CreateVec = this.transform.position;
		// The end point lies straight below, e.g. Length 10 puts it 8.5 units down.
		CreateVec.y -= Length*m_RopeScale;

		// Pivot and parent are both this object, so the links become its children and their
		// localPosition is relative to this transform.
		this.CreateRope(this.gameObject, this.gameObject, m_pfbRopeLink, this.transform.position, CreateVec);
		
		int count = m_RopeObjList.Count;
		m_RopeOrigPosList.Clear();
		for(int Idx = 0; Idx < count; Idx++) {
			Vector3 vec = m_RopeObjList[Idx].transform.localPosition;
			m_RopeOrigPosList.Add(vec);
		}
		
		// One vertex per link; Update writes exactly that many positions.
		m_Renderer.SetVertexCount(m_RopeObjList.Count);
		m_Renderer.material = MatGfx;
		
		// Start alpha grows with link count, e.g. 5 links gives 0.5, fading to 0 at the far end.
		m_Renderer.SetColors(new Color(1, 1, 1, (float)(m_RopeObjList.Count)/10.0f),
			 new Color(1, 1, 1, 0.0f));
	}
	
	/// <summary>
	/// Stretches the rope to the right by Width, builds it with half the link count (scale 0.5),
	/// then pins the last link back to this object so both ends are held.
	/// </summary>
	public void SetHorizontalParams(float Width, Material MatGfx) {
		this.gameObject.AddComponent<DistanceJoint2D>();
		
		this.rigidbody2D.isKinematic = true;
		
		Vector3 CreateVec = this.transform.position;
		CreateVec.x += Width*1*m_HorizontalRopeScale;

		this.CreateRope(this.gameObject, this.gameObject, m_pfbRopeLink, this.transform.position, CreateVec, 0.5f);
			
		// Added only after CreateRope, so CreateRope's search for an unconnected joint finds the
		// first joint alone; the anchor is offset by the same amount as the end point.
		DistanceJoint2D Joint = this.gameObject.AddComponent<DistanceJoint2D>();
		
		Joint.connectedBody = m_RopeObjList[m_RopeObjList.Count-1].rigidbody2D;
		Joint.anchor = new Vector2(Width*m_HorizontalRopeScale, 0*m_HorizontalRopeScale);
		Joint.distance = 0.01f;
		
		int count = m_RopeObjList.Count;
		m_RopeOrigPosList.Clear();
		for(int Idx = 0; Idx < count; Idx++) {
			Vector3 vec = m_RopeObjList[Idx].transform.localPosition;
			m_RopeOrigPosList.Add(vec);
		}
		
		m_Renderer.SetVertexCount(m_RopeObjList.Count);
		m_Renderer.material = MatGfx;
		
		m_Renderer.SetColors(new Color(1, 1, 1, (float)(m_RopeObjList.Count)/10.0f),
			 new Color(1, 1, 1, 0.1f));
	}
	
	/// <summary>
	/// Like the horizontal rope, but the end point also drops by Height and goes right or left
	/// depending on bRight.
	/// </summary>
	public void SetZipWireParams(float Width, float Height, bool bRight, Material MatGfx) {
		this.gameObject.AddComponent<DistanceJoint2D>();
		
		this.rigidbody2D.isKinematic = true;
		
		Vector3 CreateVec = this.transform.position;
		if(bRight == true) {
			CreateVec.x += Width*1*m_ZipWireRopeScale;
		}
		else {
			CreateVec.x -= Width*1*m_ZipWireRopeScale;
		}
		
		CreateVec.y -= Height*1*m_ZipWireRopeScale;

		this.CreateRope(this.gameObject, this.gameObject, m_pfbRopeLink, this.transform.position, CreateVec, 0.5f);
			
		DistanceJoint2D Joint = this.gameObject.AddComponent<DistanceJoint2D>();
		
		Joint.connectedBody = m_RopeObjList[m_RopeObjList.Count-1].rigidbody2D;
		// The anchor mirrors the sign chosen for the end point, so the far joint sits where the
		// rope was built to end.
		if(bRight == true) {
			Joint.anchor = new Vector2(Width*m_ZipWireRopeScale, -Height*m_ZipWireRopeScale);
		}
		else {
			Joint.anchor = new Vector2(-Width*m_ZipWireRopeScale, -Height*m_ZipWireRopeScale);
		}
		Joint.distance = 0.02f;
		
		int count = m_RopeObjList.Count;
		m_RopeOrigPosList.Clear();
		for(int Idx = 0; Idx < count; Idx++) {
			Vector3 vec = m_RopeObjList[Idx].transform.localPosition;
			m_RopeOrigPosList.Add(vec);
		}
		
		m_Renderer.SetVertexCount(m_RopeObjList.Count);
		m_Renderer.material = MatGfx;
		
		m_Renderer.SetColors(new Color(1, 1, 1, (float)(m_RopeObjList.Count)/10.0f),
			 new Color(1, 1, 1, 0.1f));
	}
	//--------------------------------------------------------------------------
	public void Reset() {
		int count = m_RopeObjList.Count;
		for(int Idx = 0; Idx < count; Idx++) {
			Vector3 vec = m_RopeOrigPosList[Idx];
			m_RopeObjList[Idx].transform.localPosition = vec;
			m_RopeObjList[Idx].rigidbody2D.velocity = Vector3.zero;
			m_RopeObjList[Idx].transform.eulerAngles = new Vector3(0, 0, 0);
		}
	}

//--------------------------------------------------------------------------
	/// <summary>
	/// Update this instance.
	/// </summary>

    void Update() {
		m_CurFrame++;

		int count = m_RopeObjList.Count;
		Vector3 RenderPos = new Vector3(0, 0, 0);
		
		// Only x and y are copied, scaled by m_RopeTileSize; z stays 0.
		for(int Idx = 0; Idx < count; Idx++) {
			Vector3 vec = m_RopeObjList[Idx].transform.localPosition;
			RenderPos.x = vec.x*m_RopeTileSize;
			RenderPos.y = vec.y*m_RopeTileSize;
			m_Renderer.SetPosition(Idx, RenderPos);
		}
    }
	
	//--------------------------------------------------------------------------
	/// <summary>
	/// Gets the rope point.
	/// </summary>
	/// <returns>The rope point.</returns>
	/// <param name="X">X.</param>
	/// <param name="Y">Y.</param>
	/// <param name="HitPoint">Hit point.</param>
	/// <param name="RenderAngle">Render angle.</param>
	
	public bool GetRopePoint(ref float X, ref float Y, float HitPoint, ref float RenderAngle, ref float RopeLength, ref float RopeLinearVel) {
		// Uses this object's world position as the offset added to the rope points.
		return GetRopePoint(ref X, ref Y, HitPoint, base.gameObject.transform.position, ref RenderAngle, ref RopeLength, ref RopeLinearVel);
	}
	//--------------------------------------------------------------------------
	/// <summary>
	/// Applies the force.
	/// </summary>
	/// <param name="HitPoint">Hit point.</param>
	/// <param name="Force">Force.</param>

	public void ApplyForce(float HitPoint, float Force, float DownForce = 30.0f) {
		// Splits Force between links Idx and Idx+1 by the fraction, e.g. HitPoint 2.25 gives link
		// 2 0.75 of Force and link 3 0.25, and both get -DownForce vertically. A hit point past
		// count-2 is clamped to the last pair with Factor 1, so it needs at least two links and a
		// non-negative HitPoint.
		int count = m_RopeObjList.Count;
		int Idx = (int)HitPoint;
		float Factor = 0.0f;
		Factor = HitPoint - Idx;

		if(Idx > count-2) {
			Idx = count-2;
			Factor = 1.0f;
		}

		if(Factor > 1.0f) {
			Factor = 1.0f;
		}
		
		m_RopeObjList[Idx].rigidbody2D.AddForce(new Vector3(Force*(1-Factor), -DownForce));
		m_RopeObjList[Idx+1].rigidbody2D.AddForce(new Vector3(Force*Factor, -DownForce));
	}
	
//--------------------------------------------------------------------------
	/// <summary>
	/// Creates the rope.
	/// </summary>
	
	public void CreateRope(GameObject pivotObj, GameObject objParent, GameObject pfbRopeLink, 
		Vector3 pointA, Vector3 pointB, float RopeLinkScale = 1.0f) {
		
		m_RopeObjList.Clear();
		
		int numLinks = 0;
		int linksCounter = 0;

		Quaternion rotation;
		bool done = false;
		Transform followLink = null;

		// Estimated links between the points, e.g. distance 10 with extents.x 0.5 and scale 0.5
		// gives 10/0.95*0.5 ≈ 5.26, truncated to 5.
		numLinks = (int)(Vector3.Distance(pointA, pointB) / (pfbRopeLink.renderer.bounds.extents.x * 1.9f) * RopeLinkScale); // Get number of links

		while (!done) {

			//Create first link
			Transform link = ((GameObject)Instantiate(pfbRopeLink)).transform;
			m_RopeObjList.Add(link.gameObject);

			link.renderer.enabled = false;

			// The first link sits at pointA, is made solid, and is tied to the pivot by a very
			// short distance joint.
			if (!followLink) //If this is the firt link
			{
				link.position = pointA;
				link.name = "Chain 1";
				link.collider2D.isTrigger = false;
				
				DistanceJoint2D[] JointList = pivotObj.GetComponentsInChildren<DistanceJoint2D>();
				
				DistanceJoint2D Joint = new DistanceJoint2D();
				// Keeps the last joint with no connected body; in the setup methods only one such
				// joint exists when this runs.
				foreach(DistanceJoint2D curJoint in JointList) {
					if(curJoint.connectedBody == null) {
						Joint = curJoint;
					}
				}
				Joint.distance = 0.01f;
				Joint.connectedBody = link.rigidbody2D;
				pivotObj.rigidbody2D.isKinematic = true;
			}
			else {
				// Each new link moves 1/numLinks of the remaining way to pointB; since numLinks is
				// recomputed from the remaining distance, steps stay about one spacing apart.
				link.position = followLink.position + (pointB - followLink.position)/((float)numLinks);
				link.name = "Chain " + (1 + linksCounter);
			}

			// Only the z and w parts of the look rotation are kept as the link's in-plane
			// rotation.
			rotation = Quaternion.LookRotation(pointA - pointB, Vector3.up);
			rotation.x = 0;
			rotation.y = 0;
			link.rotation = rotation;




			if (followLink)
			{
				// HingeJoint2D once created will copy the anchor information(automatically)
				// To create a hingejoint, we need to set information

				HingeJoint2D joint = followLink.GetComponent<HingeJoint2D>();

				// The shared anchor is half a link width from the previous link toward the new
				// one, converted into each body's local space.
				Vector3 worldSpaceAnchor = followLink.position + (link.position - followLink.position).normalized * pfbRopeLink.renderer.bounds.extents.x;

				joint.anchor = followLink.transform.InverseTransformPoint(worldSpaceAnchor);
				joint.connectedAnchor = link.transform.InverseTransformPoint(worldSpaceAnchor);
				joint.connectedBody = link.rigidbody2D;
				joint.enabled = true;

				// After the second link, the first link's hinge is removed and replaced by a hinge
				// on the second link anchored at the first link's centre.
				if (linksCounter == 1)
				{
					HingeJoint2D endJoint = link.gameObject.AddComponent<HingeJoint2D>();
					endJoint.connectedBody = followLink.rigidbody2D;
					endJoint.anchor = endJoint.transform.InverseTransformPoint(followLink.position);

					// Reconfigure first link
					DestroyImmediate(joint);
				}
			}




			numLinks = (int)(Vector3.Distance(link.position, pointB) / (pfbRopeLink.renderer.bounds.extents.x * 1.9f) * RopeLinkScale); // Get number of links

			// When less than one spacing remains, the last link becomes solid, loses its own hinge
			// and ends the chain, and the previous hinge loses its limits. With no previous hinge
			// (a one-link rope, or two links since the first hinge was just removed) it warns and
			// stops.
			if(numLinks < 1)
			{
				if(!followLink || !followLink.GetComponent<HingeJoint2D>()) {
					Debug.LogWarning("Distance from pointA to pointB is very small, increase distance");
					link.parent = objParent.transform;
					break;
				}
				HingeJoint2D joint = followLink.GetComponent<HingeJoint2D>();
				joint.useLimits = false;

				link.collider2D.isTrigger = false;
				DestroyImmediate(link.GetComponent<HingeJoint2D>());
				done = true;
			}
			// Parenting comes after world positioning, so the chosen positions become local ones
			// under objParent.
			link.parent = objParent.transform;
			followLink = link;
			linksCounter++;
		}

	}
	//--------------------------------------------------------------------------
	/// <summary>
	/// Gets the closest point.
	/// </summary>
	/// <param name="X">X.</param>
	/// <param name="Y">Y.</param>
	/// <param name="HitPoint">Hit point.</param>
	/// <returns>true - possible to grab, false - impossible to grab.</returns>

	public bool GetClosestPoint(float X, float Y, Vector3 RopeTransform, ref float HitPoint) {
		
		// Both the offset and link y values are negated, so X and Y are compared in a y-down space
		// scaled by m_RopeTileSize.
		RopeTransform.y = -RopeTransform.y;
		int count = m_RopeObjList.Count;
		int Idx = -1;
		float MinDist = 10000000;
		float MinIdx = 0;
        Vector2 A = new Vector2(0, 0), B = new Vector2(0, 0);
		Vector2 C = new Vector2(X, Y);
		
		for(Idx = 0; Idx < count-1; Idx++) {
			var VecA = m_RopeObjList[Idx].transform.localPosition;
			A.x = VecA.x*m_RopeTileSize;
			A.y = -VecA.y*m_RopeTileSize;
			var VecB = m_RopeObjList[Idx+1].transform.localPosition;
			B.x = VecB.x*m_RopeTileSize;
			B.y = -VecB.y*m_RopeTileSize;
			
			A.x += RopeTransform.x;
			A.y += RopeTransform.y;
			B.x += RopeTransform.x;
			B.y += RopeTransform.y;
			
			float Dist = 0;
			// The segment index plus the projection fraction makes the hit point, e.g. 40% along
			// segment 3 gives 3.4.
			float MinPct = GetClosestPointOnLine(A, B, C, true, ref Dist);
			
			if(Dist < MinDist) {
				MinDist = Dist;
				MinIdx = Idx;
				MinIdx += MinPct;
			}
		}
		
		// A grab succeeds only within 5 units of the rope in that space.
		if(MinDist < 5) {
			HitPoint = MinIdx;
			return true;
		}
		else {
			HitPoint = 0;
			return false;
		}
	}
	
	//--------------------------------------------------------------------------
	/// <summary>
	/// Gets the rope length.
	/// </summary>
	/// <returns>The rope length.</returns>
	
	public float GetRopeLength() {
		// Returns the link count, not a distance; GetRopePoint reports the same value as
		// RopeLength.
		return m_RopeObjList.Count;
	}
	
	public float GetPivotX() {
		Debug.Log(m_RopeObjList[0].transform.localPosition.x);
		return m_RopeObjList[0].transform.localPosition.x;
	}
	
	/// <summary>
	/// The inverse of GetClosestPoint: interpolates between links Idx and Idx+1 in the same
	/// flipped, scaled space, and returns true only when the hit point lies past count-2, where it
	/// snaps to the last link.
	/// </summary>
	public bool GetRopePoint(ref float X, ref float Y, float HitPoint, Vector3 RopeTransform, ref float RenderAngle, ref float RopeLength, ref float RopeLinearVel) {
		bool bEnd = false;
		
		RopeTransform.y = -RopeTransform.y;
		
		int count = m_RopeObjList.Count;
        Vector2 A = new Vector2(0, 0), B = new Vector2(0, 0);
		
		int Idx = (int)HitPoint;
		float Factor = 0.0f;
		Factor = HitPoint - Idx;
		RopeLength = count;
		if(Idx > count-2) {
			Idx = count-2;
			Factor = 1.0f;
			bEnd = true;
		}

		if(Factor > 1.0f) {
			Factor = 1.0f;
		}
		
		// Reports the horizontal velocity of the lower-index link of the pair.
		RopeLinearVel = m_RopeObjList[Idx].rigidbody2D.velocity.x;
		
		var VecA = m_RopeObjList[Idx].transform.localPosition;
		A.x = VecA.x*m_RopeTileSize;
		A.y = -VecA.y*m_RopeTileSize;
		var VecB = m_RopeObjList[Idx+1].transform.localPosition;
		B.x = VecB.x*m_RopeTileSize;
		B.y = -VecB.y*m_RopeTileSize;
		
		A.x += RopeTransform.x;
		A.y += RopeTransform.y;
		B.x += RopeTransform.x;
		B.y += RopeTransform.y;
		
		float XPoint = (B.x - A.x)*Factor + A.x;
		float YPoint = (B.y - A.y)*Factor + A.y;
		
		X = XPoint;
		Y = YPoint;

		Vector2 ResultVec = (B - A).normalized;
		// Radians to degrees plus 270, not wrapped: a segment pointing toward larger y in this
		// space gives atan2(1, 0) = 90, so 360; one pointing right gives 180 + 270 = 450.
		RenderAngle = Mathf.Atan2(ResultVec.y, -ResultVec.x)*57.29578f + 270;
		
		return bEnd;
	}
		
	
	
	///////////////////////////////////////////////////////////////////////////	
	//
	// Closest point on line
	//
    private float GetClosestPointOnLine(Vector2 A, Vector2 B, Vector2 P, bool segmentClamp, ref float ClosestDist)
    {
        // Projects P onto AB as t = AB·AP / |AB|², clamped to 0..1 when asked, and outputs the
        // distance from P to that point, e.g. A(0,0), B(10,0), P(3,4) gives t 0.3 and distance 4.
        // If A equals B, t and the distance become NaN, so GetClosestPoint's comparison skips that
        // segment.
        var AP = P - A; //Vector from A to P   
        var AB = B - A; //Vector from A to B  

        var magnitudeAB = AB.x * AB.x + AB.y * AB.y;   // Magnitude of AB vector (it's length squared)     
        var ABAPproduct = AB.x * AP.x + AB.y * AP.y;   // The DOT product of a_to_p and a_to_b     
        var distance = ABAPproduct / magnitudeAB;   // The normalized "distance" from a to your closest point  
 
        if (segmentClamp)
        {
            if (distance < 0)     // Check if P projection is over vectorAB     
            {
                distance = 0;
            }
            else if (distance > 1)
            {
                distance = 1;
            }
        }
        
        Vector2 closestPoint = A + AB * distance;
        ClosestDist = (closestPoint - P).magnitude;
        
        return distance;
    }
};
