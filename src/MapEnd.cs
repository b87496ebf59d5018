/*
 * Shows an end-of-stage sprite. Once the trigger is activated, its overlay child scrolls and fades
 * in a one-second loop; Reset hides it again by clearing the activation and the loop timer.
 */
using UnityEngine;

public class MapEnd : Trigger
{
	protected float m_OverlayTimer;
	protected SimpleSprite m_OverlaySprite;
	
	public override void Create (GameObject ObjectRoot, LevelComponentObject ObjectInfo)
	{
		base.Create(ObjectRoot, ObjectInfo);
		
		m_GameObject = GamePrefabStore.instance.CreatePrefab("pfbStageEnd", false);
		m_GameObject.transform.parent = ObjectRoot.transform;
		
		m_RenderSprite = m_GameObject.GetComponent(typeof(SimpleSprite)) as SimpleSprite;
		m_GameObject.transform.position = new Vector3(Mathf.Floor(m_XY.x), Mathf.Floor(-(m_XY.y+m_WH.y)), 430f); // - weird way of doing it but will have to do
		
		// The overlay sprite must sit on the prefab's first child.
		m_OverlaySprite = m_GameObject.transform.GetChild(0).gameObject.GetComponent(typeof(SimpleSprite)) as SimpleSprite;
		m_OverlayTimer = 1.0f;
	}
	
	public override void Kill ()
	{
		base.Kill ();
	}
	
	public override void Reset (Map BaseMap)
	{
		base.Reset (BaseMap);
		m_bActivated = false;
		m_OverlayTimer = 1.0f;
	}

	public override void Update (Map BaseMap, bool bMapActive)
	{
		base.Update (BaseMap, bMapActive);
		
		float dt = 0.01666667f;
		
		if(m_bActivated == true)
		{
			m_OverlayTimer += dt*1.0f;
			
			// Time counts down from 1 to 0 within each second; the scroll is then snapped to
			// 2-unit steps, so Time 0.5 gives 90.
			float Time = m_OverlayTimer%1.0f;
			Time = 1.0f-Time;
			
			float ScrollDistance = Time * 180.0f;
			float ScaleFactor = 1.0f;
			if(m_OverlayTimer < 0.2f)
			{
				ScaleFactor = Time*5.0f;
			}
			else if(Time > 0.8f)
			{
				// Fades in over the first 0.2 s of each loop; Time 0.9 gives alpha 0.5.
				ScaleFactor = (1.0f-Time)*5.0f;
			}
			
			int ScrollCount = (int)ScrollDistance/2;
			ScrollDistance = ScrollCount*2.0f;
			
			m_OverlaySprite.SetColor( new Color(1.0f,1.0f,1.0f,ScaleFactor) );
			// The overlay moves from y -60 up to 120, while the 20x25 source rectangle's y follows
			// ScrollDistance/2 - 1, from 89 down to -1.
			m_OverlaySprite.gameObject.transform.localPosition = new Vector3(0.0f, -ScrollDistance+120.0f, -0.5f);
			m_OverlaySprite.SetLowerLeftPixelAndDimensions(80, (int)((ScrollDistance/2.0f)-1), 20, 25);
			m_OverlaySprite.gameObject.SetActive(true);
		}
		else
		{
			m_OverlaySprite.gameObject.SetActive(false);
		}
	}
	
	public override void PostCreate (Map BaseMap)
	{
		base.PostCreate (BaseMap);
	}
}
