/*
 * Spawns the leaves particle prefab under the level root at the centre of the emitter's rectangle,
 * with no further tuning; the other overrides only forward to the base class.
 */
using UnityEngine;

public class Leaves : FXEmitter
{
	//--------------------------------------------------------------------------------------
	//
	//--------------------------------------------------------------------------------------
	public							Leaves()
									{
									}
	
	//--------------------------------------------------------------------------------------
	//
	//--------------------------------------------------------------------------------------
	public override void			Create(GameObject ObjectRoot, LevelComponentObject ObjectInfo)
									{
										// This call runs before the placement below, which reads
										// the inherited m_XY and m_WH.
										base.Create(ObjectRoot, ObjectInfo);
										
										m_GameObject = GamePrefabStore.instance.CreatePrefab("pfbFXLeaves");
										m_GameObject.transform.parent = ObjectRoot.transform;
										// World x is the floored horizontal centre, and world y is
										// the floored, negated vertical centre, so map y and world
										// y run in opposite directions. The z value of 400 is the
										// same depth used by the Rain, Vent and Gas smoke prefabs.
										m_GameObject.transform.position = new Vector3(Mathf.Floor(m_XY.x + (m_WH.x * 0.5f)), Mathf.Floor(-((m_XY.y + (m_WH.y * 0.5f)))), 400);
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
