/*
 * Sets stage results, play stats, an opened wearable, the controller choice and a jump binding
 * through SaveManager, saves them, then starts a second harness on the same data folder and checks
 * that each value comes back.
 */
using InControl;
using UnityEngine;
using Xunit;

// The save file (SaveManager through JSON).
public class SaveTests
{
	// The controller arrays hold left, right, up, down, jump, pause.
	const int JUMP = 4;

	[Fact]
	public void WhatTheSaveHoldsComesBackOnTheNextStart()
	{
		GameHarness First = new GameHarness();
		SaveManager Save = SaveManager.instance;
		// The four flags go in the order GetStageBadges hands them back: fastest time, all coins,
		// skull, completed.
		Save.SetStageInfo(0, 2, 12.3f, new GhostData(), true, false, true, true);
		Save.m_Stat_NumJumps = 42;
		Save.m_Stat_DistanceTravelled = 1234.56f;
		Save.SetOpenedWearableItem(eWearableItemType.Hats, 5);
		Save.SetControllerConfig(eControllerConfig.Keyboard);
		Save.m_ControllerConfigKey[JUMP] = KeyCode.Z;
		Save.m_ControllerConfigPad[JUMP] = InputControlType.Action2;
		Save.SaveData();

		// A new harness on the first one's data folder stands for the next start, so
		// SaveManager.instance is read again.
		new GameHarness(First.m_DataFolder);
		Save = SaveManager.instance;
		// bAllCoins starts true, so the assert below shows that the load wrote false into it.
		bool bFastestTime = false, bAllCoins = true, bSkull = false, bCompleted = false;
		Assert.True(Save.GetStageBadges(0, 2, ref bFastestTime, ref bAllCoins, ref bSkull, ref bCompleted));
		Assert.True(bFastestTime && !bAllCoins && bSkull && bCompleted);
		Assert.Equal(12.3f, Save.GetStageFastestTime(0, 2));
		Assert.Equal(42, Save.m_Stat_NumJumps);
		Assert.Equal(1234.56f, Save.m_Stat_DistanceTravelled);
		Assert.True(Save.HasOpenedWearableItem(eWearableItemType.Hats, 5));
		// The same index under another wearable type stays unopened.
		Assert.False(Save.HasOpenedWearableItem(eWearableItemType.Masks, 5));
		Assert.Equal(eControllerConfig.Keyboard, Save.GetControllerConfig());
		Assert.Equal(KeyCode.Z, Save.m_ControllerConfigKey[JUMP]);
		Assert.Equal(InputControlType.Action2, Save.m_ControllerConfigPad[JUMP]);
	}
}
