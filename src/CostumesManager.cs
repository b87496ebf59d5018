/*
 * Runs the wardrobe panel where the player picks one item for each of five wearable types. A tab
 * chooses which type is shown. SetupItemsScrollList lists that type's items as locked, wrapped or
 * selectable, and picking a row writes its index straight into SaveManager's current selection for
 * that type. Five preview sprites show the current pick of every type and are animated each frame
 * from a shared counter. Reset and Random rewrite all five selections at once. On the way out the
 * panel counts a costume change if the combined selection differs from when it opened, then opens
 * the area-select menu and saves.
 */
using UnityEngine;

public class CostumesManager : MonoBehaviour
{
	public delegate void OnTransitionComplete();

	public static CostumesManager instance;

	public GameObject m_MainPanelObject;

	public UIPanelManager m_PanelManager;

	public UIScrollList m_ScrollListItems;

	public GameObject m_pfbItemListItem;

	public GameObject m_DefaultButton;

	public UIButton m_ResetButton;

	public UIButton m_RandomButton;

	/// <summary>
	/// Indexed by wearable type value 0 to 4. SetupPreviewSprites sets each sprite's texture and
	/// UpdatePreviewSpriteAnim sets its frame.
	/// </summary>
	public SimpleSprite[] m_PreviewSprites;

	/// <summary>
	/// Indexed by wearable type value. SetupTypeTab brings the selected tab forward and links it
	/// into pad navigation.
	/// </summary>
	public GameObject[] m_TypeTabs;

	public GameObject[] m_TypeTabsNotificationBadges;

	/// <summary>
	/// Grows by 1.35 per second; UpdatePreviewSpriteAnim turns it into one of 8 frames.
	/// </summary>
	private float m_AnimFrame;

	/// <summary>
	/// Index into the current type's available items, or -1 for the none row. AddItem and
	/// OnItemButtonPressed compare row indices against it.
	/// </summary>
	private int m_SelectedItemIndex;

	/// <summary>
	/// Combined key of all five selections, taken when the panel opens. It is compared on closing
	/// to decide whether to count a change.
	/// </summary>
	private int m_InitialCostumeKey;

	/// <summary>
	/// Starts on Costumes, the only type without a none row.
	/// </summary>
	private eWearableItemType m_ItemType = eWearableItemType.Costumes;

	public GameObject m_grpButtonsTop;

	public GameObject m_grpButtonsBottom;

	private float m_TransitionTimer;

	private bool m_bInTransition;

	private int m_TransitionDir;

	private OnTransitionComplete m_TransitionCallbackFunc;

	private void Awake()
	{
		CostumesManager.instance = this;
	}

	private void OnEnable()
	{
	}

	private void OnDisable()
	{
	}

	public void Reset()
	{
	}

	/// <summary>
	/// CallbackFunc is used only when hiding. The costume key is taken when the panel is shown and
	/// compared when the slide-out starts. Only the net difference counts, so changing an item and
	/// changing it back adds nothing.
	/// </summary>
	public void SetPanelActive(bool bActive, OnTransitionComplete CallbackFunc = null)
	{
		if (bActive)
		{
			m_MainPanelObject.SetActive(true);
			m_PanelManager.BringIn("Costumes");
			SetupItemsScrollList();
			SetupPreviewSprites();
			SetupTypeTab();
			UIManager.instance.SetPadFocus(m_DefaultButton.GetComponent(typeof(IUIObject)) as IUIObject, -1);
			m_bInTransition = true;
			m_TransitionTimer = 0f;
			m_TransitionDir = 1;
			UpdateTransitions(0f);
			m_InitialCostumeKey = Helpers.GetCostumeKey(SaveManager.instance.CurrentAddonAccessories, SaveManager.instance.CurrentAddonClothing, SaveManager.instance.CurrentCostume, SaveManager.instance.CurrentAddonHats, SaveManager.instance.CurrentAddonMasks);
		}
		else
		{
			m_bInTransition = true;
			m_TransitionTimer = 0f;
			m_TransitionDir = -1;
			m_TransitionCallbackFunc = CallbackFunc;
			int CostumeKey = Helpers.GetCostumeKey(SaveManager.instance.CurrentAddonAccessories, SaveManager.instance.CurrentAddonClothing, SaveManager.instance.CurrentCostume, SaveManager.instance.CurrentAddonHats, SaveManager.instance.CurrentAddonMasks);
			if (CostumeKey != m_InitialCostumeKey)
			{
				SaveManager.instance.m_Stat_NumCostumeChanges++;
			}
		}
	}

	/// <summary>
	/// Type i uses sprite i. A saved index of -1 hides that layer. Any other index is capped to the
	/// last available item, so 7 with 5 items shows item 4. The texture is loaded from
	/// Shared/Mos/&lt;type&gt;/&lt;texture&gt;.
	/// </summary>
	private void SetupPreviewSprites()
	{
		for (int i = 0; i < 5; i++)
		{
			eWearableItemType type = (eWearableItemType)i;
			int itemIdx = -1;
			switch (type)
			{
			case eWearableItemType.Accessories:
				itemIdx = SaveManager.instance.CurrentAddonAccessories;
				break;
			case eWearableItemType.Clothing:
				itemIdx = SaveManager.instance.CurrentAddonClothing;
				break;
			case eWearableItemType.Costumes:
				itemIdx = SaveManager.instance.CurrentCostume;
				break;
			case eWearableItemType.Hats:
				itemIdx = SaveManager.instance.CurrentAddonHats;
				break;
			case eWearableItemType.Masks:
				itemIdx = SaveManager.instance.CurrentAddonMasks;
				break;
			}
			if (itemIdx >= 0)
			{
				System.Collections.Generic.List<WearableItemData> availableItems = WearableItemManager.GetAvailableItems(type);
				if (itemIdx >= availableItems.Count)
				{
					itemIdx = availableItems.Count - 1;
				}
				WearableItemData wearableItemData = availableItems[itemIdx];
				string path = "Shared/Mos/" + wearableItemData.m_Type + "/" + wearableItemData.m_Texture;
				Texture2D texture = GamePrefabStore.instance.GetTexture(path);
				m_PreviewSprites[i].renderer.material.mainTexture = texture;
				m_PreviewSprites[i].gameObject.SetActive(true);
			}
			else
			{
				m_PreviewSprites[i].gameObject.SetActive(false);
			}
			UpdatePreviewSpriteAnim();
		}
	}

	/// <summary>
	/// Calls UnlockIfOpening on every row that has a WearableItemListItem, skipping null containers
	/// or components.
	/// </summary>
	private void UnlockInProgressPresents()
	{
		for (int i = 0; i < m_ScrollListItems.Count; i++)
		{
			UIListItemContainer itemContainer = (UIListItemContainer)m_ScrollListItems.GetItem(i);
			if (!(itemContainer == null))
			{
				WearableItemListItem wearableItemListItem = itemContainer.GetComponent(typeof(WearableItemListItem)) as WearableItemListItem;
				if (!(wearableItemListItem == null))
				{
					wearableItemListItem.UnlockIfOpening();
				}
			}
		}
	}

	/// <summary>
	/// Builds one row per available item of the current type, plus a leading none row (index -1)
	/// for every type except Costumes. With bRebuildList false, existing rows are reused by
	/// position, so the row count must not change; that holds while the type stays the same.
	/// </summary>
	private void SetupItemsScrollList(bool bRebuildList = true)
	{
		if (bRebuildList)
		{
			m_ScrollListItems.ClearList(true);
		}
		int scrollListIdx = 0;
		bool bHasEmptyItemSlot = true;
		int totalBadges = SaveManager.instance.GetTotalBadges();
		int totalDayCharms = SaveManager.instance.GetTotalDayCharms();
		System.Collections.Generic.List<WearableItemData> availableItems = WearableItemManager.GetAvailableItems(m_ItemType);
		// Must run before AddItem, which highlights the row whose index matches.
		m_SelectedItemIndex = GetSelectedItemIndex(ref bHasEmptyItemSlot);
		if (bHasEmptyItemSlot)
		{
			AddItem(-1, null, false, false, bRebuildList, scrollListIdx);
			scrollListIdx++;
		}
		for (int i = 0; i < availableItems.Count; i++)
		{
			// An item is locked if either total is below its requirement.
			bool bLocked = true;
			if (totalBadges >= availableItems[i].m_BadgesRequired && totalDayCharms >= availableItems[i].m_DayCharmsRequired)
			{
				bLocked = false;
			}
			// A present cover shows only for an item that is unlocked, not yet opened and has some
			// requirement. An item needing 3 badges, with 5 earned and unopened, gives a covered
			// row; with 2 earned it gives a locked row without a cover. Items needing nothing are
			// never covered.
			bool bPresentCover = !SaveManager.instance.HasOpenedWearableItem(availableItems[i].m_Type, i);
			if (bLocked)
			{
				bPresentCover = false;
			}
			if (availableItems[i].m_BadgesRequired == 0 && availableItems[i].m_DayCharmsRequired == 0)
			{
				bPresentCover = false;
			}
			AddItem(i, availableItems[i], bLocked, bPresentCover, bRebuildList, scrollListIdx);
			scrollListIdx++;
		}
		// m_SelectedItemIndex is an item index, so it is shifted past the "none" row to give its scroll-list index.
		m_ScrollListItems.ScrollToItem(m_SelectedItemIndex + (bHasEmptyItemSlot ? 1 : 0), 0f);
		m_ScrollListItems.SetCurPadItem(m_SelectedItemIndex + (bHasEmptyItemSlot ? 1 : 0), false);
	}

	/// <summary>
	/// Returns the saved index for the current type. bHasEmptyItemSlot is only ever cleared, and
	/// only for Costumes, so the caller must pass it in as true.
	/// </summary>
	private int GetSelectedItemIndex(ref bool bHasEmptyItemSlot)
	{
		int result = 0;
		switch (m_ItemType)
		{
		case eWearableItemType.Accessories:
			result = SaveManager.instance.CurrentAddonAccessories;
			break;
		case eWearableItemType.Clothing:
			result = SaveManager.instance.CurrentAddonClothing;
			break;
		case eWearableItemType.Costumes:
			result = SaveManager.instance.CurrentCostume;
			bHasEmptyItemSlot = false;
			break;
		case eWearableItemType.Hats:
			result = SaveManager.instance.CurrentAddonHats;
			break;
		case eWearableItemType.Masks:
			result = SaveManager.instance.CurrentAddonMasks;
			break;
		}
		return result;
	}

	/// <summary>
	/// Creates a row from the prefab or reuses the one at ScrollListIdx, then sets it up with both
	/// callbacks. The row is highlighted if Index equals m_SelectedItemIndex. It is activated just
	/// for Setup and then returned to its earlier state.
	/// </summary>
	private void AddItem(int Index, WearableItemData CurItem, bool bLocked, bool bPresentCover, bool bCreateItem, int ScrollListIdx)
	{
		UIListItemContainer itemContainer = null;
		if (bCreateItem)
		{
			itemContainer = (UIListItemContainer)m_ScrollListItems.CreateItem(m_pfbItemListItem);
		}
		else
		{
			itemContainer = (UIListItemContainer)m_ScrollListItems.GetItem(ScrollListIdx);
		}
		bool activeInHierarchy = itemContainer.transform.gameObject.activeInHierarchy;
		itemContainer.transform.gameObject.SetActive(true);
		WearableItemListItem wearableItemListItem = itemContainer.GetComponent(typeof(WearableItemListItem)) as WearableItemListItem;
		wearableItemListItem.Setup(Index, CurItem, OnItemOpened, OnItemButtonPressed, (Index == m_SelectedItemIndex) ? true : false, bLocked, bPresentCover);
		itemContainer.transform.gameObject.SetActive(activeInHierarchy);
	}

	private void Start()
	{
	}

	private void Update()
	{
		UpdateTransitions(Time.deltaTime);
		// At 1.35 per second and 10 frames per unit, the preview steps at 13.5 frames per second.
		m_AnimFrame += Time.deltaTime * 1.35f;
		UpdatePreviewSpriteAnim();
	}

	/// <summary>
	/// Maps the counter to frames 0 to 7 in a grid of 20 by 25 pixel cells, 4 across and 2 down.
	/// Frame 5 gives left 2, right 1, bottom 1 and top 2, so lower-left is (40, 49), width -20 and
	/// height 25. Every preview sprite gets the same rectangle, so all layers stay in step.
	/// </summary>
	private void UpdatePreviewSpriteAnim()
	{
		int left = 0;
		int bottom = 0;
		int frame = (int)(m_AnimFrame * 10f);
		frame %= 8;
		left = (frame & 3) + 1;
		int right = left - 1;
		bottom = frame / 4;
		int top = bottom + 1;
		SimpleSprite[] previewSprites = m_PreviewSprites;
		foreach (SimpleSprite simpleSprite in previewSprites)
		{
			simpleSprite.SetLowerLeftPixelAndDimensions(left * 20, top * 25 - 1, (right - left) * 20, (top - bottom) * 25);
		}
	}

	private void OnResetButtonPressed()
	{
		SoundFXManager.instance.PlaySound("GuiButton", 1f, true);
		// Sets costume 0 and -1 for each add-on, which selects the none row. Rows are reused,
		// since the tab and its row count are unchanged.
		SaveManager.instance.CurrentCostume = 0;
		SaveManager.instance.CurrentAddonAccessories = -1;
		SaveManager.instance.CurrentAddonClothing = -1;
		SaveManager.instance.CurrentAddonHats = -1;
		SaveManager.instance.CurrentAddonMasks = -1;
		SetupItemsScrollList(false);
		SetupPreviewSprites();
	}

	/// <summary>
	/// Each pick is redrawn until it passes IsItemAvailable. Add-ons draw from -1 to Count - 1,
	/// since Random.Range with ints excludes the upper bound, and -1 is always accepted. Costumes
	/// draw from 0 with no -1 fallback, so they repeat until an unlocked, unwrapped costume comes
	/// up.
	/// </summary>
	private void OnRandomButtonPressed()
	{
		SoundFXManager.instance.PlaySound("GuiButton", 1f, true);
		int totalBadges = SaveManager.instance.GetTotalBadges();
		int totalDayCharms = SaveManager.instance.GetTotalDayCharms();
		System.Collections.Generic.List<WearableItemData> list = null;
		list = WearableItemManager.GetAvailableItems(eWearableItemType.Accessories);
		do
		{
			SaveManager.instance.CurrentAddonAccessories = Random.Range(-1, list.Count);
		}
		while (!IsItemAvailable(list, SaveManager.instance.CurrentAddonAccessories, totalBadges, totalDayCharms));
		list = WearableItemManager.GetAvailableItems(eWearableItemType.Clothing);
		do
		{
			SaveManager.instance.CurrentAddonClothing = Random.Range(-1, list.Count);
		}
		while (!IsItemAvailable(list, SaveManager.instance.CurrentAddonClothing, totalBadges, totalDayCharms));
		list = WearableItemManager.GetAvailableItems(eWearableItemType.Costumes);
		do
		{
			SaveManager.instance.CurrentCostume = Random.Range(0, list.Count);
		}
		while (!IsItemAvailable(list, SaveManager.instance.CurrentCostume, totalBadges, totalDayCharms));
		list = WearableItemManager.GetAvailableItems(eWearableItemType.Hats);
		do
		{
			SaveManager.instance.CurrentAddonHats = Random.Range(-1, list.Count);
		}
		while (!IsItemAvailable(list, SaveManager.instance.CurrentAddonHats, totalBadges, totalDayCharms));
		list = WearableItemManager.GetAvailableItems(eWearableItemType.Masks);
		do
		{
			SaveManager.instance.CurrentAddonMasks = Random.Range(-1, list.Count);
		}
		while (!IsItemAvailable(list, SaveManager.instance.CurrentAddonMasks, totalBadges, totalDayCharms));
		SetupItemsScrollList(false);
		SetupPreviewSprites();
	}

	/// <summary>
	/// Applies the same lock and cover rules as SetupItemsScrollList. -1 counts as available; any
	/// other index counts only when unlocked and not covered.
	/// </summary>
	private bool IsItemAvailable(System.Collections.Generic.List<WearableItemData> ItemList, int Idx, int NumBadges, int NumDayCharms)
	{
		if (Idx == -1)
		{
			return true;
		}
		bool bLocked = true;
		if (NumBadges >= ItemList[Idx].m_BadgesRequired && NumDayCharms >= ItemList[Idx].m_DayCharmsRequired)
		{
			bLocked = false;
		}
		bool bPresentCover = !SaveManager.instance.HasOpenedWearableItem(ItemList[Idx].m_Type, Idx);
		if (bLocked)
		{
			bPresentCover = false;
		}
		if (ItemList[Idx].m_BadgesRequired == 0 && ItemList[Idx].m_DayCharmsRequired == 0)
		{
			bPresentCover = false;
		}
		if (!bLocked && !bPresentCover)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Ignored mid-slide. Achievements, the unopened-item count and the costume textures are
	/// updated before the slide-out begins; the save happens only after it finishes.
	/// </summary>
	private void OnBackButtonPressed()
	{
		if (!m_bInTransition)
		{
			SaveManager.instance.UpdateAchievements();
			SaveManager.instance.ResetLastNumUnopenedWearableItems();
			SoundFXManager.instance.PlaySound("GuiBackButton", 1f, true);
			GamePrefabStore.instance.UpdateCostumeGreyscale(SaveManager.instance.CurrentAddonAccessories, SaveManager.instance.CurrentAddonClothing, SaveManager.instance.CurrentCostume, SaveManager.instance.CurrentAddonHats, SaveManager.instance.CurrentAddonMasks, false);
			GamePrefabStore.instance.LoadMosGhostTexture();
			SetPanelActive(false, OnBackButtonPressed_TransitionComplete);
		}
	}

	private void OnBackButtonPressed_TransitionComplete()
	{
		AreaSelectMenuManager.instance.SetPanelActive(true, null);
		SaveManager.instance.SaveData(false, SaveManager.eMergeFlags.BestMerge);
	}

	/// <summary>
	/// Writes the chosen index to the save slot of the current type, then rehighlights rows by
	/// their item index, so choosing -1 highlights the none row.
	/// </summary>
	private void OnItemButtonPressed(int ItemIndex)
	{
		SoundFXManager.instance.PlaySound("GuiChangeCostume", 1f, true);
		m_SelectedItemIndex = ItemIndex;
		switch (m_ItemType)
		{
		case eWearableItemType.Accessories:
			SaveManager.instance.CurrentAddonAccessories = m_SelectedItemIndex;
			break;
		case eWearableItemType.Clothing:
			SaveManager.instance.CurrentAddonClothing = m_SelectedItemIndex;
			break;
		case eWearableItemType.Costumes:
			SaveManager.instance.CurrentCostume = m_SelectedItemIndex;
			break;
		case eWearableItemType.Hats:
			SaveManager.instance.CurrentAddonHats = m_SelectedItemIndex;
			break;
		case eWearableItemType.Masks:
			SaveManager.instance.CurrentAddonMasks = m_SelectedItemIndex;
			break;
		}
		for (int i = 0; i < m_ScrollListItems.Count; i++)
		{
			UIListItemContainer itemContainer = (UIListItemContainer)m_ScrollListItems.GetItem(i);
			WearableItemListItem wearableItemListItem = itemContainer.gameObject.GetComponent(typeof(WearableItemListItem)) as WearableItemListItem;
			if (wearableItemListItem.m_ItemIndex == m_SelectedItemIndex)
			{
				wearableItemListItem.SetHighlight(true);
			}
			else
			{
				wearableItemListItem.SetHighlight(false);
			}
		}
		SetupPreviewSprites();
	}

	/// <summary>
	/// Marks the item opened in SaveManager and refreshes the tab badges, whose counts can drop.
	/// </summary>
	private void OnItemOpened(int ItemIndex)
	{
		SoundFXManager.instance.PlaySound("GuiOpenPresent", 1f, true);
		SaveManager.instance.SetOpenedWearableItem(m_ItemType, ItemIndex, false);
		SetupTypeTab();
	}

	/// <summary>
	/// Rows in the middle of opening on the old tab are settled before the list is rebuilt. Picking
	/// the current tab again changes nothing. A full rebuild is needed because row counts differ
	/// between types.
	/// </summary>
	private void OnTypeChanged(int TypeIdx)
	{
		if ((int)m_ItemType != TypeIdx)
		{
			UnlockInProgressPresents();
		}
		eWearableItemType itemType = m_ItemType;
		m_ItemType = (eWearableItemType)TypeIdx;
		if (itemType != m_ItemType)
		{
			SetupItemsScrollList();
			SetupTypeTab();
		}
	}

	/// <summary>
	/// Puts the selected tab in front (z -1) and the rest behind (z 1). It points navigation slot 2
	/// of the list and slot 3 of both buttons at the selected tab. A tab's badge shows while its
	/// type has any unopened items.
	/// </summary>
	private void SetupTypeTab()
	{
		for (int i = 0; i < 5; i++)
		{
			Vector3 localPosition = m_TypeTabs[i].transform.localPosition;
			if (i == (int)m_ItemType)
			{
				localPosition.z = -1f;
				m_ScrollListItems.PadLRUD[2] = m_TypeTabs[i];
				m_ResetButton.PadLRUD[3] = m_TypeTabs[i];
				m_RandomButton.PadLRUD[3] = m_TypeTabs[i];
			}
			else
			{
				localPosition.z = 1f;
			}
			m_TypeTabs[i].transform.localPosition = localPosition;
			int numUnopenedWearableItems = SaveManager.instance.GetNumUnopenedWearableItems(true, (eWearableItemType)i);
			if (numUnopenedWearableItems > 0)
			{
				m_TypeTabsNotificationBadges[i].SetActive(true);
			}
			else
			{
				m_TypeTabsNotificationBadges[i].SetActive(false);
			}
		}
	}

	/// <summary>
	/// Uses the same timer as ControllerConfigManager, advancing at 1.7 per second and stopping at
	/// 1. When sliding in, the top group moves on x from 550 but waits until the timer passes 0.5;
	/// a timer of 0.75 gives topT 0.5. The bottom group rises from -250 from the start. When
	/// sliding out, both groups use the timer directly, and at the end the list is cleared and the
	/// panel dismissed before the callback.
	/// </summary>
	private void UpdateTransitions(float fDeltaTime)
	{
		if (!m_bInTransition)
		{
			return;
		}
		if (m_TransitionDir > 0)
		{
			m_TransitionTimer += fDeltaTime * 1.7f;
			if (m_TransitionTimer > 1f)
			{
				m_bInTransition = false;
				m_TransitionTimer = 1f;
			}
			float topT = Mathf.Clamp((m_TransitionTimer - 0.5f) * 2f, 0f, 1f);
			float topOffset = Helpers.SpringFloat(topT, 0f, 550f, 1f);
			m_grpButtonsTop.transform.localPosition = new Vector3(550f - topOffset, 0f, 0f);
			float bottomT = Mathf.Clamp(m_TransitionTimer * 1f, 0f, 1f);
			float bottomOffset = Helpers.SpringFloat(bottomT, 0f, 250f, 1f);
			m_grpButtonsBottom.transform.localPosition = new Vector3(0f, -250f + bottomOffset, 0f);
		}
		else
		{
			m_TransitionTimer += fDeltaTime * 1.7f;
			if (m_TransitionTimer > 1f)
			{
				m_bInTransition = false;
				m_TransitionTimer = 1f;
				m_ScrollListItems.ClearList(true);
				m_PanelManager.Dismiss(UIPanelManager.MENU_DIRECTION.Forwards);
				if (m_TransitionCallbackFunc != null)
				{
					m_TransitionCallbackFunc();
				}
			}
			float t = Mathf.Clamp(m_TransitionTimer * 1f, 0f, 1f);
			float topOffset = Helpers.SpringFloat(t, 0f, 550f, 1f);
			m_grpButtonsTop.transform.localPosition = new Vector3(0f - topOffset, 0f, 0f);
			float bottomOffset = Helpers.SpringFloat(t, 0f, 250f, 1f);
			m_grpButtonsBottom.transform.localPosition = new Vector3(0f, 0f - bottomOffset, 0f);
		}
	}
}
