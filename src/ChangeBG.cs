/*
 * Background-change trigger with no behaviour of its own: each override calls through to Trigger,
 * whose Create reads the bg attribute (default "null") that GetBGName returns and
 * StoreCurrentBackground can overwrite.
 */
using UnityEngine;
public class ChangeBG : Trigger
{
	public ChangeBG()
	{
	}
	
	//------------------------------------------------
	// Create
	//------------------------------------------------
	
	public override void Create(GameObject ObjectRoot, LevelComponentObject ObjectInfo)
	{
		// No game object is created, so the trigger is only a box plus the attributes parsed by
		// the base.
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
