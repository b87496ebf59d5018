/*
 * Trigger type with no behaviour of its own: every override forwards straight to Trigger, so its
 * box, mode and the fxName, fxActive and flagName values all come from Trigger.Create and are read
 * back through the base getters such as GetFXName and GetFXActive.
 */
using UnityEngine;
public class ActivateFX : Trigger
{
	public ActivateFX()
	{
	}
	
	//------------------------------------------------
	// Create
	//------------------------------------------------
	
	public override void Create(GameObject ObjectRoot, LevelComponentObject ObjectInfo)
	{
		// The base reads the size, mode and FX attributes. No prefab is created here, so
		// m_GameObject stays null and Kill has nothing to destroy.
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
