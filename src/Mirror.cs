/*
 * Draws a mirror surface and, while the player is inside its area, a copy of the player's sprite
 * reflected across the mirror edge chosen by m_Direction. Create builds both objects and dresses
 * the copy in the saved costume and add-ons. Each Update copies the player's current frame
 * rectangle onto the copy and every add-on, flipped along the mirror's axis, and places the copy
 * with GetMirrorPosition. Kill destroys the copy.
 */
using UnityEngine;
using System.Collections.Generic;

public class Mirror : Trigger
{
	protected GameObject m_MirrorGameObject;
	protected SimpleSprite m_MirrorRenderSprite;
	protected float m_OffsetX = 0.0f;
	protected float m_OffsetY = 0.0f;
	protected List<SimpleSprite> m_CostumeAddons = new List<SimpleSprite>();
	
	public override void Create (GameObject ObjectRoot, LevelComponentObject ObjectInfo)
	{
		base.Create(ObjectRoot, ObjectInfo);
		
		m_GameObject = GamePrefabStore.instance.CreatePrefab("pfbMirror", false);
		m_GameObject.transform.parent = ObjectRoot.transform;
		
		m_RenderSprite = m_GameObject.GetComponent(typeof(SimpleSprite)) as SimpleSprite;
		m_OffsetX = ObjectInfo.GetAttributeFloat("offsetX", 0.0f);
		m_OffsetY = ObjectInfo.GetAttributeFloat("offsetY", 0.0f);
		// Offsets from level data are doubled before use, both in placement here and in
		// GetMirrorPosition.
		m_OffsetX *= 2.0f;
		m_OffsetY *= 2.0f;
		m_RenderSprite.Setup(m_WH.x, m_WH.y, new Vector2(0,m_WH.y), new Vector2(m_WH.x, m_WH.y));
		// A random horizontal UV start varies the pattern between mirrors; the UV size is the
		// pixel size divided by 256.
		m_RenderSprite.SetUVDirect(UnityEngine.Random.Range(0.0f,1.0f), 0.0f, m_WH.x/256.0f, m_WH.y/256.0f);
		
		// - create mirrored player
		m_MirrorGameObject = GamePrefabStore.instance.CreatePrefab("pfbPlayerMos", false);
		m_MirrorGameObject.transform.parent = ObjectRoot.transform;
		
		m_MirrorRenderSprite = m_MirrorGameObject.GetComponent(typeof(SimpleSprite)) as SimpleSprite;
		m_MirrorGameObject.SetActive(false);

		// An index past the end of the available costumes falls back to the last one.
		int CurrentCostumeIndex = SaveManager.instance.CurrentCostume;		
		List<WearableItemData> costumeList = WearableItemManager.GetAvailableItems(eWearableItemType.Costumes);
		
		if (CurrentCostumeIndex >= costumeList.Count)
		{
			// Costume index is out of range; fall back to the last costume
			CurrentCostumeIndex = costumeList.Count-1; 
		}
		
		WearableItemData costume = costumeList[CurrentCostumeIndex];
		
		string path = "Shared/Mos/Costumes/" + costume.m_Texture;
		Texture2D tex = GamePrefabStore.instance.GetTexture(path);
		m_MirrorGameObject.renderer.material.mainTexture = tex;

		bool bDummyFlag = false;
		m_CostumeAddons.Clear();
		
		// Add costume add-ons
		if (SaveManager.instance.CurrentAddonAccessories != -1)
		{
			GameObject AccessoryAddon = Player.CreateCostumeAddon(m_MirrorGameObject, eWearableItemType.Accessories, SaveManager.instance.CurrentAddonAccessories, -0.75f, ref bDummyFlag);
			
			// Store the simple sprite so we can change the UV coords to match player anims
			m_CostumeAddons.Add(AccessoryAddon.GetComponent(typeof(SimpleSprite)) as SimpleSprite);
		}
		if (SaveManager.instance.CurrentAddonClothing != -1)
		{
			GameObject ClothingAddon = Player.CreateCostumeAddon(m_MirrorGameObject, eWearableItemType.Clothing, SaveManager.instance.CurrentAddonClothing, -0.5f, ref bDummyFlag);
			m_CostumeAddons.Add(ClothingAddon.GetComponent(typeof(SimpleSprite)) as SimpleSprite);
		}
		if (SaveManager.instance.CurrentAddonHats != -1)
		{
			GameObject HatsAddon = Player.CreateCostumeAddon(m_MirrorGameObject, eWearableItemType.Hats, SaveManager.instance.CurrentAddonHats, -1.0f, ref bDummyFlag);
			m_CostumeAddons.Add(HatsAddon.GetComponent(typeof(SimpleSprite)) as SimpleSprite);
		}
		if (SaveManager.instance.CurrentAddonMasks != -1)
		{
			GameObject MaskAddon = Player.CreateCostumeAddon(m_MirrorGameObject, eWearableItemType.Masks, SaveManager.instance.CurrentAddonMasks, -0.75f, ref bDummyFlag);
			m_CostumeAddons.Add(MaskAddon.GetComponent(typeof(SimpleSprite)) as SimpleSprite);
		}

		// Places the mirror sprite one width to the left or right of the trigger box, or one
		// height above or below it. The position is shifted by the doubled offsets, floored to
		// whole pixels and set at depth 5.
		switch(m_Direction)
		{
		case Trigger.eDirection.left:
			m_GameObject.transform.position = new Vector3(Mathf.Floor(m_XY.x-m_WH.x+m_OffsetX), Mathf.Floor(-m_XY.y-m_OffsetY), 5.0f); // - weird way of doing it but will have to do
			break;
		case Trigger.eDirection.right:
			m_GameObject.transform.position = new Vector3(Mathf.Floor(m_XY.x+m_WH.x+m_OffsetX), Mathf.Floor(-m_XY.y-m_OffsetY), 5.0f); // - weird way of doing it but will have to do
			break;
		case Trigger.eDirection.up:
			m_GameObject.transform.position = new Vector3(Mathf.Floor(m_XY.x+m_OffsetX), Mathf.Floor(-(m_XY.y-m_WH.y)-m_OffsetY), 5.0f); // - weird way of doing it but will have to do
			break;
		case Trigger.eDirection.down:
			m_GameObject.transform.position = new Vector3(Mathf.Floor(m_XY.x+m_OffsetX), Mathf.Floor(-(m_XY.y+m_WH.y)-m_OffsetY), 5.0f); // - weird way of doing it but will have to do
			break;
		}
	}
	
	public override void Kill ()
	{
		base.Kill ();
		// The copy is created by this class, so it is destroyed here; clearing the reference makes
		// a repeated Kill skip it.
		if(m_MirrorGameObject != null)
		{
			GameObject.Destroy(m_MirrorGameObject);
			m_MirrorGameObject = null;
		}
	}
	
	public override void Reset (Map BaseMap)
	{
		base.Reset (BaseMap);
	}

	public override void Update (Map BaseMap, bool bMapActive)
	{
		base.Update (BaseMap, bMapActive);
		
		if(m_RenderSprite != null)
		{
			Player player = BaseMap.GetCurrentPlayer();
			Vector2 PlayerPos = player.GetPosition();	// centre bottom
			// Flooring keeps the reflection on whole pixels.
			PlayerPos.x = Mathf.Floor(PlayerPos.x);
			PlayerPos.y = Mathf.Floor(PlayerPos.y);
			

			if(IsIntersecting(PlayerPos,true) == true)
			{
				m_MirrorGameObject.SetActive(true);
				
				// - calculate the mirror position
				PlayerPos = GetMirrorPosition(PlayerPos.x,PlayerPos.y);
				
				// - get the player renderer
				SimpleSprite PlayerRenderObject = player.GetRenderSprite();
				Vector2 LowerLeftPixel = PlayerRenderObject.lowerLeftPixel;
				Vector2 PixelDimensions = PlayerRenderObject.pixelDimensions;
				
				// Negating a width or height makes the copy sample its cell backwards. The
				// lower-left corner first moves to the opposite side so the same cell is covered;
				// for example, x 40 with width 20 becomes x 60 with width -20.
				if(m_Direction == eDirection.left || m_Direction == eDirection.right)
				{
					LowerLeftPixel.x += PixelDimensions.x;
					PixelDimensions.x = -PixelDimensions.x;
				}
				else
				{
					LowerLeftPixel.y -= PixelDimensions.y;
					PixelDimensions.y = -PixelDimensions.y;
				}
			
				m_MirrorRenderSprite.SetLowerLeftPixelAndDimensions(LowerLeftPixel,PixelDimensions);
				
				// Map y is negated for world space and one pixel is added, at depth 425.
				m_MirrorGameObject.transform.position = new Vector3(Mathf.Floor(PlayerPos.x), Mathf.Floor(-PlayerPos.y)+1.0f, 425f);

				// Update anim frames for costume add-ons
				foreach (SimpleSprite addon in m_CostumeAddons)
				{
					addon.SetLowerLeftPixelAndDimensions(LowerLeftPixel, PixelDimensions);
				}
				
				// The copy's vertical flip follows the player's gravity.
				if(player.GetGravityPositive())
				{
					m_MirrorGameObject.transform.localScale = new Vector3(1.0f,1.0f,1.0f);
				}
				else
				{
					m_MirrorGameObject.transform.localScale = new Vector3(1.0f,-1.0f,1.0f);
				}
			}
			else
			{
				m_MirrorGameObject.SetActive(false);
			}
		}
	}
	
	public override void PostCreate (Map BaseMap)
	{
		base.PostCreate (BaseMap);
	}
	
	/// <summary>
	/// Reflects a point across the mirror's edge, then applies fixed adjustments and the doubled
	/// offsets. For left, x becomes 2*m_XY.x - X - 40; with m_XY.x 100 and X 130 the result is 30.
	/// For right, x becomes 2*(m_XY.x + width) - X - 40. Up and down reflect y across m_XY.y or
	/// m_XY.y + height, then add 50.
	/// </summary>
	public Vector2 GetMirrorPosition(float X, float Y)
	{
		Vector2 OutPos = new Vector2(X,Y);
		switch(m_Direction)
		{
		case Trigger.eDirection.left:
			OutPos.x -= m_XY.x;
			OutPos.x = m_XY.x - OutPos.x;
			OutPos.x -= 40.0f;
			break;
		case Trigger.eDirection.right:
			OutPos.x = m_XY.x + m_WH.x - OutPos.x;
			OutPos.x =  m_XY.x + m_WH.x + OutPos.x;
			OutPos.x -= 40.0f;
			break;
		case Trigger.eDirection.up:
			OutPos.y -= m_XY.y;
			OutPos.y = m_XY.y - OutPos.y;
			OutPos.y += 50.0f;
			break;
		case Trigger.eDirection.down:
			OutPos.y = m_XY.y + m_WH.y - OutPos.y;
			OutPos.y = m_XY.y + m_WH.y + OutPos.y;
			OutPos.y += 50.0f;
			break;
		}
		
		OutPos.x += m_OffsetX;
		OutPos.y += m_OffsetY;
		
		return OutPos;
	}
}
