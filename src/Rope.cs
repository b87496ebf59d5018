using UnityEngine;
/// <summary>
/// Pendulum rope hanging from the top centre of its box. Its length is in rope units of 40 world
/// units, from the length attribute (by default the box height), floored and clamped to 3..25.
/// The box is then widened to cover the whole swing below the pivot.
/// </summary>
public class Rope : Trigger
{
	protected float m_Length;
	protected float m_Angle;
	protected float m_TimeOffset;
	protected string m_GfxType;
	
	//------------------------------------------------
	// Create
	//------------------------------------------------
	
	public override void Create(GameObject ObjectRoot, LevelComponentObject ObjectInfo)
	{
		base.Create(ObjectRoot, ObjectInfo);
		
		m_Length = ObjectInfo.GetAttributeFloat("length", m_WH.y / 40.0f);
		m_Length = Mathf.Clamp(Mathf.Floor(m_Length), 3.0f, 25.0f);
		
		m_Angle = ObjectInfo.GetAttributeFloat("angle", 25.0f);
		// Snaps to 15, 25, 35 or 45 degrees
		m_Angle = Mathf.Clamp(((Mathf.Floor((m_Angle - 15.0f) / 10.0f) * 10.0f) + 15.0f), 15.0f, 45.0f);
		
		m_TimeOffset = ObjectInfo.GetAttributeFloat("timeOffset", 0.0f);
		m_GfxType = ObjectInfo.GetAttributeString("gfxType", "rope");
		
		float PivotX = Mathf.Floor(m_XY.x + m_WH.x * 0.5f);
		float PivotY = Mathf.Floor(m_XY.y);
		
		m_GameObject = GamePrefabStore.instance.CreatePrefab("pfbRope", false);
		m_GameObject.transform.parent = ObjectRoot.transform;
		
		m_GameObject.transform.position = new Vector3(PivotX, -PivotY, 430.0f);
		
		RopeObject Rope  = m_GameObject.GetComponent(typeof(RopeObject)) as RopeObject;
		Rope.SetParams(m_Length, m_Angle, m_TimeOffset, GamePrefabStore.instance.GetMaterial(m_GfxType));
		
		// The trigger area covers the swing: a rope length either side of the pivot, and down to
		// a link below the rope's end. Its centre stays on the pivot, which GetRopeX reports.
		float Reach = m_Length * 40.0f;
		
		m_XY = new Vector2(PivotX - Reach, PivotY);
		m_WH = new Vector2(Reach * 2.0f, Reach + 40.0f);
		m_XYCentre = new Vector2(PivotX, PivotY + m_WH.y * 0.5f);
	}
	
	//------------------------------------------------
	// Reset (for restarting at a checkpoint)
	//------------------------------------------------
	
	public override void Reset(Map BaseMap)
	{
		base.Reset(BaseMap);
		
		RopeObject Rope  = GetRope();
		if (Rope != null)
		{
			Rope.Reset();
		}
	}
	
	//------------------------------------------------
	// GetRope()
	//------------------------------------------------
	
	public RopeObject GetRope()
	{
		if (m_GameObject == null)
		{
			return null;
		}
		
		return m_GameObject.GetComponent(typeof(RopeObject)) as RopeObject;
	}
	
	//------------------------------------------------
	// GetRopeTransform()
	//------------------------------------------------
	
	public Vector3 GetRopeTransform()
	{
		return m_GameObject.transform.position;
	}
}
