// Stand-in for EZ GUI controls (the game's locally modified copy, with gamepad focus): buttons, toggles, sliders, list items, scroll list.
using System.Collections.Generic;
using UnityEngine;

public interface IUIObject
{
}

public interface IUIListObject : IUIObject
{
}

public abstract class AutoSpriteControlBase : AutoSpriteBase, IUIObject
{
}

public class UIButton : AutoSpriteControlBase
{
	// Gamepad neighbours: left, right, up, down.
	public GameObject[] PadLRUD = new GameObject[4];
	public bool PadIsBackButton;
	public bool m_bPadDefaultFocus;
	// The script and method the scene names for the moment pad focus lands on the button.
	public MonoBehaviour scriptWithMethodToInvoke;
	public string methodToInvokeOnFocus;

	public void SetPadDefaultFocus(bool b)
	{
		m_bPadDefaultFocus = b;
	}
}

public class UIStateToggleBtn : AutoSpriteControlBase
{
	protected int m_StateNum;

	public int StateNum
	{
		get { return m_StateNum; }
	}

	public void SetToggleState(int s)
	{
		m_StateNum = s;
	}
}

public class UIRadioBtn : AutoSpriteControlBase
{
	protected bool m_bValue;

	public bool Value
	{
		get { return m_bValue; }
		set
		{
			// One of a group (the radio buttons under the same parent) is on at a time.
			if (value && transform.parent != null)
			{
				foreach (Transform sibling in transform.parent)
				{
					UIRadioBtn other = sibling.gameObject.GetComponent(typeof(UIRadioBtn)) as UIRadioBtn;
					if (other != null)
					{
						other.m_bValue = false;
					}
				}
			}
			m_bValue = value;
		}
	}
}

public class UISlider : AutoSpriteControlBase
{
	protected float m_Value;

	public float Value
	{
		get { return m_Value; }
		set { m_Value = Mathf.Clamp01(value); }
	}
}

public class UIProgressBar : AutoSpriteControlBase
{
	protected float m_Value;

	public float Value
	{
		get { return m_Value; }
		set { m_Value = Mathf.Clamp01(value); }
	}
}

public class UIListItemContainer : MonoBehaviour, IUIListObject
{
}

// Holds its items in order. Items already under the list in the scene (child objects carrying a list
// item) are its first items; CreateItem instantiates a prefab under the list.
public class UIScrollList : MonoBehaviour, IUIObject
{
	public GameObject[] PadLRUD = new GameObject[4];
	public float m_ScrollPosition;
	public int m_CurPadItem = -1;
	private List<IUIListObject> m_Items;

	private List<IUIListObject> Items
	{
		get
		{
			if (m_Items == null)
			{
				m_Items = new List<IUIListObject>();
				foreach (Transform child in transform)
				{
					IUIListObject item = child.gameObject.GetComponent(typeof(IUIListObject)) as IUIListObject;
					if (item != null)
					{
						m_Items.Add(item);
					}
				}
			}
			return m_Items;
		}
	}

	public int Count
	{
		get { return Items.Count; }
	}

	public IUIListObject CreateItem(GameObject prefab)
	{
		List<IUIListObject> items = Items;
		GameObject go = Object.Instantiate(prefab) as GameObject;
		go.transform.parent = transform;
		go.SetActive(true);
		IUIListObject item = go.GetComponent(typeof(IUIListObject)) as IUIListObject;
		if (item != null)
		{
			items.Add(item);
		}
		return item;
	}

	public IUIListObject GetItem(int index)
	{
		return index >= 0 && index < Items.Count ? Items[index] : null;
	}

	public void RemoveItem(int index, bool doNotDestroy)
	{
		GameObject go = ((Component)Items[index]).gameObject;
		Items.RemoveAt(index);
		if (doNotDestroy)
		{
			go.SetActive(false);
		}
		else
		{
			Object.Destroy(go);
		}
	}

	public void ClearList(bool destroy)
	{
		while (Items.Count > 0)
		{
			RemoveItem(Items.Count - 1, !destroy);
		}
		m_ScrollPosition = 0f;
		m_CurPadItem = -1;
	}

	// The scroll position runs from 0 (first item at the top) to 1 (last item); the move is immediate.
	public void ScrollToItem(int index, float scrollTime)
	{
		m_ScrollPosition = Items.Count > 1 ? Mathf.Clamp01((float)index / (Items.Count - 1)) : 0f;
	}

	public void SetCurPadItem(int index, bool b)
	{
		m_CurPadItem = index;
	}
}
