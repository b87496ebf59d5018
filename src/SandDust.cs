/*
 * Creates a directional sand dust prefab whose particle colour comes from a level attribute. On
 * the first Update it attaches the prefab to the map camera at an offset chosen by m_Direction, so
 * the dust moves with the view. SetActive switches emission between 20 and 0 per second, and Reset
 * restores the active state stored in m_bOriginallyActive. Create clears m_bParentSet so the
 * camera attachment happens once, in Update, where the map is available.
 */
using UnityEngine;
using System.IO;

public class SandDust : FXEmitter
{
	private	Color					m_Colour;
	//--------------------------------------------------------------------------------------
	//
	//--------------------------------------------------------------------------------------
	public							SandDust()
									{
									}
	
	//--------------------------------------------------------------------------------------
	//
	//--------------------------------------------------------------------------------------
	public override void			Create(GameObject ObjectRoot, LevelComponentObject ObjectInfo)
									{
										base.Create(ObjectRoot, ObjectInfo);

										// store attribs
										string ColourStr = ObjectInfo.GetAttributeString("colour", "199,170,95,145");
									
										// convet colour					
										string[] Component = ColourStr.Split(new char[] {','});
										// The attribute default is 199,170,95,145. If the string
										// does not split into exactly four parts, the colour stays
										// white at alpha 145/255 and an error is recorded;
										// otherwise each part is divided by 255, so 199 becomes
										// about 0.780.
										m_Colour = new Color(255.0f/255.0f, 255.0f/255.0f, 255.0f/255.0f, 145.0f/255.0f);
										if(Component.Length == 4)
											{
											m_Colour.r = System.Convert.ToSingle(Component[0]) / 255.0f;
											m_Colour.g = System.Convert.ToSingle(Component[1]) / 255.0f;
											m_Colour.b = System.Convert.ToSingle(Component[2]) / 255.0f;
											m_Colour.a = System.Convert.ToSingle(Component[3]) / 255.0f;
											}
										else
											{
											Debug.LogError("Colour value on sandDust emitter wrong!");
											Helpers.AddError("Colour value on sandDust emitter wrong!");
											}

										// create gfx
										switch(m_Direction)
										{
										case eDirection.left:
											m_GameObject = GamePrefabStore.instance.CreatePrefab("pfbFXSandDustLeft");
											break;
										case eDirection.right:
											m_GameObject = GamePrefabStore.instance.CreatePrefab("pfbFXSandDustRight");
											break;
										case eDirection.up:
											m_GameObject = GamePrefabStore.instance.CreatePrefab("pfbFXSandDustUp");
											break;
										case eDirection.down:
											m_GameObject = GamePrefabStore.instance.CreatePrefab("pfbFXSandDustDown");
											break;
										}
										// Only the four named directions assign m_GameObject,
										// which is read here. The colour is applied to the root
										// ParticleSystem when one is present.
										ParticleSystem Emitter = m_GameObject.GetComponent(typeof(ParticleSystem)) as ParticleSystem;
										if(Emitter != null)
											{
												Emitter.startColor = m_Colour;
											}

										// Parenting waits for Update, which receives the Map and
										// so can reach its camera.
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
										// After the base reset, emission is set back to the active
										// state the object started with.
										base.Reset(BaseMap);
										// set active and state based ons stored active status
										SetActive(m_bOriginallyActive);
									}
	
	//--------------------------------------------------------------------------------------
	//
	//--------------------------------------------------------------------------------------
	public override void			SetActive(bool bActive)
									{

										m_bActive = bActive;

										// The prefab must carry a ParticleSystem, because Emitter
										// is used in both branches.
										ParticleSystem Emitter = m_GameObject.GetComponent(typeof(ParticleSystem)) as ParticleSystem;
										// Deactivating only sets emission to 0 and leaves the
										// object active, so particles already emitted finish their
										// lifetime. Activating also re-enables the object in case
										// it was switched off.
										if(bActive)
										{
											m_GameObject.SetActive(true);
											Emitter.emissionRate = 20;
										}
										else
										{
											Emitter.emissionRate = 0;
										}
									}
	
	//--------------------------------------------------------------------------------------
	//
	//--------------------------------------------------------------------------------------
	public override void			Update(Map BaseMap, Vector2 PlayerPos, bool bMapActive)
									{
										base.Update(BaseMap, PlayerPos, bMapActive);

										// The flag is set before parenting, so later frames skip
										// this block.
										if(!m_bParentSet)
										{
											m_bParentSet = true;
											switch(m_Direction)
											{
											// Left dust starts at +400 on the camera's local x and
											// right dust at -400; up dust sits at -300 on local y
											// and down dust at +300. Every direction uses local z
											// 400.
											case eDirection.left:
												m_GameObject.transform.parent = BaseMap.GetCamera().transform;
												m_GameObject.transform.localPosition = new Vector3(400.0f, 0.0f, 400.0f);
												break;
											case eDirection.right:
												m_GameObject.transform.parent = BaseMap.GetCamera().transform;
												m_GameObject.transform.localPosition = new Vector3(-400.0f, 0.0f, 400.0f);
												break;
											case eDirection.up:
												m_GameObject.transform.parent = BaseMap.GetCamera().transform;
												m_GameObject.transform.localPosition = new Vector3(0.0f, -300.0f, 400.0f);
												break;
											case eDirection.down:
												m_GameObject.transform.parent = BaseMap.GetCamera().transform;
												m_GameObject.transform.localPosition = new Vector3(0.0f, 300.0f, 400.0f);
												break;
											}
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
