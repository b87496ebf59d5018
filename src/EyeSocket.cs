/*
 * Attachment-point trigger whose only behaviour beyond Trigger is in Reset: a checkpoint restart
 * clears m_bActivated, so a socket switched on through SetActivated comes back switched off.
 */
using UnityEngine;
public class EyeSocket : Trigger
{
	public EyeSocket()
	{
	}
	
	//------------------------------------------------
	// Create
	//------------------------------------------------
	
	public override void Create(GameObject ObjectRoot, LevelComponentObject ObjectInfo)
	{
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
		// The base Reset is empty. Clearing the flag directly leaves m_AnimFrame as it was, unlike
		// SetActivated(false), which also zeroes it.
		base.Reset(BaseMap);
		
		// Always turn off
		m_bActivated = false;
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
