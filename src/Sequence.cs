using UnityEngine;
using System.Collections.Generic;
/// <summary>
/// Switch-button puzzle. Buttons in switchButtonSequence mode name this trigger as their
/// sequenceParent and hand it their sequenceValue when pressed. The order attribute lists the
/// values to enter, comma separated (e.g. "1,3,2"). Entering them in order completes the
/// sequence and sets its flag (flagName) on the map, and in the save once the stage is
/// completed. A wrong value clears what was entered and pops every button of the sequence back up.
/// </summary>
public class Sequence : Trigger
{
	protected List<int> m_Order = new List<int>();
	protected int m_NumEntered;
	protected Map m_BaseMap;
	protected bool m_bResetButtons;
	
	//------------------------------------------------
	// Create
	//------------------------------------------------
	
	public override void Create(GameObject ObjectRoot, LevelComponentObject ObjectInfo)
	{
		base.Create(ObjectRoot, ObjectInfo);
		
		m_Order.Clear();
		foreach (string Value in ObjectInfo.GetAttributeString("order", "").Split(','))
		{
			int Parsed = 0;
			if (int.TryParse(Value.Trim(), out Parsed))
			{
				m_Order.Add(Parsed);
			}
		}
		
		if (m_Order.Count == 0)
		{
			Helpers.AddError("Sequence '" + m_Name + "' has an invalid 'order' or no order at all");
		}
		
		m_NumEntered = 0;
	}
	
	//------------------------------------------------
	// Called once when we are leaving the current map after beating it
	//------------------------------------------------
	
	public override void OnStageCompleted()
	{
		if (m_bActivated && m_FlagName != "null")
		{
			SaveManager.instance.SetFlag(m_FlagName, 1);
		}
	}
	
	//------------------------------------------------
	// Reset (for restarting at a checkpoint)
	//------------------------------------------------
	
	public override void Reset(Map BaseMap)
	{
		base.Reset(BaseMap);
		
		// A completed sequence stays completed, as the flag parts it opened keep their place
		if (m_bActivated == false)
		{
			m_NumEntered = 0;
		}
	}
	
	//------------------------------------------------
	// Update
	//------------------------------------------------
	
	public override void Update(Map BaseMap, bool bMapActive)
	{
		base.Update(BaseMap, bMapActive);
		
		// After the buttons' own update, so the button that was pressed wrong pops back up too
		if (m_bResetButtons)
		{
			m_bResetButtons = false;
			BaseMap.ResetSwitchSequenceButtons(m_Name);
		}
	}
	
	//------------------------------------------------
	// PostCreate - tidy up after everything has been created
	//------------------------------------------------
	
	public override void PostCreate(Map BaseMap)
	{
		base.PostCreate(BaseMap);
		
		m_BaseMap = BaseMap;
	}
	
	//------------------------------------------------
	// AddValue() - a button of this sequence was pressed
	//------------------------------------------------
	
	public void AddValue(int Value)
	{
		if (m_bActivated || m_Order.Count == 0)
		{
			return;
		}
		
		if (m_Order[m_NumEntered] != Value)
		{
			// Wrong button: start again
			m_NumEntered = 0;
			m_bResetButtons = true;
			return;
		}
		
		m_NumEntered++;
		
		if (m_NumEntered == m_Order.Count)
		{
			SetActivated(true);
			
			if (m_FlagName != "null")
			{
				m_BaseMap.OnFlagModified(m_FlagName, 1);
			}
		}
	}
}
