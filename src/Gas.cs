/*
 * Places two particle prefabs, a smoke column and a bubble layer, at the bottom centre of the
 * emitter's rectangle under the level root, then tunes both from the rectangle's size. Create
 * clamps the height first, positions the prefabs and then calls SetupGasSmokeFX, which reads the
 * same m_WH, so the clamp must come before the setup call. Both emitters take their emission rate
 * from the rectangle's area and their lifetime from its height, and the rate is halved on machines
 * that are not high powered. The other overrides only forward to the base class.
 */
using UnityEngine;

public class Gas : FXEmitter
{
	//--------------------------------------------------------------------------------------
	//
	//--------------------------------------------------------------------------------------
	public							Gas()
									{
									}
	
	//--------------------------------------------------------------------------------------
	//
	//--------------------------------------------------------------------------------------
	public override void			Create(GameObject ObjectRoot, LevelComponentObject ObjectInfo)
									{
										base.Create(ObjectRoot, ObjectInfo);

										// only appropriate to have this element longer than XX, with match FX
										if(m_WH.y < 120.0f)
											m_WH.y = 120.0f;

										m_GameObject = GamePrefabStore.instance.CreatePrefab("pfbFXGasSmoke");
										m_GameObject.transform.parent = ObjectRoot.transform;
										// Both prefabs sit at the horizontal centre of the bottom
										// edge: x is the floored centre, and y is the floored,
										// negated bottom (top plus height). The bubbles use z 405
										// against the smoke's 400.
										m_GameObject.transform.position = new Vector3(Mathf.Floor(m_XY.x + (m_WH.x * 0.5f)), Mathf.Floor(-((m_XY.y + m_WH.y))), 400);
										m_GameObjectChild = GamePrefabStore.instance.CreatePrefab("pfbFXGasSmokeBubbles");
										m_GameObjectChild.transform.parent = ObjectRoot.transform;
										m_GameObjectChild.transform.position = new Vector3(Mathf.Floor(m_XY.x + (m_WH.x * 0.5f)), Mathf.Floor(-((m_XY.y + m_WH.y))), 405);
										SetupGasSmokeFX();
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
	private void					SetupGasSmokeFX()
									{
										// The power check applies to both emitters below, not just
										// the smoke.
										float ScaleRate = 1.0f;
										if(!Helpers.IsHighPowered())
										{
											ScaleRate = 0.5f;
										}
										// work out the length
										ParticleSystem Emitter = m_GameObject.GetComponent(typeof(ParticleSystem)) as ParticleSystem;
										if(Emitter != null)
										{
											// Only the width is scaled, in 40-unit steps, so an
											// 80-wide area scales by 2 while the height scale
											// stays 1.
											float ScaleX = m_WH.x / 40.0f;
											float ScaleY = 1.0f;
											m_GameObject.transform.localScale = new Vector3(ScaleX, ScaleY, 1.0f);
											float ThisArea = m_WH.x * m_WH.y;
											// For 80 by 120 the area is 9600, and 9600 / 6400 =
											// 1.5; times 7 that gives 10.5 particles per second
											// (5.25 when halved), and the lifetime is 2.3 × (120 /
											// 120) = 2.3 seconds. A 240 height doubles the
											// lifetime to 4.6 seconds.
											float BaseEmissionRate = ThisArea / (80.0f * 80.0f);
											float MatchingHeight = m_WH.y / 120.0f;
											BaseEmissionRate *= 7.0f;
											Emitter.emissionRate = BaseEmissionRate * ScaleRate;
											Emitter.startLifetime = 2.3f * MatchingHeight;
											// grow from the base
											Emitter.Simulate(4.0f);
											Emitter.Play();
											// Set the direction
											m_GameObject.transform.eulerAngles = new Vector3(270, 0, 0);
										}

										Emitter = m_GameObjectChild.GetComponent(typeof(ParticleSystem)) as ParticleSystem;
										if(Emitter != null)
										{
											float ScaleX = m_WH.x / 40.0f;
											float ScaleY = 1.0f;
											m_GameObjectChild.transform.localScale = new Vector3(ScaleX, ScaleY, 1.0f);
											float ThisArea = m_WH.x * m_WH.y;
											float BaseEmissionRate = ThisArea / (80.0f * 80.0f);
											float MatchingHeight = m_WH.y / 120.0f;
											// Bubbles only gain lifetime for height beyond 120: a
											// height of 120 gives 0 extra and a 1.4 second
											// lifetime, while 240 gives 1 and 1.4 + 0.8 = 2.2
											// seconds. The clamp keeps the value from going
											// negative.
											MatchingHeight -= 1.0f;
											if(MatchingHeight < 0)
												MatchingHeight = 0;
											// The bubbles use 3.3 per 6400 units of area instead
											// of 7, so the 80 by 120 case gives 4.95 per second
											// before the power scale.
											BaseEmissionRate *= 3.3f;
											Emitter.emissionRate = BaseEmissionRate * ScaleRate;
											Emitter.startLifetime = 1.4f + (MatchingHeight * 0.8f);
											Emitter.Play();
											// Set the direction
											m_GameObjectChild.transform.eulerAngles = new Vector3(270, 0, 0);
										}
									}
}
