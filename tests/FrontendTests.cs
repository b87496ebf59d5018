using System.Collections.Generic;
using UnityEngine;
using Xunit;

// The frontend menus through the start: each "call" stands for a click on the scene button wired to that handler.
public class FrontendTests
{
	static GameHarness MainMenu()
	{
		return new GameHarness().StartToMainMenu();
	}

	static bool Alerted(GameHarness Game)
	{
		return Game.m_Output.Exists(Line => Line.StartsWith("alert:"));
	}

	[Fact]
	public void StartShowsTheFreeVersionAlertOnceThenTheStageMap()
	{
		GameHarness Game = MainMenu();
		Game.Run("call AreaSelectMenuManager.OnStartButtonPressed", "frames 60");
		Assert.True(Alerted(Game));
		Assert.DoesNotContain("panel: StageSelect", Game.Screen());

		Game.Run("alert OK", "frames 60");
		Assert.Contains("panel: StageSelect", Game.Screen());

		Game.m_Output.Clear();
		Game.Run("call StageSelectMenuManager.OnBackButtonPressed", "frames 60", "call AreaSelectMenuManager.OnStartButtonPressed", "frames 60");
		Assert.False(Alerted(Game));
		Assert.Contains("panel: StageSelect", Game.Screen());
		Game.AssertNoException();
	}

	[Theory]
	[InlineData("OnOptionsButtonPressed", "Options")]
	[InlineData("OnCostumesButtonPressed", "Costumes")]
	[InlineData("OnDayCharmsButtonPressed", "DayCharms")]
	public void MainMenuButtonsOpenTheirMenus(string Handler, string Panel)
	{
		GameHarness Game = MainMenu();
		Game.Run("call AreaSelectMenuManager." + Handler, "frames 60");
		List<string> Screen = Game.Screen();
		Assert.Contains("panel: " + Panel, Screen);
		Assert.DoesNotContain("panel: AreaSelect", Screen);
		Game.AssertNoException();
	}

	[Fact]
	public void AchievementsNeedTheSignInThatStaysBehindThePaidUnlock()
	{
		GameHarness Game = MainMenu();
		Game.Run("call AreaSelectMenuManager.OnAchievementsButtonPressed", "frames 120");
		Assert.True(Game.Printed("sound: GuiButton"));
		Assert.DoesNotContain(Game.m_Output, Line => Line.StartsWith("play games:"));
		Game.AssertNoException();
	}

	// A save holding the first Stages stages of area 0, each with the given badges (fastest, all coins, skull, completed).
	static string SaveWithStages(int Stages, bool bFastest, bool bCoins, bool bSkull)
	{
		GameHarness Earlier = new GameHarness();
		for (int Stage = 0; Stage < Stages; Stage++)
		{
			SaveManager.instance.SetStageInfo(0, Stage, 20f + Stage, new GhostData(), bFastest, bCoins, bSkull, true);
		}
		return Earlier.m_DataFolder;
	}

	[Fact]
	public void PrestigeShowsOnlyBehindThePaidUnlock()
	{
		GameHarness Game = new GameHarness(SaveWithStages(6, false, false, false)).StartToMainMenu();
		Assert.Contains("text label: Start", Game.Screen());
		Assert.DoesNotContain("text label: Prestige", Game.Screen());

		// Only a test may make the store answer paid: the area 2 prompt buys the unlock.
		IAPManager.TestAnswerPaid = true;
		try
		{
			Game.Run("call AreaSelectMenuManager.OnStartButtonPressed", "alert OK", "frames 60", "drag 800 320 200 320 200", "frames 60",
				"call StageSelectMenuManager.OnStageButtonPressed 1 0 false", "alert OK", "alert OK", "call StageSelectMenuManager.OnBackButtonPressed", "frames 100");
		}
		finally
		{
			IAPManager.TestAnswerPaid = false;
		}
		Assert.True(Game.Printed("store: purchase debuglogging -> paid"));
		Assert.Contains("text label: Prestige", Game.Screen());

		Game.Run("call AreaSelectMenuManager.OnPrestigeButtonPressed", "frames 30");
		Assert.Contains("panel: PrestigeStart", Game.Screen());
		Game.Run("call PrestigeStartMenuManager.OnStartButtonPressed", "frames 200");
		Assert.Equal(1, PlayerPrefs.GetInt("PrestigeMode"));
		Assert.Equal("Area0_Stage0", PlayerPrefs.GetString("LastLevelName"));
		Game.AssertNoException();
	}
}
