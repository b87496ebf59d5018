/*
 * Creates the stars prefab and, on the first Update, parents it to the named background of the map
 * at a fixed local offset, because the map is only handed in through Update. The background name
 * comes from a level attribute and defaults to the text "null". SetActive and Reset only store the
 * active flag.
 */
using UnityEngine;

public class Stars : FXEmitter
{
	private	Color					m_Colour;
	private	string					m_Background;

	//--------------------------------------------------------------------------------------
	//
	//--------------------------------------------------------------------------------------
	public							Stars()
									{
									}
	
	//--------------------------------------------------------------------------------------
	//
	//--------------------------------------------------------------------------------------
	public override void			Create(GameObject ObjectRoot, LevelComponentObject ObjectInfo)
									{
										base.Create(ObjectRoot, ObjectInfo);

										// get bg name to add to
										m_Background = ObjectInfo.GetAttributeString("background", "null");
										
										// create gfx
										m_GameObject = GamePrefabStore.instance.CreatePrefab("pfbFXStars");
										// Cleared here so that the next Update performs the
										// background parenting.
										m_bParentSet = false;
									}
	
	//--------------------------------------------------------------------------------------
	//
	//--------------------------------------------------------------------------------------
	public override void			Kill()
									{
										base.Kill();
									}
	
	//--------------------------------------------------------------------------------------
	//
	//--------------------------------------------------------------------------------------
	public override void			Reset(Map BaseMap)
									{
										base.Reset(BaseMap);
										// set active and state based ons stored active status
										SetActive(m_bOriginallyActive);
									}
	
	//--------------------------------------------------------------------------------------
	//
	//--------------------------------------------------------------------------------------
	public override void			SetActive(bool bActive)
									{
										// This only records the flag; the prefab itself is not
										// shown or hidden here.
										m_bActive = bActive;
									}
	
	//--------------------------------------------------------------------------------------
	//
	//--------------------------------------------------------------------------------------
	public override void			Update(Map BaseMap, Vector2 PlayerPos, bool bMapActive)
									{
										base.Update(BaseMap, PlayerPos, bMapActive);

										if(!m_bParentSet)
										{
											// The flag is set before parenting, so later frames
											// skip this block.
											m_bParentSet = true;
											m_GameObject.transform.parent = BaseMap.GetBackground(m_Background, 0).transform;
											// The offset is in local coordinates, so the stars
											// move with the background rather than with the level
											// root.
											m_GameObject.transform.localPosition = new Vector3(800, -200.0f, -5);
										}

									}
	
	//--------------------------------------------------------------------------------------
	//
	//--------------------------------------------------------------------------------------
	public override void			PostCreate(Map BaseMap)
									{
									// Must do to get correct map XY
									base.PostCreate(BaseMap);
									}
}
