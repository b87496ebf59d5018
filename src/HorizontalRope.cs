/*
 * Rope trigger whose box is rebuilt around the spawned rope. Create reads and clamps the width,
 * spawns the rope prefab and gives its RopeObject the width and a material, then moves the box 80
 * units down and resizes it to the rope's span. Reset resets that RopeObject, and GetRope and
 * GetRopeTransform expose it.
 */
using UnityEngine;
public class HorizontalRope : Trigger
{
	protected float m_Width;
	protected float m_Angle;
	protected float m_TimeOffset;
	protected string m_GfxType;
	
	public HorizontalRope()
	{
	}
	
	//------------------------------------------------
	// Create
	//------------------------------------------------
	
	public override void Create(GameObject ObjectRoot, LevelComponentObject ObjectInfo)
	{
		base.Create(ObjectRoot, ObjectInfo);
		
		// The width is scaled by 1.5, floored and kept between 3 and 25; the default 8 gives 12,
		// so the box below becomes 480 units wide.
		m_Width = ObjectInfo.GetAttributeFloat("width", 8.0f) * 1.5f;
		m_Width = Mathf.Clamp(Mathf.Floor(m_Width), 3.0f, 25.0f);
		
		m_Angle = ObjectInfo.GetAttributeFloat("angle", 25.0f);
		// Snaps the angle down to 15, 25, 35 or 45; e.g. 32 gives floor(1.7) = 1, so 25.
		m_Angle = Mathf.Clamp(((Mathf.Floor((m_Angle - 15.0f) / 10.0f) * 10.0f) + 15.0f), 15.0f, 45.0f);
		
		m_TimeOffset = ObjectInfo.GetAttributeFloat("timeOffset", 0.0f);
		m_GfxType = ObjectInfo.GetAttributeString("gfxType", "rope");
		
		m_GameObject = GamePrefabStore.instance.CreatePrefab("pfbRope", false);
		m_GameObject.transform.parent = ObjectRoot.transform;
		
		m_GameObject.transform.position = new Vector3(Mathf.Floor(m_XY.x + 20.0f), Mathf.Floor(-(m_XY.y + 80.0f)), 430.0f);
		
		RopeObject Rope  = m_GameObject.GetComponent(typeof(RopeObject)) as RopeObject;
		// The material is looked up by the gfxType attribute (default "rope"). Rope is used
		// without a null check, so the prefab must carry a RopeObject.
		Rope.SetHorizontalParams(m_Width, GamePrefabStore.instance.GetMaterial(m_GfxType));
		
		// Lower the XY and set the width and height of the trigger area to match the rope
		
		m_XY.y += 80.0f;
		m_WH.x = m_Width * 40.0f;
		
		// Not needed
		m_Angle = 70.0f;
		// The box ends up 90 units high, and the centre is recomputed from the moved XY and the
		// new size.
		m_WH.y = 90.0f;
		
		m_XYCentre = m_XY + m_WH * 0.5f;
	}
	
	//------------------------------------------------
	// Destroy
	//------------------------------------------------
	
	public override void Kill()
	{
		base.Kill();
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
	// Update
	//------------------------------------------------
	
	public override void Update(Map BaseMap, bool bMapActive)
	{
		base.Update(BaseMap, bMapActive);
	}
	
	//------------------------------------------------
	// PostCreate - tidy up after everything has been created
	//------------------------------------------------
	
	public override void PostCreate(Map BaseMap)
	{
		base.PostCreate(BaseMap);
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
		
		// Returns null once Kill has cleared m_GameObject, and also when the prefab has no
		// RopeObject.
		return m_GameObject.GetComponent(typeof(RopeObject)) as RopeObject;
	}
	
	//------------------------------------------------
	// GetRopeTransform()
	//------------------------------------------------
	
	public Vector3 GetRopeTransform()
	{
		// Unlike GetRope there is no null check, so this must not be called after Kill.
		return m_GameObject.transform.position;

	}
}
