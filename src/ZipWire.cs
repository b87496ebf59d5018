using UnityEngine;
/// <summary>
/// Zip wire strung across its box, from a top corner down to the opposite bottom corner: from the
/// top left when direction is right (the default), from the top right when it is left. Its width
/// and height in rope units of 40 world units are the box's.
/// </summary>
public class ZipWire : Trigger
{
	protected float m_Width;
	protected float m_Height;
	protected string m_GfxType;
	
	//------------------------------------------------
	// Create
	//------------------------------------------------
	
	public override void Create(GameObject ObjectRoot, LevelComponentObject ObjectInfo)
	{
		base.Create(ObjectRoot, ObjectInfo);
		
		m_Width = m_WH.x / 40.0f;
		m_Height = m_WH.y / 40.0f;
		m_GfxType = ObjectInfo.GetAttributeString("gfxType", "rope");
		
		float PivotX = m_XY.x;
		if (m_bFacingRight == false)
		{
			PivotX += m_WH.x;
		}
		
		m_GameObject = GamePrefabStore.instance.CreatePrefab("pfbRope", false);
		m_GameObject.transform.parent = ObjectRoot.transform;
		
		m_GameObject.transform.position = new Vector3(Mathf.Floor(PivotX), Mathf.Floor(-m_XY.y), 430.0f);
		
		RopeObject Rope  = m_GameObject.GetComponent(typeof(RopeObject)) as RopeObject;
		Rope.SetZipWireParams(m_Width, m_Height, m_bFacingRight, GamePrefabStore.instance.GetMaterial(m_GfxType));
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
