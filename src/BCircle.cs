using UnityEngine;

/// <summary>
/// Circle data, a centre and a radius, tested by BBox.IsIntersecting; set the fields directly or
/// through Set.
/// </summary>
public class BCircle
{
    public float m_X;
    public float m_Y;
    public float m_Radius;

    public BCircle(float X,float Y,float Radius)
    {
        Set(X, Y, Radius);
    }
    public BCircle()
    {
    }
    public void Set(float X, float Y, float Radius)
    {
        m_X = X;
        m_Y = Y;
        m_Radius = Radius;
    }
}
