/*
 * Axis-aligned rectangle stored as min and max corners. It offers overlap tests against another
 * box, a square or a BCircle, plus centre and distance queries.
 */
using UnityEngine;

public class BBox
{
    public float m_MinX, m_MinY;
    public float m_MaxX, m_MaxY;
    public BBox(float X, float Y, float W, float H)
    {
        Set(X, Y, W, H);
    }
    public BBox()
    {

    }
    public void Log()
    {
        Debug.Log(m_MinX + " " + m_MinY + " " + m_MaxX + " " + m_MaxY + " ");
    }
    public float GetCentreX()
    {
        return ((m_MinX + m_MaxX) / 2f);
    }
    public float GetCentreY()
    {
        return ((m_MinY + m_MaxY) / 2f);
    }
    /// <summary>
    /// A negative width or height is flipped so that min stays below max: Set(10, 0, -4, 2) gives X
    /// 6..10 and Y 0..2.
    /// </summary>
    public void Set(float X, float Y, float W, float H)
    {
        m_MinX = X;
        m_MinY = Y;
        m_MaxX = X + W;
        m_MaxY = Y + H;
        if (W < 0f)
        {
            m_MinX = m_MaxX;
            m_MaxX = X;
        }
        if (H < 0f)
        {
            m_MinY = m_MaxY;
            m_MaxY = Y;
        }
    }
    /// <summary>
    /// Edges that only touch count as intersecting, because only a strict gap returns false.
    /// </summary>
    public bool IsIntersecting(BBox TestBox)
    {
        if (TestBox.m_MinX > this.m_MaxX ||
            TestBox.m_MaxX < this.m_MinX ||
            TestBox.m_MinY > this.m_MaxY ||
            TestBox.m_MaxY < this.m_MinY)
        {
            return false;
        }
        return true;
    }
    /// <summary>
    /// Treats (AX, AY) as the min corner of a square with side Size.
    /// </summary>
    public bool IsIntersecting(float AX, float AY, float Size)
    {
        if (AX > this.m_MaxX ||
            (AX + Size) < this.m_MinX ||
            AY > this.m_MaxY)
             return false;
		else if((AY + Size) < this.m_MinY)
        {
            return false;
        }
        return true;
    }
    /// <summary>
    /// Squared distance from Pos to the box centre, which avoids a square root.
    /// </summary>
    public float DistanceToSqr(Vector2 Pos)
    {
        float CX = (this.m_MinX + this.m_MaxX) / 2f;
        float CY = (this.m_MinY + this.m_MaxY) / 2f;
        return (Pos - new Vector2(CX, CY)).sqrMagnitude;

    }
    /// <summary>
    /// Works from the box centre with absolute offsets, so one quadrant covers all four.
    /// </summary>
    public bool IsIntersecting(BCircle TestCircle)
    {
        float RectCX = (this.m_MinX + this.m_MaxX) / 2f;
        float RectCY = (this.m_MinY + this.m_MaxY) / 2f;
        float RectWidth = (this.m_MaxX - this.m_MinX);
        float RectHeight = (this.m_MaxY - this.m_MinY);

        float CircleDistX = Mathf.Abs(TestCircle.m_X - RectCX);
        float CircleDistY = Mathf.Abs(TestCircle.m_Y - RectCY);

        // A circle centre farther than half the size plus the radius on either axis cannot
        // overlap.
        if (CircleDistX > (RectWidth / 2f + TestCircle.m_Radius)) { return false; }
        if (CircleDistY > (RectHeight / 2f + TestCircle.m_Radius)) { return false; }

        // After the checks above, a centre within the box's span on either axis means overlap.
        if (CircleDistX <= (RectWidth / 2f)) { return true; }
        if (CircleDistY <= (RectHeight / 2f)) { return true; }

        // The remaining case is near a corner, so compare the squared distance to that corner with
        // the radius squared. With half-size 5 by 5 and a circle at offset (8, 9) with radius 5:
        // 3² + 4² = 25 ≤ 25, so true.
        float CornerDistSQ_Dist = Mathf.Pow((CircleDistX - RectWidth / 2),2) + Mathf.Pow((CircleDistY - RectHeight / 2),2);
        if(CornerDistSQ_Dist <= (TestCircle.m_Radius*TestCircle.m_Radius))
            return true;

        return false;

    }

}
