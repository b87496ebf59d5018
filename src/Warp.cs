using UnityEngine;
/// <summary>
/// Warp (mode warp) and arrival point (mode warpTarget). A warp's target attribute names the
/// trigger it sends the player to, found once every trigger exists. A warp with no target, as an
/// arrival point, never takes the player. Using a warp sets the save flag named by flagName, if any.
/// </summary>
public class Warp : Trigger
{
	protected string m_TargetName;
	protected Warp m_Destination;
	
	//------------------------------------------------
	// Create
	//------------------------------------------------
	
	public override void Create(GameObject ObjectRoot, LevelComponentObject ObjectInfo)
	{
		base.Create(ObjectRoot, ObjectInfo);
		
		m_TargetName = ObjectInfo.GetAttributeString("target", "null");
		m_Destination = null;
	}
	
	//------------------------------------------------
	// Reset (for restarting at a checkpoint)
	//------------------------------------------------
	
	public override void Reset(Map BaseMap)
	{
		base.Reset(BaseMap);
		
		SetActivated(false);
	}
	
	//------------------------------------------------
	// PostCreate - tidy up after everything has been created
	//------------------------------------------------
	
	public override void PostCreate(Map BaseMap)
	{
		base.PostCreate(BaseMap);
		
		if (m_TargetName != "null")
		{
			m_Destination = BaseMap.GetTrigger(m_TargetName) as Warp;
			
			if (m_Destination == null)
			{
				Helpers.AddError("Warp '" + m_Name + "' has no warp or warpTarget named '" + m_TargetName + "'");
			}
		}
	}
	
	//------------------------------------------------
	// GetDestination()
	//------------------------------------------------
	
	public Warp GetDestination()
	{
		return m_Destination;
	}
	
	//------------------------------------------------
	// SetWarpUsed()
	//------------------------------------------------
	
	public void SetWarpUsed()
	{
		SetActivated(true);
		
		if (m_FlagName != "null")
		{
			SaveManager.instance.SetFlag(m_FlagName, 1);
		}
	}
}
