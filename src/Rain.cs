/*
 * Spawns the rain prefab at the centre of the emitter's rectangle under the level root, then
 * SetupRainFX sizes it and sets the emission of every particle system in the prefab from the
 * rectangle's area. Only the parent object is scaled, so all its emitters share one scale and each
 * gets the same rate.
 */
using UnityEngine;

public class Rain : FXEmitter
{
	//--------------------------------------------------------------------------------------
	//
	//--------------------------------------------------------------------------------------
	public							Rain()
									{
									}
	
	//--------------------------------------------------------------------------------------
	//
	//--------------------------------------------------------------------------------------
	public override void			Create(GameObject ObjectRoot, LevelComponentObject ObjectInfo)
									{
										base.Create(ObjectRoot, ObjectInfo);
										m_GameObject = GamePrefabStore.instance.CreatePrefab("pfbFXRain");
										m_GameObject.transform.parent = ObjectRoot.transform;
										m_GameObject.transform.position = new Vector3(Mathf.Floor(m_XY.x + (m_WH.x * 0.5f)), Mathf.Floor(-((m_XY.y + (m_WH.y * 0.5f)))), 400);
										SetupRainFX();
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
	private	void					SetupRainFX()
									{
									// Get all children as we have two emitters
									ParticleSystem[] Emitters = m_GameObject.GetComponentsInChildren<ParticleSystem>();
									// GetComponentsInChildren includes the root object's own
									// system if it has one, and the loop assigns identical values
									// on every pass.
									foreach(ParticleSystem Emitter in Emitters)
										{
										// work out the length									
										float ScaleX = m_WH.x/(20*2);
										// above 330 height, make the fx over 330 a tale at the bottom with more intensity
										float ScaleY = (m_WH.y - 330) / (20.0f * 2.0f);
										// Only height beyond 330 adds vertical scale, in 40-unit
										// steps: a height of 410 gives (410 - 330) / 40 = 2, and
										// anything up to 370 ends at the minimum of 1.
										if(ScaleY < 1.0f)
											ScaleY = 1.0f; // minimum size mipoff
										m_GameObject.transform.localScale = new Vector3(ScaleX, ScaleY, 1.0f);
										float ThisArea = m_WH.x * m_WH.y;
										// make some base
										float BaseEmissionRate = ThisArea / 145600.0f;
										// The rate is 75 per 145600 units of area, so 400 by 364
										// gives exactly 75 per second and 200 by 364 gives 37.5.
										// No low-power scaling is applied to this rate.
										BaseEmissionRate *= 75.0f;
										Emitter.emissionRate = BaseEmissionRate;
										Emitter.Play();
										}//for Emitters
									}
}
