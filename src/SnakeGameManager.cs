/*
 * Plain integer grid coordinates for a snake segment, and food with a type.
 */
using UnityEngine;

public class SnakePosition
{
	public int m_X;
	public int m_Y;
}

public class FoodPosition
{
	public int m_X;
	public int m_Y;
	public int m_Type;
}
