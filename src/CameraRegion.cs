/*
 * Camera region that carries a camera offset from the level object: Create loads offsetX and
 * offsetY and doubles them, and GetRegionOffset hands that pair to the caller. The remaining
 * overrides only defer to Trigger.
 */
using UnityEngine;
public class CameraRegion : Trigger
{
	protected float m_OffsetX;
	protected float m_OffsetY;
	
	public CameraRegion()
	{
	}
	
	//------------------------------------------------
	// Create
	//------------------------------------------------
	
	public override void Create(GameObject ObjectRoot, LevelComponentObject ObjectInfo)
	{
		base.Create(ObjectRoot, ObjectInfo);
		
		// Missing attributes default to zero, meaning no offset.
		m_OffsetX = ObjectInfo.GetAttributeFloat("offsetX", 0.0f);
		m_OffsetY = ObjectInfo.GetAttributeFloat("offsetY", 0.0f);

		// Scaled by two like the positions in Trigger.Create (m_X << 1), so an offsetX of 15 is
		// stored as 30.
		m_OffsetX *= 2.0f;
		m_OffsetY *= 2.0f;
	}
	
	//------------------------------------------------
	// GetRegionOffset()
	//------------------------------------------------
	
	public void GetRegionOffset(ref Vector2 OutOffset)
	{
		// Writes into the caller's vector instead of returning one; only x and y are set.
		OutOffset.x = m_OffsetX;
		OutOffset.y = m_OffsetY;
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
}
