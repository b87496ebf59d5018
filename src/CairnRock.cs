/*
 * Visible rock trigger: Create spawns the rock sprite prefab and shrinks the trigger box to one 40
 * by 40 cell whose bottom edge stays where the level data put it, and Update shows or hides the
 * sprite every frame from the map's rock-collected flag, so the rock comes back if that flag is
 * cleared.
 */
using UnityEngine;
public class CairnRock : Trigger
{
	public CairnRock()
	{
	}
	
	//------------------------------------------------
	// Create
	//------------------------------------------------
	
	public override void Create(GameObject ObjectRoot, LevelComponentObject ObjectInfo)
	{
		base.Create(ObjectRoot, ObjectInfo);
		
		m_GameObject = GamePrefabStore.instance.CreatePrefab("pfbCairnRock", false);
		m_GameObject.transform.parent = ObjectRoot.transform;
		m_RenderSprite = m_GameObject.GetComponent(typeof(SimpleSprite)) as SimpleSprite;
		
		// Make unit size
		m_StartY += m_StartH;
		
		m_StartW = 40;
		m_StartH = 40;
		
		// Moving StartY to the bottom edge first and then back up by the new height keeps the
		// bottom fixed; e.g. Y 200 with height 120 gives bottom 320, so Y becomes 280 for the
		// 40-high box.
		m_StartY -= m_StartH;

		// The base built m_XY, m_WH and the centre from the old size, so all three are rebuilt
		// here.
		m_XY = new Vector2(m_StartX, m_StartY);
		m_WH = new Vector2(m_StartW, m_StartH);
		
		m_XYCentre = m_XY + m_WH * 0.5f;
		
		m_GameObject.transform.position = new Vector3(Mathf.Floor(m_XY.x), Mathf.Floor(-(m_XY.y + m_WH.y)), 430.0f);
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
		
		// Only show me if we haven't already collected it
		if (BaseMap.GetRockCollected() == true)
		{
			SetVisible(false);
		}
		else
		{
			SetVisible(true);
		}
	}
	
	//------------------------------------------------
	// PostCreate - tidy up after everything has been created
	//------------------------------------------------
	
	public override void PostCreate(Map BaseMap)
	{
		base.PostCreate(BaseMap);
	}
}
