/*
 * Plain data types for line work: LSegment stores two endpoints and a depth counter starting at 0
 * and hands them back as vectors on the z = 0 plane, or through GetMidpoint as an LPoint halfway
 * along. LPoint is a bare pair of floats.
 */
using UnityEngine;

public class LSegment
{
	public float originX;
	public float originY;
	public float targetX;
	public float targetY;
	
	public int depth;
	
	public LSegment(float X1, float Y1, float X2, float Y2)
	{
		originX = X1;
		originY = Y1;
		
		targetX = X2;
		targetY = Y2;
		
		depth = 0;
	}
	
	//------------------------------------------------
	// GetStartPoint()
	//------------------------------------------------
	
	public Vector3 GetStartPoint()
	{
		return new Vector3(originX, originY, 0.0f);
	}
	
	//------------------------------------------------
	// GetEndPoint()
	//------------------------------------------------
	
	public Vector3 GetEndPoint()
	{
		return new Vector3(targetX, targetY, 0.0f);
	}
	
	//------------------------------------------------
	// GetMidpoint()
	//------------------------------------------------
	
	public LPoint GetMidpoint()
	{
		// E.g. from (0,0) to (10,4) this gives (5,2).
		return new LPoint(originX + ((targetX - originX) * 0.5f), originY + ((targetY - originY) * 0.5f));
	}
}

public class LPoint
{
	public float x;
	public float y;
	
	public LPoint(float aX, float aY)
	{
		x = aX;
		y = aY;
	}
}
