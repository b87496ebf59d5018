/*
 * Camera region with no behaviour of its own: each override only calls the Trigger version, so
 * what it offers is the box and mode from Trigger.Create, queried through the base bounds and
 * distance helpers.
 */
using UnityEngine;
public class CameraAvoidRegion : Trigger
{
	public CameraAvoidRegion()
	{
	}
	
	//------------------------------------------------
	// Create
	//------------------------------------------------
	
	public override void Create(GameObject ObjectRoot, LevelComponentObject ObjectInfo)
	{
		// No prefab is spawned, so this trigger has no visible object and SetVisible has no effect
		// on it.
		base.Create(ObjectRoot, ObjectInfo);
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
