/*
 * Shows a skull sprite at the emitter's position, but only if the save data records the skull for
 * the area and stage given in the level attributes. Each Update then picks one of seven 20-pixel
 * frames from the player's horizontal offset. When the skull is not recorded, no object is created
 * and Update does nothing beyond the base call.
 */
using UnityEngine;
using System.IO;

public class Skull : FXEmitter
{
	protected int					m_Area;
	protected int					m_Stage;
	
	//--------------------------------------------------------------------------------------
	//
	//--------------------------------------------------------------------------------------
	public							Skull()
									{
									}
	
	//--------------------------------------------------------------------------------------
	//
	//--------------------------------------------------------------------------------------
	public override void			Create(GameObject ObjectRoot, LevelComponentObject ObjectInfo)
									{
										base.Create(ObjectRoot, ObjectInfo);

										// store the layer so I know which prefab to make
										m_Area = ObjectInfo.GetAttributeInt("area", 0);
										// Area and stage both default to 0 and together form the
										// key passed to HasStageSkull.
										m_Stage = ObjectInfo.GetAttributeInt("stage", 0);

										// height was default so too high
										if(m_bUsingDefaultSize)
											m_XY.y += 200.0f;

										// create gfx
										if(SaveManager.instance.HasStageSkull(m_Area, m_Stage))
										{
											m_GameObject = GamePrefabStore.instance.CreatePrefab("pfbEnemy_Skull");

											m_GameObject.transform.parent = ObjectRoot.transform;
											// The skull uses the floored emitter position with y
											// negated, at depth 430; the default-size shift above
											// has already lowered it by 200 map units.
											m_GameObject.transform.position = new Vector3(Mathf.Floor(m_XY.x), Mathf.Floor(-m_XY.y), 430);
											// m_Sprite is set only when the skull exists;
											// Update only uses it under the same m_GameObject
											// check.
											m_Sprite = m_GameObject.GetComponent(typeof(SimpleSprite)) as SimpleSprite;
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

										if(m_GameObject != null)
										{
											Player player = BaseMap.GetCurrentPlayer();
											Vector2 PlayerOffset = player.GetPosition() - new Vector2( m_XY.x, m_XY.y );
											// Each 20 units of horizontal offset is one frame,
											// truncated toward zero and then negated. A player 50
											// units right of the skull gives -(int)2.5 = -2, a
											// player 45 units left gives 2, and anything within 20
											// units either side gives 0.
											int frame = -(int)(PlayerOffset.x / 20);
											if ( frame < -3 )
												frame = -3;
											if ( frame > 3 )
												frame = 3;
											// Negative frames map below 12, so -2 becomes 10. The
											// cell is taken at frame × 20 pixels across and y 59,
											// which allows frames 0 to 3 and 9 to 11.
											if ( frame < 0 )
												frame = 12 - -frame;
											m_Sprite.SetLowerLeftPixelAndDimensions( frame*20, 59, 20, 20 );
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
