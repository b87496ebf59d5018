/*
 * Creates the vent smoke prefab centred on the emitter's rectangle under the level root, but only
 * on high-powered machines; otherwise m_GameObject is not assigned here. The other overrides just
 * forward to the base class.
 */
using UnityEngine;

public class Vent : FXEmitter
{
	//--------------------------------------------------------------------------------------
	//
	//--------------------------------------------------------------------------------------
	public							Vent()
									{
									}
	
	//--------------------------------------------------------------------------------------
	//
	//--------------------------------------------------------------------------------------
	public override void			Create(GameObject ObjectRoot, LevelComponentObject ObjectInfo)
									{
										// This call runs first, because the placement below reads
										// the inherited position and size.
										base.Create(ObjectRoot, ObjectInfo);

										if(Helpers.IsHighPowered())
										{
											// Low powered machines won't create this FX.

											m_GameObject = GamePrefabStore.instance.CreatePrefab("pfbFXVentSmoke");
											m_GameObject.transform.parent = ObjectRoot.transform;
											// The smoke sits at the floored centre of the
											// rectangle with y negated, at z 400, the same point
											// and depth the Leaves and Rain prefabs use.
											m_GameObject.transform.position = new Vector3(Mathf.Floor(m_XY.x + (m_WH.x * 0.5f)), Mathf.Floor(-((m_XY.y + (m_WH.y * 0.5f)))), 400);
										}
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
	public override void			Update(Map BaseMap, Vector2 PlayerPos, bool bMapActive)
									{
										base.Update(BaseMap, PlayerPos, bMapActive);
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
