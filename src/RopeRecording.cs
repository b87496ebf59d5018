/*
 * Stores a pre-recorded rope animation as packed 16-bit x,y pairs, with m_PointModulo points per
 * frame, and uses it to drive a LineRenderer, find where a point hits the rope, and map such a hit
 * back to a position. Frames wrap, so any nonnegative frame number is valid. Hit queries and
 * position lookups share one scale: a whole number picks a segment and the fraction gives the
 * position along it. Both flip the y axis.
 */
using UnityEngine;
using System.Collections.Generic;

public class RopeRecording{
	
	public float m_Length;
	public float m_Angle;
	/// <summary>
	/// Points per frame; also the LineRenderer vertex count.
	/// </summary>
	public int m_PointModulo;
	
	
	public List<Vector3> m_Points = new List<Vector3>();
	/// <summary>
	/// Interleaved x,y values; frame f starts at point index f * m_PointModulo.
	/// </summary>
	public short [] m_ShortPoints;
	
	public void UpdateLineRenderer(LineRenderer Renderer, int Frame)
	{
		// Example: 300 shorts with 10 points per frame give 15 frames; frame 17 wraps to 2, so it
		// uses points 20 to 29.
		int NumFrames = m_ShortPoints.Length / 2 / m_PointModulo;
		int FrameStart = m_PointModulo * (Frame % NumFrames);
		
		Vector3 Point = new Vector3(0,0,0);
		for(int i=0; i<m_PointModulo; i++)
		{
			Point.x = m_ShortPoints[(FrameStart+i)*2];
			Point.y = m_ShortPoints[(FrameStart+i)*2 + 1];
			Renderer.SetPosition(i, Point);
		}
	}
	
	public void SetupLineRenderer(LineRenderer Renderer)
	{
		Renderer.SetVertexCount(m_PointModulo);
		// Start alpha is the point count divided by 10, fading to clear at the end.
		Renderer.SetColors( new Color(1,1,1,((float)m_PointModulo) / 10.0f), new Color(1,1,1,0) );
	}
	
	public int GetNumFrames()
	{
		return m_ShortPoints.Length / 2 / m_PointModulo;
	}
	
	/// <summary>
	/// Writes the layout Read expects, storing each coordinate times 40 as a short.
	/// </summary>
	public void unusedWrite(System.IO.BinaryWriter w)
	{
		w.Write(m_Length);
		w.Write(m_Angle);
		w.Write(m_PointModulo);
		w.Write(m_Points.Count);
		for(int i=0; i<m_Points.Count; i++)
		{
			w.Write((short)(m_Points[i].x * 40.0f));
			w.Write((short)(m_Points[i].y * 40.0f));
		}
	}
	
	public void Read(System.IO.BinaryReader r)
	{
		m_Length = r.ReadSingle();
		m_Angle = r.ReadSingle();
		m_PointModulo = r.ReadInt32();
		int Num = r.ReadInt32();
		
		m_Points.Clear();
		
		// Values are kept exactly as stored; no scaling is undone here.
		m_ShortPoints = new short[Num * 2];
		for(int i=0; i<Num; i++)
		{
			m_ShortPoints[i*2] = r.ReadInt16();
			m_ShortPoints[i*2+1] = r.ReadInt16();
		}
	}
	
	/// <summary>
	/// Returns true and sets HitPoint to segment index plus fraction when P is within 5 units of
	/// this frame's rope. Example: 0.4 of the way along segment 3 gives 3.4.
	/// </summary>
	public bool GetClosestPoint(float X, float Y, Vector3 RopeTransform, int Frame, ref float HitPoint)
	{
		RopeTransform.y = -RopeTransform.y;
		
		int ClosestPoint = -1;
		float ClosestDist = 10000000;
		float ClosestPointLerp = 0;
		
		int NumFrames = m_ShortPoints.Length / 2 / m_PointModulo;
		int FrameStart = m_PointModulo * (Frame % NumFrames);
		
		Vector2 t1 =new Vector2(0,0);
		Vector2 t2 =new Vector2(0,0);
		Vector2 P = new Vector2(X,Y);
		// With fewer than two points there are no segments, so the distance stays huge and the
		// method returns false.
		for(int i=0; i<m_PointModulo-1; i++)
		{
			t1.x = m_ShortPoints[(FrameStart+i)*2];
			t1.y = -m_ShortPoints[(FrameStart+i)*2 + 1];
			t2.x = m_ShortPoints[(FrameStart+i)*2 + 2];
			t2.y = -m_ShortPoints[(FrameStart+i)*2 + 3];
			t1.x += RopeTransform.x;
			t1.y += RopeTransform.y;
			t2.x += RopeTransform.x;
			t2.y += RopeTransform.y;
			
			float Dist = 0f;
			float lerp = GetClosestPointOnLine(t1, t2, P, true, ref Dist);
			
			if(Dist < ClosestDist)
			{
				ClosestDist = Dist;
				ClosestPoint = i;
				ClosestPointLerp = lerp;
			}
		}
		
		if(ClosestDist < 5)
		{
			HitPoint = ClosestPoint + ClosestPointLerp;
			return true;
		}
		
		HitPoint = 0;
		return false;
		
	}
	
	/// <summary>
	/// Reverses GetClosestPoint: HitPoint 3.4 gives 0.4 of the way along segment 3. With 10 points,
	/// 9.2 lies past the last segment (8), so the last point is returned and the method returns
	/// true.
	/// </summary>
	public bool GetRopePoint(ref float X, ref float Y, float HitPoint, Vector3 RopeTransform, int Frame)
	{
		bool bLastPoint = false;
		RopeTransform.y = -RopeTransform.y;
		
		int NumFrames = m_ShortPoints.Length / 2 / m_PointModulo;
		int FrameStart = m_PointModulo * (Frame % NumFrames);
		
		Vector2 p1 =new Vector2(0,0);
		Vector2 p2 =new Vector2(0,0);
		
		int IntHit = (int)HitPoint;
		float lerp = 0;
		lerp = HitPoint - IntHit;
		if(IntHit > m_PointModulo - 2)
		{
			IntHit = m_PointModulo - 2;
			lerp = 1;
			bLastPoint = true;
		}
		if(lerp > 1.0f)
		{
			lerp = 1.0f;
		}
		
		p1.x = m_ShortPoints[(FrameStart+IntHit)*2];
		p1.y = -m_ShortPoints[(FrameStart+IntHit)*2 + 1];
		p2.x = m_ShortPoints[(FrameStart+IntHit)*2 + 2];
		p2.y = -m_ShortPoints[(FrameStart+IntHit)*2 + 3];
		p1.x += RopeTransform.x;
		p1.y += RopeTransform.y;
		p2.x += RopeTransform.x;
		p2.y += RopeTransform.y;
		
		X = (p2.x - p1.x)*lerp + p1.x;
		Y = (p2.y - p1.y)*lerp + p1.y;
		
		return bLastPoint;
	}
	
	/// <summary>
	/// Projects P onto line AB and returns the position as a fraction of AB, where 0 is A and 1 is
	/// B, kept in that range when segmentClamp is set; ClosestDist receives the distance from P.
	/// </summary>
	float GetClosestPointOnLine(Vector2 A, Vector2 B, Vector2 P, bool segmentClamp, ref float ClosestDist)
    {
        Vector2 AP = P - A;       //Vector from A to P   
        Vector2 AB = B - A;       //Vector from A to B 
 
        float magnitudeAB = AB.x*AB.x + AB.y*AB.y;     //Magnitude of AB vector (it's length squared)     
        float ABAPproduct = AP.x*AB.x + AP.y*AB.y; //The DOT product of a_to_p and a_to_b     
        float distance = ABAPproduct / magnitudeAB; //The normalized "distance" from a to your closest point  
 
		if(segmentClamp){
		    if (distance < 0)     //Check if P projection is over vectorAB     
		    {
		    	distance = 0;
		    }   
		    else if (distance > 1)   
		    {
		    	distance = 1;
		    }
		}
		
        Vector2 ClosestPoint = A + AB*distance;
        ClosestDist = (ClosestPoint - P).magnitude;
		
		return distance;
    }
}
