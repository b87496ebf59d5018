/*
 * Parses an intensity and an RGBA colour string from the level object and spawns the rising mist
 * prefab centred on the emitter's rectangle, at depth 470 and rotated about z by m_StartAngle.
 * SetupRisingMistFX then scales the single root particle system to the rectangle and sets its
 * colour and rate. Parsing has to happen in Create before the setup call, because setup reads
 * m_Colour and m_Intensity. Update, Kill and PostCreate only forward to the base class.
 */
using UnityEngine;

public class RisingMist : FXEmitter
{
	private	Color					m_Colour;
	private float					m_Intensity;
	//--------------------------------------------------------------------------------------
	//
	//--------------------------------------------------------------------------------------
	public							RisingMist()
									{
									}
	
	//--------------------------------------------------------------------------------------
	//
	//--------------------------------------------------------------------------------------
	public override void			Create(GameObject ObjectRoot, LevelComponentObject ObjectInfo)
									{
										base.Create(ObjectRoot, ObjectInfo);

										// store attribs
										m_Intensity	= ObjectInfo.GetAttributeFloat("intensity", 5.0f);
										// Intensity defaults to 5 and multiplies the area-based
										// rate in setup.
										string ColourStr = ObjectInfo.GetAttributeString("colour", "255,255,255,140");
									
										// convet colour					
										string[] Component = ColourStr.Split(new char[] {','});
										// Only exactly four comma-separated parts replace this
										// default of white at alpha 140/255. Each part is divided
										// by 255, so "255,128,0,255" gives (1, about 0.502, 0, 1).
										// Any other count logs and records an error and keeps the
										// default.
										m_Colour = new Color(255.0f/255.0f, 255.0f/255.0f, 255.0f/255.0f, 140.0f/255.0f);
										if(Component.Length == 4)
											{
											m_Colour.r = System.Convert.ToSingle(Component[0]) / 255.0f;
											m_Colour.g = System.Convert.ToSingle(Component[1]) / 255.0f;
											m_Colour.b = System.Convert.ToSingle(Component[2]) / 255.0f;
											m_Colour.a = System.Convert.ToSingle(Component[3]) / 255.0f;
											}
										else
											{
											Debug.LogError("Colour value on rising mist emitter wrong!");
											Helpers.AddError("Colour value on rising mist emitter wrong!");
											}

										// create gfx
										m_GameObject = GamePrefabStore.instance.CreatePrefab("pfbFXRisingMist");
										m_GameObject.transform.parent = ObjectRoot.transform;
										// The mist is centred on the rectangle, using the floored
										// x centre and the floored, negated y centre.
										m_GameObject.transform.position = new Vector3(Mathf.Floor(m_XY.x + (m_WH.x * 0.5f)), Mathf.Floor(-((m_XY.y + (m_WH.y * 0.5f)))), 470);
										m_GameObject.transform.eulerAngles = new Vector3(0, 0, m_StartAngle);
										
										// setup properties of the FX
										SetupRisingMistFX();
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
	private	void					SetupRisingMistFX()
									{
									float ScaleRate = 1.0f;
									// Low-power machines get 65 percent of the rate.
									if(!Helpers.IsHighPowered())
										{
										ScaleRate = 0.65f;
										}
										
									// work out the length
									ParticleSystem Emitter = m_GameObject.GetComponent(typeof(ParticleSystem)) as ParticleSystem;
									if(Emitter != null)
										{
										float ScaleX = m_WH.x/40.0f;
										// can just about manage 40x40... no more
										float ScaleY = m_WH.y/40.0f;
										m_GameObject.transform.localScale = new Vector3(ScaleX, ScaleY, 1.0f);
										float ThisArea = m_WH.x * m_WH.y;
										// make some base
										float BaseEmissionRate = ThisArea / 145600.0f;
										// With the defaults, a 400 by 364 area gives 145600 /
										// 145600 × 5 = 5 particles per second, or 3.25 on low
										// power. Halving the width halves the rate.
										BaseEmissionRate *= m_Intensity;
										Emitter.startColor = m_Colour;
										Emitter.emissionRate = BaseEmissionRate * ScaleRate;
										// fill screen
										Emitter.Simulate(6.0f);
										// Play runs after the 6 second prewarm above, so the first
										// visible frame already holds six seconds of particles
										// emitted at this rate.
										Emitter.Play();
										}
									}
}
