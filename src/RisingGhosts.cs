/*
 * Reads an intensity and an RGBA colour string from the level object, then spawns the rising
 * ghosts prefab at the rectangle's centre, rotated by m_StartAngle. It configures two particle
 * systems, one on the root and one on its first child. Both share the parsed colour and a 6 second
 * prewarm, with rates derived from area and intensity, and the root emits an eighth as fast as the
 * child. Create must finish parsing before SetupRisingGhostsFX runs, because that method reads
 * m_Colour and m_Intensity.
 */
using UnityEngine;

public class RisingGhosts : FXEmitter
{
	private	Color					m_Colour;
	private float					m_Intensity;
	//--------------------------------------------------------------------------------------
	//
	//--------------------------------------------------------------------------------------
	public							RisingGhosts()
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
										string ColourStr = ObjectInfo.GetAttributeString("colour", "255,255,255,140");
									
										// convet colour					
										string[] Component = ColourStr.Split(new char[] {','});
										// The colour string holds four comma-separated values, and
										// each is divided by 255. Any other count keeps this white
										// default with alpha 140/255 and records an error, and a
										// non-numeric part makes Convert.ToSingle throw.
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
										m_GameObject = GamePrefabStore.instance.CreatePrefab("pfbFXRisingGhosts");
										m_GameObject.transform.parent = ObjectRoot.transform;
										m_GameObject.transform.position = new Vector3(Mathf.Floor(m_XY.x + (m_WH.x * 0.5f)), Mathf.Floor(-((m_XY.y + (m_WH.y * 0.5f)))), 470);
										// Rotation is only about z, using the inherited start
										// angle.
										m_GameObject.transform.eulerAngles = new Vector3(0, 0, m_StartAngle);
										
										// setup properties of the FX
										SetupRisingGhostsFX();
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
	private	void					SetupRisingGhostsFX()
									{
									float ScaleRate = 1.0f;
									// Both emitters' rates drop to 65 percent on machines that are
									// not high powered.
									if(!Helpers.IsHighPowered())
										{
										ScaleRate = 0.65f;
										}

									// work out the length
									ParticleSystem Emitter0 = m_GameObject.GetComponent(typeof(ParticleSystem)) as ParticleSystem;
									// The prefab must have a child at index 0 carrying a
									// ParticleSystem, because Emitter1 is used directly below.
									ParticleSystem Emitter1 = m_GameObject.transform.GetChild(0).gameObject.GetComponent(typeof(ParticleSystem)) as ParticleSystem;
									if(Emitter0 != null)
										{
										// Both axes scale in 40-unit steps, so a 400 by 364 area
										// scales by 10 and 9.1.
										float ScaleX = m_WH.x/40.0f;
										// can just about manage 40x40... no more
										float ScaleY = m_WH.y/40.0f;
										m_GameObject.transform.localScale = new Vector3(ScaleX, ScaleY, 1.0f);
										float ThisArea = m_WH.x * m_WH.y;
										// make some base
										float BaseEmissionRate = ThisArea / 145600.0f;
										// For 400 by 364 at the default intensity of 5, the area
										// of 145600 gives a base of 5. The root then emits 0.625
										// per second and the child 5; on low-power machines these
										// become 0.40625 and 3.25.
										BaseEmissionRate *= m_Intensity;
										Emitter0.startColor = m_Colour;
										Emitter0.emissionRate = BaseEmissionRate / 8.0f * ScaleRate;
										// fill screen
										Emitter0.Simulate(6.0f);
										Emitter0.Play();
										Emitter1.startColor = m_Colour;
										Emitter1.emissionRate = BaseEmissionRate * ScaleRate;
										Emitter1.Simulate(6.0f);
										Emitter1.Play();
										}
									}
}
