/*
 * Spawns random lightning flashes while a countdown fed by SetActiveTimer stays positive. Update
 * steps the countdown at a fixed 1/60 s and rolls a chance each frame. On success it places one of
 * sixteen preloaded meshes above the camera, shakes the camera and plays a sound. The bolt then
 * fades over 0.6 s while following the camera's height, after which it hides and the per-bolt
 * state is cleared. Create must run before Reset or Update, because both use the object it builds.
 * CreateMesh, GetCrossVec, GetSlice and AddLightningFractal can also build a bolt mesh by
 * subdividing one segment into a jagged, forking tree and turning each segment into a textured
 * quad.
 */
using UnityEngine;
using System.Collections.Generic;

public class Lightning : Trigger 
{
	/// <summary>
	/// Countdown in seconds; lightning can spawn only while it is above zero, and SetActiveTimer
	/// refills it.
	/// </summary>
	public float m_ActiveTimer = 0.0f;
	public bool m_bLightningActive = false;
	public float m_LightningActiveTimer = 0.0f;
	/// <summary>
	/// Seconds since the recorded X range was last cleared; it is reset whenever a bolt starts or
	/// ends, or the countdown runs out.
	/// </summary>
	public float m_PlayerPosRecordingTimer = 0.0f;
	/// <summary>
	/// Smallest (x) and largest (y) X passed to SetActiveTimer; the start values are sentinels so
	/// the first X overwrites both.
	/// </summary>
	public Vector2 m_PlayerPosRecordingMinMax = new Vector2(100000.0f,-100000.0f);
	/// <summary>
	/// Shared by all instances, so the sixteen meshes are loaded from Resources only once, by the
	/// first Create.
	/// </summary>
	private static bool m_bMeshesLoaded = false;
	private static List<Mesh> m_MeshList = new List<Mesh>();
	
	public override void Create (UnityEngine.GameObject ObjectRoot, LevelComponentObject ObjectInfo)
	{
		base.Create (ObjectRoot, ObjectInfo);
		// Builds the bolt renderer by hand; it starts hidden and is shown only while a bolt fades.
		m_GameObject = new GameObject();
		m_GameObject.name = "Lightning";
		MeshFilter Filter = m_GameObject.AddComponent<MeshFilter>();
		MeshRenderer Renderer = m_GameObject.AddComponent<MeshRenderer>();
		// The material is copied so the alpha fade in Update changes only this object's colour.
		Renderer.materials = new Material[]{new Material(GamePrefabStore.instance.GetMaterial("LightningFork"))};
		m_GameObject.transform.parent = ObjectRoot.transform;
		m_GameObject.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
		// Negative Y scale flips the mesh vertically; CreateMesh builds bolts along positive Y, so
		// such a mesh extends downward from the placement point.
		m_GameObject.transform.localScale = new Vector3(1.0f,-1.0f,1.0f);
		m_GameObject.SetActive(false);
		
		if(!m_bMeshesLoaded)
		{
			m_bMeshesLoaded = true;
			
			// Expects assets Lightning0 to Lightning15 in the Converted/Lightning resource folder;
			// Update picks among exactly these sixteen indices.
			for(int i=0;i<16;i++)
			{
				string Path = "Converted/Lightning/Lightning" + i.ToString();
				m_MeshList.Add(Resources.Load(Path) as Mesh);
			}
		}
	}
	
	/// <summary>
	/// Returns every per-bolt field to its start value and hides the bolt; Reset calls it after the
	/// base reset.
	/// </summary>
	void InitDefaultValues()
	{
		m_ActiveTimer = 0.0f;
		m_bLightningActive = false;
		m_LightningActiveTimer = 0.0f;
		m_GameObject.SetActive(false);
		m_PlayerPosRecordingTimer = 0.0f;
		m_PlayerPosRecordingMinMax = new Vector2(100000.0f,-100000.0f);
	}
	
	public override void Kill ()
	{
		base.Kill ();
	}
	
	public override void Reset (Map BaseMap)
	{
		base.Reset (BaseMap);
		InitDefaultValues();
	}
	
	/// <summary>
	/// Returns the unit vector used to widen a segment at one end: PointIndex 0 means the start,
	/// any other value the end. At the first segment's start or the last segment's end, it is that
	/// segment's direction rotated 90 degrees counterclockwise: (0,0)-&gt;(0,10) gives (-1,0).
	/// Elsewhere it averages this segment's unit direction with that of the previous segment (for
	/// the start) or the next (for the end) in list order, then rotates the average, so
	/// neighbouring quads meet on a shared slanted edge.
	/// </summary>
	private Vector3 GetCrossVec(List<LSegment> segmentList, int PointIndex, int SegmentIndex)
	{
		if(PointIndex == 0)
		{
			if(SegmentIndex == 0)
			{
				Vector3 Start = segmentList[0].GetStartPoint();
				Vector3 End = segmentList[0].GetEndPoint();
				Vector3 A = new Vector3(-(End.y - Start.y),End.x - Start.x,0.0f);
				A.Normalize();
				
				return A;
			}
			else
			{
				Vector3 Start1 = segmentList[SegmentIndex].GetStartPoint();
				Vector3 End1 = segmentList[SegmentIndex].GetEndPoint();
				
				Vector3 Start2 = segmentList[SegmentIndex-1].GetStartPoint();
				Vector3 End2 = segmentList[SegmentIndex-1].GetEndPoint();
				
				Vector3 A = (End2-Start2).normalized;
				Vector3 B = (End1-Start1).normalized;
				
				Vector3 Avg = A+B;
				Avg /= 2.0f;
				
				Vector3 Cross = new Vector3(-Avg.y,Avg.x,0.0f);
				Cross.Normalize();
				
				return Cross;
			}
		}
		else
		{
			if(SegmentIndex == (segmentList.Count-1))
			{
				Vector3 Start = segmentList[SegmentIndex].GetStartPoint();
				Vector3 End = segmentList[SegmentIndex].GetEndPoint();
				
				Vector3 A = new Vector3(-(End.y - Start.y),End.x - Start.x,0.0f);
				A.Normalize();
				
				return A;
			}
			else
			{
				Vector3 Start1 = segmentList[SegmentIndex].GetStartPoint();
				Vector3 End1 = segmentList[SegmentIndex].GetEndPoint();
				
				Vector3 Start2 = segmentList[SegmentIndex+1].GetStartPoint();
				Vector3 End2 = segmentList[SegmentIndex+1].GetEndPoint();
				
				Vector3 A = (End2-Start2).normalized;
				Vector3 B = (End1-Start1).normalized;
				
				Vector3 Avg = A+B;
				Avg /= 2.0f;
				
				Vector3 Cross = new Vector3(-Avg.y,Avg.x,0.0f);
				Cross.Normalize();
				
				return Cross;
			}
		}
	}
	
	/// <summary>
	/// Builds one bolt mesh. One segment runs from the origin to a random point 330 to 450 units up
	/// and up to 150 units sideways. AddLightningFractal subdivides it, each resulting segment
	/// becomes a four-vertex quad, and one extra quad is appended after them.
	/// </summary>
	private Mesh CreateMesh()
	{
		float X = 0;
		float Y = 0;
		
		// - generate Lightning structure
		Mesh m = new Mesh();
		List<Vector3> ForkPoints = new List<Vector3>();
		
		List<LSegment> segmentList = new List<LSegment>();
		segmentList.Add(new LSegment(0.0f,0.0f,Random.Range(-150.0f,150.0f),Random.Range(330.0f,450.0f)));
		AddLightningFractal(segmentList);
		// One more slot than there are segments is reserved for the extra quad; NumSegments is
		// decremented below so the loop covers only real segments and index NumSegments addresses
		// the extra quad.
		int NumSegments = segmentList.Count+1;
		
		Vector3[] Vertices = new Vector3[NumSegments*4];
		Vector2[] UVs = new Vector2[NumSegments*4];
        int[] Triangles = new int[NumSegments*2*3];
		
		NumSegments--;
		
		for(int i=0;i<NumSegments;i++)
		{
			Vector3 Start = segmentList[i].GetStartPoint();
			Vector3 End = segmentList[i].GetEndPoint();
			
			Vector3 Cross0 = GetCrossVec(segmentList,0,i);
			Vector3 Cross1 = GetCrossVec(segmentList,1,i);
			const float BaseWidth = 5.0f;
			// Half-width shrinks with fork depth: 5 units at depth 0, 2.5 at depth 1, 1.25 at
			// depth 3.
			Cross0 *= BaseWidth * (1.0f/(segmentList[i].depth+1));
			Cross1 *= BaseWidth * (1.0f/(segmentList[i].depth+1));
			
			// Two triangles per quad, (0,1,2) and (2,1,3), using the four vertices written just
			// below at base index i*4.
			Triangles[(i*6)+0] = (i*4)+0;
			Triangles[(i*6)+1] = (i*4)+1;
			Triangles[(i*6)+2] = (i*4)+2;
			
			Triangles[(i*6)+3] = (i*4)+2;
			Triangles[(i*6)+4] = (i*4)+1;
			Triangles[(i*6)+5] = (i*4)+3;
			
			Vertices[(i*4)+0] = Start - Cross0;
			Vertices[(i*4)+1] = Start + Cross0;
			Vertices[(i*4)+2] = End - Cross1;
			Vertices[(i*4)+3] = End + Cross1;
			
			
			float HeightBase = 0.0f/256.0f;
			float Height = 1.0f;
		
			// U spans the quad's width from 0 to 1, and V runs from 0 at the segment start to 1 at
			// its end, so every segment stretches over the full texture.
			UVs[(i*4)+0] = new Vector2(0.0f,HeightBase);
			UVs[(i*4)+1] = new Vector2(1.0f,HeightBase);
			UVs[(i*4)+2] = new Vector2(0.0f,Height);
			UVs[(i*4)+3] = new Vector2(1.0f,Height);
		}
		
		Triangles[(NumSegments*6)+0] = (NumSegments*4)+0;
		Triangles[(NumSegments*6)+1] = (NumSegments*4)+1;
		Triangles[(NumSegments*6)+2] = (NumSegments*4)+2;
		
		Triangles[(NumSegments*6)+3] = (NumSegments*4)+2;
		Triangles[(NumSegments*6)+4] = (NumSegments*4)+1;
		Triangles[(NumSegments*6)+5] = (NumSegments*4)+3;
		// The extra quad spans 1400 by 600 units, and all four of its UVs sample one texture
		// point, so it draws as a single flat colour.
		Vertices[NumSegments*4+0] = new Vector3(700,0,5);
		Vertices[NumSegments*4+1] = new Vector3(-700,0,5);
		Vertices[NumSegments*4+2] = new Vector3(700,600,5);
		Vertices[NumSegments*4+3] = new Vector3(-700,600,5);
		UVs[NumSegments*4+0] = new Vector2(0.28f,0.5f);
		UVs[NumSegments*4+1] = new Vector2(0.28f,0.5f);
		UVs[NumSegments*4+2] = new Vector2(0.28f,0.5f);
		UVs[NumSegments*4+3] = new Vector2(0.28f,0.5f);
		
		m.vertices = Vertices;
		m.uv = UVs;
		
		m.subMeshCount = 1;
		m.triangles = Triangles;
		
		m.RecalculateNormals();
		
		m.RecalculateBounds();
		
		m.Optimize();
		
		return m;
	}
	
	/// <summary>
	/// Returns a new list of InList's items from index Start up to but not including End; End == -1
	/// means through the last item. For example, Start 1 and End 3 on five items gives items 1 and
	/// 2.
	/// </summary>
	List<LSegment> GetSlice(List<LSegment> InList, int Start, int End)
	{
		List<LSegment> SlicedSegmentList = new List<LSegment>();
		if(End == -1)
		{
			for(int i=Start;i<InList.Count;i++)
			{
				LSegment segement = InList[i];
				SlicedSegmentList.Add(segement);
			}
			
			return SlicedSegmentList;
		}

		for(int i=Start;i<End;i++)
		{
			LSegment segement = InList[i];
			SlicedSegmentList.Add(segement);
		}
		
		return SlicedSegmentList;
	}
	
	float GetDistance(float X1, float Y1, float X2, float Y2)
	{
		Vector2 P1 = new Vector2(X2, Y2);
		Vector2 P2 = new Vector2(X1, Y1);
		return (P1-P2).magnitude;
	}
	
	/// <summary>
	/// Runs five subdivision passes over segmentList in place. Each pass snapshots the list, then
	/// handles every snapshot segment in turn. It removes the front entry, which is that same
	/// segment because originals stay ahead of appended results. It then appends the segment's two
	/// halves, with their shared point pushed sideways, and sometimes a fork. Without forks, one
	/// segment becomes 2^5 = 32.
	/// </summary>
	void AddLightningFractal(List<LSegment> segmentList)
	{
		float kBaseOffset = 105.0f;
		
		const int Iterations = 5;
		for(int i=0;i<Iterations;i++)
		{
			// The snapshot keeps the loop bound fixed while segmentList grows at the back and
			// shrinks at the front.
			List<LSegment> slicedSegmentList = GetSlice(segmentList,0,-1);
			for(int j=0;j<slicedSegmentList.Count;j++)
			{
				segmentList.RemoveAt(0);
				
				LSegment segement = slicedSegmentList[j];
				LPoint Midpoint = segement.GetMidpoint();
				
				// - calculate the normal to our vector
				float TangentX = Midpoint.x - segement.originX;
				float TangentY = Midpoint.y - segement.originY;
				
				float NormalX = -TangentY;
				float NormalY = TangentX;
				
				float VectorDistance = GetDistance(Midpoint.x,Midpoint.y,NormalX,NormalY);
				
				NormalX = NormalX/VectorDistance; // - normalisation
				NormalY = NormalY/VectorDistance;
				
				// One sign is shared by both offset components and by the fork angle, so a fork
				// bends toward the side the midpoint was pushed.
				float Direction = ((Random.value > 0.5f) ? 1.0f : -1.0f);
				// - determine a random point around the normal from the midpoint
				float OffsetX = Random.value*Direction*kBaseOffset;
				// Each component is drawn separately from 0 to kBaseOffset, then given the shared
				// sign.
				float OffsetY = Random.value*Direction*kBaseOffset;
				
				// - apply offset to midpoint
				float X = NormalX*OffsetX + Midpoint.x;
				float Y = NormalY*OffsetY + Midpoint.y;
				
				LSegment segementOne = new LSegment(segement.originX, segement.originY, X, Y);
				// Halves keep the parent's depth; only forks go one level deeper.
				segementOne.depth = segement.depth;
				segmentList.Add(segementOne);
				
				LSegment segementTwo = new LSegment(X, Y, segement.targetX, segement.targetY);
				segementTwo.depth = segement.depth;
				segmentList.Add(segementTwo);
				
				// - determine if we will add a fork to this midpoint
				if(Random.value > 0.3f && segement.depth < 3)
				{
					// - calculate a new segment and rotate around the new midpoint
					float dx = segement.targetX - X;
					float dy = segement.targetY - Y;
					// Forks happen with a 70% chance per split, and only for segments shallower
					// than depth 3, so they nest at most three levels. The rotation magnitude is
					// 0.3 to 0.7 radians, and the fork reaches 0.7 of the rotated vector from the
					// displaced point.
					float angle = Direction*(Random.value*0.4f+0.3f);
					
					float cos_angle = Mathf.Cos(angle);
					float sin_angle = Mathf.Sin(angle);
					
					dx = dx*cos_angle - dy*sin_angle;
					dy = dx*sin_angle + dy*cos_angle;
					
					float targetX = X + dx*0.7f;
					float targetY = Y + dy*0.7f;
					
					LSegment forkSegment = new LSegment(X, Y, targetX, targetY);
					forkSegment.depth = segement.depth+1;
					segmentList.Add(forkSegment);
				}
			}
			
			// Displacement shrinks each pass: 105, 78.75, about 59.1, 44.3 and 33.2, so later
			// passes add finer jitter.
			kBaseOffset *= 0.75f;
		}
		
		// Sorts by descending depth*10000 - originY: deeper forks come first, and within one
		// depth, lower originY comes first. For example, depth 1 at originY 50 (key 9950) precedes
		// depth 0 at originY 10 (key -10). GetCrossVec's neighbour lookups and the quad order in
		// CreateMesh follow this order.
		segmentList.Sort(delegate(LSegment x, LSegment y) { return (y.depth*10000.0f-y.originY).CompareTo(x.depth*10000.0f-x.originY); });
	}
	
	// - old method for lightning generation
	void AddLightningFork(float X, float Y, int Depth, List<Vector3> ForkPoints, bool bParent)
	{
		// Recursive point-pair builder. In 78 of 100 cases it appends one full-weight segment, 60
		// to 90 up and up to 50 sideways, and continues from its end. Otherwise it splits into two
		// shorter offshoots shifted 20 left and 20 right. Each pair of entries in ForkPoints is
		// one segment with its weight in z, and Depth stops recursion at 6.
		if(UnityEngine.Random.Range(0,100) < (80-2))
		{
			float AddX1 = X+UnityEngine.Random.Range(-50.0f,50.0f);
			float AddY1 = Y+UnityEngine.Random.Range(60.0f,90.0f);
			
			ForkPoints.Add(new Vector3(X, Y, 1.0f));
			ForkPoints.Add(new Vector3(AddX1, AddY1, 1.0f));
			
			if(Depth < 6)
			{
				AddLightningFork(AddX1,AddY1,Depth+1,ForkPoints,bParent);
			}
		}
		else
		{
			float W1 = 1.0f; // - use this weighting to ignore forks
			float W2 = 1.0f;
			// A branch whose parent had weight 0 gives both offshoots weight 0; a weighted parent
			// passes weight 1 to only one of them, chosen by the parity of a random number.
			if(!bParent)
			{
				W1 = 0.0f;
				W2 = 0.0f;
			}
			// - is our parent was weighted
			else if((UnityEngine.Random.Range(0,100)&0x1) == 1)
			{
				W1 = 1.0f;
				W2 = 0.0f;
			}
			else
			{
				W1 = 0.0f;
				W2 = 1.0f;
			}
			
			float AddX1 = X+UnityEngine.Random.Range(-9.0f,9.0f);
			AddX1-=20;
			float AddY1 = Y+UnityEngine.Random.Range(30.0f,60.0f);

			// - offshoot one
			ForkPoints.Add(new Vector3(X, Y, W1));
			ForkPoints.Add(new Vector3(AddX1, AddY1, W1));
			
			// Each offshoot continues with a 75% chance, and it counts as a parent only if its own
			// weight is non-zero.
			if((Depth < 6) && (UnityEngine.Random.Range(0,100) < (75)))
			{
				AddLightningFork(AddX1,AddY1,Depth+1,ForkPoints,((W1>0.0f) ? true : false));
			}
			
			float AddX2 = X+UnityEngine.Random.Range(-9.0f,9.0f);
			AddX2+=20;
			float AddY2 = Y+UnityEngine.Random.Range(30.0f,60.0f);

			// - offshoot two
			ForkPoints.Add(new Vector3(X, Y, W2));
			ForkPoints.Add(new Vector3(AddX2, AddY2, W2));
			
			if((Depth < 6) && (UnityEngine.Random.Range(0,100) < (75)))
			{
				AddLightningFork(AddX2,AddY2,Depth+1,ForkPoints,((W2>0.0f) ? true : false));
			}
		}
	}
	
	/// <summary>
	/// Refills the countdown and widens the recorded X range to include X; calls with X 50 and then
	/// 80 leave the range at (50, 80).
	/// </summary>
	public void SetActiveTimer(float Timer, float X)
	{
		m_ActiveTimer = Timer;
		
		if(X < m_PlayerPosRecordingMinMax.x)
		{
			m_PlayerPosRecordingMinMax.x = X;
		}
		
		if(X > m_PlayerPosRecordingMinMax.y)
		{
			m_PlayerPosRecordingMinMax.y = X;
		}
	}
	
	public override void Update (Map BaseMap, bool bMapActive)
	{
		base.Update (BaseMap, bMapActive);
		// Fixed step of 1/60 s, so all timings here assume one call per frame at 60 fps.
		float dt = 0.01666667f;
		
		m_ActiveTimer -= dt;
		
		if(m_ActiveTimer > 0.0f)
		{
			Camera Camera = BaseMap.GetCamera();
			
			m_PlayerPosRecordingTimer += dt;

			// - we need to generate some number at random intervals between 0-120.0f 
			if((m_bLightningActive == false) && (Camera != null)) // - if no lightning is active
			{
				float Distance = m_PlayerPosRecordingMinMax.y-m_PlayerPosRecordingMinMax.x;
				// About a 1-in-120 chance per frame, so roughly one bolt every two seconds at 60
				// fps while the countdown lasts.
				if(UnityEngine.Random.Range(0.0f,120.0f) < 1.0f)
				{
					m_PlayerPosRecordingTimer = 0.0f;
					m_PlayerPosRecordingMinMax.x = 100000.0f;
					m_PlayerPosRecordingMinMax.y = -100000.0f;
					
					m_bLightningActive = true;
					m_LightningActiveTimer = 0.0f;
					
					Vector2 PlayerPos = BaseMap.GetCurrentPlayer().GetPosition();
					
					// Horizontal position is the camera's x plus up to 170 either way; height is
					// 225 above the camera, at depth 420.
					Vector3 NewPos = new Vector3(0.0f + UnityEngine.Random.Range(-170.0f, 170.0f), 0.0f);
					NewPos.z = 420;
					
					NewPos.x += Camera.gameObject.transform.position.x;
					NewPos.y += Camera.gameObject.transform.position.y+225.0f;
					m_GameObject.transform.localPosition = NewPos;
					
					// Integer Range excludes the upper bound, so the index runs 0 to 15, matching
					// the sixteen loaded meshes.
					int Index = UnityEngine.Random.Range(0,16);
					Mesh Mesh = m_MeshList[Index];
					(m_GameObject.GetComponent(typeof(MeshFilter)) as MeshFilter).mesh = Mesh;
					BaseMap.GetCameraCmp().AddShakeIntensity(9.5f, BaseMap.GetCurrentPlayer().GetPosition());
					SoundFXManager.instance.PlaySound("Lightning", UnityEngine.Random.Range(0.6f,1.0f), true);
				}
			}
		}
		else
		{
			// Holds the countdown at zero; a bolt already showing keeps fading, because the block
			// below does not depend on the countdown.
			m_ActiveTimer = 0;
			m_PlayerPosRecordingTimer = 0.0f;
		}
		
		if(m_bLightningActive == true) // - if lightning is active we need to fade it
		{
			m_LightningActiveTimer += dt;
			
			if(m_LightningActiveTimer > 0.6f)
			{
				m_GameObject.SetActive(false);
				m_bLightningActive = false;
				m_PlayerPosRecordingTimer = 0.0f;
				m_PlayerPosRecordingMinMax.x = 100000.0f;
				m_PlayerPosRecordingMinMax.y = -100000.0f;
			}
			else
			{
				m_GameObject.SetActive(true);
				
				// Alpha falls linearly: 1 at spawn, 0.5 after 0.3 s, and near 0 at 0.6 s, when the
				// bolt is hidden.
				float ScaleFactor = 1.0f - m_LightningActiveTimer*1.666f;

				m_GameObject.renderer.material.color = new Color(1.0f,1.0f,1.0f,ScaleFactor);
				
				// - update position
				Camera Camera = BaseMap.GetCamera();

				if(Camera != null)
				{
					Vector2 PlayerPos = BaseMap.GetCurrentPlayer().GetPosition();
					
					Vector3 NewPos = m_GameObject.transform.localPosition;
					// Only the height follows the camera; x stays where the bolt spawned.
					NewPos.y = Camera.gameObject.transform.position.y+225.0f;
					m_GameObject.transform.localPosition = NewPos;
				}
			}
		}
	}
	
	public override void PostCreate (Map BaseMap)
	{
		base.PostCreate (BaseMap);
	}
}
