/*
 * Spawns a falling sand prefab just above the top-left corner of the emitter's rectangle and a
 * puffs prefab at its bottom-left corner. It then sets the falling system's particle lifetime to
 * the time needed to fall the rectangle's height plus 30. Only the main system is tuned here; the
 * puffs prefab keeps its own settings.
 */
using UnityEngine;

public class Sand : FXEmitter
{
	//--------------------------------------------------------------------------------------
	//
	//--------------------------------------------------------------------------------------
	public							Sand()
									{
									}
	
	//--------------------------------------------------------------------------------------
	//
	//--------------------------------------------------------------------------------------
	public override void			Create(GameObject ObjectRoot, LevelComponentObject ObjectInfo)
									{
										base.Create(ObjectRoot, ObjectInfo);

										m_GameObject = GamePrefabStore.instance.CreatePrefab("pfbFXSand");
										m_GameObject.transform.parent = ObjectRoot.transform;
										// Negating y + -20 puts the source 20 world units above
										// the top edge, and x is the left edge rather than the
										// centre.
										m_GameObject.transform.position = new Vector3(Mathf.Floor(m_XY.x), Mathf.Floor(-((m_XY.y + -20.0f))), 400);
										m_GameObjectChild = GamePrefabStore.instance.CreatePrefab("pfbFXSandPuffs");
										m_GameObjectChild.transform.parent = ObjectRoot.transform;
										// The puffs sit at the bottom edge, at z 380 rather than
										// 400.
										m_GameObjectChild.transform.position = new Vector3(Mathf.Floor(m_XY.x), Mathf.Floor(-((m_XY.y + (m_WH.y)))), 380);
										SetupSandFX();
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
	
	//--------------------------------------------------------------------------------------
	//
	//--------------------------------------------------------------------------------------
	private void					SetupSandFX()
									{
										// work out the length
										ParticleSystem Emitter = m_GameObject.GetComponent(typeof(ParticleSystem)) as ParticleSystem;
										if(Emitter != null)
										{									
											float Height = m_WH.y + 30.0f;
											// The lifetime is t = sqrt(2h / a) with a = 294.3, the
											// time to fall h from rest under constant
											// acceleration. A 117-high area gives h = 147 and a
											// lifetime of about 1.0 second.
											float Time = Mathf.Sqrt((2.0f * Height) / 294.3f);
											Emitter.startLifetime = Time;
											// The 2 second prewarm means sand is already falling
											// when the effect first shows.
											Emitter.Simulate(2.0f);
											Emitter.Play();
										}
									}
}
