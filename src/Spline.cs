/*
 * Polyline path built from a level object's "polyline" attribute. Create parses the
 * space-separated "x,y" pairs into doubled, offset points and records each segment's length and
 * each point's running distance. GetSplinePos maps a fraction of the total length back to a point
 * by finding the segment that holds that distance and interpolating along it. Create must run
 * before any query, and because it clears the lists, calling it again replaces the path.
 */
using UnityEngine;
using System;
using System.Globalization;
using System.Collections.Generic;

public class Spline
{
	private string m_Name;
	private int m_StartX;
	private int m_StartY;
	
	/// <summary>
	/// Sum of all segment lengths, equal to the last entry of m_LengthOffsets.
	/// </summary>
	private float m_TotalLength;
	private List<Vector2> m_Points = new List<Vector2>();
	/// <summary>
	/// m_Points and m_LengthOffsets hold one entry per point and m_Lengths one per segment, so
	/// m_Lengths is one entry shorter.
	/// </summary>
	private List<float> m_Lengths = new List<float>();
	private List<float> m_LengthOffsets = new List<float>();
	
	//------------------------------------------------
	// Constructor
	//------------------------------------------------

	public Spline()
	{
	}

	//------------------------------------------------
	// Initial create
	//------------------------------------------------
	
	public void Create(GameObject ObjectRoot, LevelComponentObject ObjectInfo)
	{
		m_Points.Clear();
		m_Lengths.Clear();
		m_LengthOffsets.Clear();
		
		m_Name = ObjectInfo.m_Name;
		// Origins are doubled as in Trigger.Create, and each point is doubled as well before this
		// offset is added.
		m_StartX = ObjectInfo.m_X << 1;
		m_StartY = ObjectInfo.m_Y << 1;
		
		// Load the poly line from the attribute
		string VStr = ObjectInfo.GetAttributeString("polyline","0,0");
		
		// Split it into a vertex array
		string[] VStrArray = VStr.Split(new char[]{' '});
		
		// Gather up all the points
		float LengthSum = 0.0f;
		
		Vector2 LastPoint = new Vector2(0,0);
		// bFirst starts false and turns true after the first point, so only later points add a
		// segment length; the first point's running distance is 0.
		bool bFirst = false;
		
		foreach (string P in VStrArray)
		{
			string[] XYArray = P.Split(new char[]{','});
			
			// Each pair needs a comma. A pair without one, or an empty entry left by a double
			// space, throws when index 1 is read.
			float X = Convert.ToSingle(XYArray[0], CultureInfo.InvariantCulture);
			float Y = Convert.ToSingle(XYArray[1], CultureInfo.InvariantCulture);
			
			X *= 2.0f;
			Y *= 2.0f;
			
			// E.g. level origin (100,50) becomes (200,100), and the pair "10,5" becomes (220,110).
			X += m_StartX;
			Y += m_StartY;
			
			Vector2 Point = new Vector2(X,Y);
			if (bFirst == true)
			{
				float ThisSeg = (Point - LastPoint).magnitude;
				
				m_Lengths.Add(ThisSeg);
				
				LengthSum += ThisSeg;
			}
			
			m_Points.Add(Point);
			m_LengthOffsets.Add(LengthSum);
			
			LastPoint = Point;
			bFirst = true;
		}
		
		m_TotalLength = LengthSum;
	}
	
	//------------------------------------------------
	// Destroy
	//------------------------------------------------
	
	public void Kill()
	{
	}
	
	//------------------------------------------------
	// GetName()
	//------------------------------------------------
	
	public string GetName()
	{
		return m_Name;
	}
	
	//------------------------------------------------
	// GetSplinePos()
	//------------------------------------------------
	
	public Vector2 GetSplinePosOnSegment(int SegmentIdx, float TValue)
	{
		// Quick sanity check
		
		int NumPoints = m_LengthOffsets.Count;
		// Valid indices run from 0 to NumPoints-2. TValue is not clamped, so values outside 0 to 1
		// reach past the segment's ends.
		if (SegmentIdx >= NumPoints - 1)
		{
			Debug.Log("Invalid spline point");
			return new Vector2(0.0f, 0.0f);
		}
		
		Vector2 Diff = (m_Points[SegmentIdx + 1] - m_Points[SegmentIdx]) * TValue;
		Diff += m_Points[SegmentIdx];
		
		return Diff;
	}
	
	//------------------------------------------------
	// GetSplinePos()
	//------------------------------------------------
	
	public Vector2 GetSplinePos(float TValue)
	{
		// If the T value is negative its actually an interpolation towards the start of the spline, so we just convert it.
		if (TValue < 0.0f)
		{
			// E.g. -0.25 becomes 0.75, a quarter of the length back from the end.
			TValue += 1.0f;
		}
		
		// Clamping to 0.999 keeps the distance just short of the end so a segment is always found;
		// on a 200-long path, T 0.5 gives a distance of 100.
		float ActualLength = Mathf.Clamp(TValue, 0.0f, 0.999f) * m_TotalLength;
		
		int NumPoints = m_LengthOffsets.Count;
		// Fewer than two points means there is no segment to move along.
		if (NumPoints < 2)
		{
			Debug.Log("Invalid spline point");
			return new Vector2(0.0f, 0.0f);
		}
		
		// Linear searches are prone to slowing the game down, so do a binary search to get rid of this overhead
		// Only used for long ropes
		if (NumPoints > 8)
		{
			int BinSearchBegin = 0;
			// Searches segment indices 0 to NumPoints-2, where segment i covers offsets [i] to
			// [i+1].
			int BinSearchEnd = NumPoints - 2;
			
			int BinSearchMid = (BinSearchBegin + BinSearchEnd) >> 1;
			
			// Bin search	
			while (true)
			{
				// E.g. offsets 0,10,...,90 and distance 35: mid 4 starts at 40 (too far), so end
				// becomes 4 and mid 2; segment 2 ends at 30 (too near), so begin becomes 3 and mid
				// 3, which covers 30 to 40 and is found.
				if (ActualLength < m_LengthOffsets[BinSearchMid])
				{
					BinSearchEnd = BinSearchMid;
					BinSearchMid = (BinSearchBegin + BinSearchEnd) >> 1;
					
					continue;
				}
				
				if (ActualLength > m_LengthOffsets[BinSearchMid + 1])
				{
					BinSearchBegin = BinSearchMid + 1;
					BinSearchMid = (BinSearchBegin + BinSearchEnd) >> 1;
					
					continue;
				}
				
				// Found
				float BinT = (ActualLength - m_LengthOffsets[BinSearchMid]) / (m_LengthOffsets[BinSearchMid + 1] - m_LengthOffsets[BinSearchMid]);
				// BinT is the fraction through the found segment; in the trace above (35 - 30) /
				// 10 = 0.5, halfway between points 3 and 4.
				Vector2 BinDiff = (m_Points[BinSearchMid + 1] - m_Points[BinSearchMid]) * BinT;
				BinDiff += m_Points[BinSearchMid];
				
				return BinDiff;
			}
		}
		
		// Linear search to find the segment we're moving along
		for (int i=0;i<NumPoints-1;i++)
		{
			// Shared boundaries match both neighbouring segments, and the first match wins.
			if (ActualLength >= m_LengthOffsets[i] && ActualLength <= m_LengthOffsets[i+1])
			{
				float T = (ActualLength - m_LengthOffsets[i]) / (m_LengthOffsets[i + 1] - m_LengthOffsets[i]);
				Vector2 Diff = (m_Points[i + 1] - m_Points[i]) * T;
				Diff += m_Points[i];
				
				return Diff;
			}
		}
		
		// Reached only if no segment range contains the distance.
		Debug.Log("Invalid spline point - end of segment list");
		return new Vector2(0.0f, 0.0f);	
	}
	
	//------------------------------------------------
	// GetSplineTFromLength()
	//------------------------------------------------
	
	public float GetSplineTFromLength(float Length)
	{
		// Reverses the scaling in GetSplinePos: a Length of 50 on a 200-long path gives 0.25. No
		// clamp is applied.
		return Length / m_TotalLength;
	}
	
	//------------------------------------------------
	// Length
	//------------------------------------------------
	
	public float GetSplineLength()
	{
		return m_TotalLength;
	}
	
	public float GetSegmentLength(int SegmentIdx)
	{
		// SegmentIdx is a segment index, from 0 to GetNumSplinePoints()-1.
		return m_Lengths[SegmentIdx];
	}
	
	//------------------------------------------------
	// GetNumSplinePoints()
	//------------------------------------------------
	
	public int GetNumSplinePoints()
	{
		// This is the segment count from m_Lengths, one less than the number of stored points.
		int NumSegments = m_Lengths.Count;
		
		return NumSegments;
	}
	
	//------------------------------------------------
	// PostCreate - tidy up after everything has been created
	//------------------------------------------------
	
	public void PostCreate(Map BaseMap)
	{
	}
}
