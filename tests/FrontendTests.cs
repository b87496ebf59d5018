/*
 * Drives the frontend menus through GameHarness and checks what they show and save. Each test
 * builds a harness, sometimes on a data folder prepared by SaveWithStages, and sends text commands
 * through Run. It then reads the printed output lines, the Screen listing of visible panels,
 * labels and toggles, or the live manager singletons and SaveManager.instance. Frames are run
 * between clicks so fades and panel changes finish before anything is read. Persistence is checked
 * by opening a second harness on the same m_DataFolder: whatever the first run saved must be there
 * after StartToMainMenu.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// The frontend menus through the start: each "call" stands for a click on the scene button wired to that handler.
public class FrontendTests
{
	/// <summary>
	/// Shared starting point for tests that need the main menu and no prepared save.
	/// </summary>
	static GameHarness MainMenu()
	{
		return new GameHarness().StartToMainMenu();
	}

	/// <summary>
	/// Scans every line printed since the harness began or since m_Output was last cleared, so a
	/// check for a second alert must clear the list first.
	/// </summary>
	static bool Alerted(GameHarness Game)
	{
		return Game.m_Output.Exists(Line => Line.StartsWith("alert:"));
	}

	[Fact]
	public void StartShowsTheFreeVersionAlertOnceThenTheStageMap()
	{
		GameHarness Game = MainMenu();
		// The first press of Start must raise an alert and hold the stage map back until the alert
		// is answered.
		Game.Run("call AreaSelectMenuManager.OnStartButtonPressed", "frames 60");
		Assert.True(Alerted(Game));
		Assert.DoesNotContain("panel: StageSelect", Game.Screen());

		// Answering OK lets the stage map panel appear.
		Game.Run("alert OK", "frames 60");
		Assert.Contains("panel: StageSelect", Game.Screen());

		// Clearing the output makes the next Alerted call see only lines from the second start;
		// without it the first alert would still be found and the check would fail.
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
		// Handler names the AreaSelectMenuManager method to press; after 60 frames its panel must
		// show and the main menu panel must be gone.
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
		// The click sound still plays, but no line with the sign-in output prefix may appear while
		// the paid unlock is not owned.
		Game.Run("call AreaSelectMenuManager.OnAchievementsButtonPressed", "frames 120");
		Assert.True(Game.Printed("sound: GuiButton"));
		Assert.DoesNotContain(Game.m_Output, Line => Line.StartsWith("play games:"));
		Game.AssertNoException();
	}

	// A save holding the first Stages stages of area 0, each with the given badges (fastest, all coins, skull, completed).
	internal static string SaveWithStages(int Stages, bool bFastest, bool bCoins, bool bSkull)
	{
		// The harness is made only so that SaveManager.instance exists with its own data folder;
		// nothing is run on it, and a later harness opened on the returned folder reads what is
		// written here.
		GameHarness Earlier = new GameHarness();
		for (int Stage = 0; Stage < Stages; Stage++)
		{
			// Each stage gets a time of 20 plus its index, a blank ghost and a final true that
			// marks it completed; with all three badges on, a stage counts four badges, so six
			// such stages give the 24 checked in BadgesPadlocksAndGoldComeFromTheSave.
			SaveManager.instance.SetStageInfo(0, Stage, 20f + Stage, new GhostData(), bFastest, bCoins, bSkull, true);
		}
		return Earlier.m_DataFolder;
	}

	[Fact]
	public void PrestigeShowsOnlyBehindThePaidUnlockAndARunGoesStageToStageToItsPanel()
	{
		// Six completed stages are saved, yet only Start shows; Prestige must stay hidden until
		// the paid unlock is owned.
		GameHarness Game = new GameHarness(SaveWithStages(6, false, false, false)).StartToMainMenu();
		Assert.Contains("text label: Start", Game.Screen());
		Assert.DoesNotContain("text label: Prestige", Game.Screen());

		// Only a test may make the store answer paid: the area 2 prompt buys the unlock.
		IAPManager.TestAnswerPaid = true;
		// TestAnswerPaid is static, so it is reset in finally; otherwise a failing Run would leave
		// the store answering paid for every later test.
		try
		{
			// Trace: Start, OK for the first alert, drag to the next area, then pressing its first
			// stage brings the purchase prompt. The two alert OKs answer the prompts, and Back
			// returns to the main menu, where Prestige must now show.
			Game.Run("call AreaSelectMenuManager.OnStartButtonPressed", "alert OK", "frames 60", "drag 800 320 200 320 200", "frames 60",
				"call StageSelectMenuManager.OnStageButtonPressed 1 0 false", "alert OK", "alert OK", "call StageSelectMenuManager.OnBackButtonPressed", "frames 100");
		}
		finally
		{
			IAPManager.TestAnswerPaid = false;
		}
		Assert.True(Game.Printed("store: purchase debuglogging -> paid"));
		Assert.Contains("text label: Prestige", Game.Screen());
		// The save keeps the unlock for the next start.
		Game = new GameHarness(Game.m_DataFolder).StartToMainMenu();
		Assert.Contains("text label: Prestige", Game.Screen());

		Game.Run("call AreaSelectMenuManager.OnPrestigeButtonPressed", "frames 30");
		Assert.Contains("panel: PrestigeStart", Game.Screen());
		// Starting prestige must set the PrestigeMode preference to 1 and load the first stage of
		// area 0, recorded as LastLevelName.
		Game.Run("call PrestigeStartMenuManager.OnStartButtonPressed", "frames 200");
		Assert.Equal(1, PlayerPrefs.GetInt("PrestigeMode"));
		Assert.Equal("Area0_Stage0", PlayerPrefs.GetString("LastLevelName"));

		// Stage 1-1 run to its end moves the run on to 1-2, where the player walks into the water and drowns: the run ends.
		Game.Run(StageTests.STAGE0_RUN.Skip(2).Concat(StageTests.STAGE0_END).Append("frames 300").ToArray());
		// LastLevelName moves on only if the stage run reached its end. Here STAGE0_RUN is used
		// without its first two commands, followed by STAGE0_END and 300 frames, while prestige
		// start has already loaded Area0_Stage0.
		Assert.Equal("Area0_Stage1", PlayerPrefs.GetString("LastLevelName"));
		Assert.Contains("text m_txtStageName: Stage 1-2", Game.Screen());
		// Holding right for 200 frames walks into the water; the 1100 frames after release leave
		// time for the death and for the PrestigeComplete panel.
		Game.Run("hold RightArrow", "frames 200", "release RightArrow", "frames 1100");
		List<string> Screen = Game.Screen();
		Assert.Contains("panel: PrestigeComplete", Screen);
		// Only the end of the m_txtLastRun text is pinned; its start is left free.
		Assert.Contains(Screen, Line => Line.StartsWith("text m_txtLastRun:") && Line.EndsWith(" Area 1 Stage 1"));
		Game.AssertNoException();
	}

	static GameHarness StageMap(string DataFolder = null)
	{
		// Opens the stage map: Start, then OK for the alert the first start raises, then 100
		// frames for the map to settle.
		GameHarness Game = new GameHarness(DataFolder).StartToMainMenu();
		Game.Run("call AreaSelectMenuManager.OnStartButtonPressed", "alert OK", "frames 100");
		return Game;
	}

	static StageButton Button(int Area, int Stage)
	{
		// Stage is a position in the child order GetComponentsInChildren returns under that area's
		// m_StageButtons entry.
		return StageSelectMenuManager.instance.m_StageButtons[Area].GetComponentsInChildren<StageButton>()[Stage];
	}

	[Fact]
	public void AStageOfAreaOneStartsTheGame()
	{
		GameHarness Game = StageMap();
		// Area 0, stage 1: the press must load Area0_Stage1 outside prestige mode and finish the
		// fade before the in-game Pause label shows.
		Game.Run("call StageSelectMenuManager.OnStageButtonPressed 0 1 false", "frames 120");
		Assert.Equal("Area0_Stage1", PlayerPrefs.GetString("LastLevelName"));
		Assert.Equal(0, PlayerPrefs.GetInt("PrestigeMode"));
		Assert.True(Game.Printed("fade: out done"));
		Assert.Contains("text label: Pause", Game.Screen());
		Game.AssertNoException();
	}

	[Fact]
	public void ALaterAreaWhileUnpaidPromptsThePurchaseAndStaysLocked()
	{
		GameHarness Game = StageMap();
		// Stage 0 of area index 1 while unpaid: the alert OK accepts the purchase prompt, and the
		// store answers not paid because TestAnswerPaid is false.
		Game.Run("drag 800 320 200 320 200", "frames 60", "call StageSelectMenuManager.OnStageButtonPressed 1 0 false", "alert OK");
		Assert.True(Game.Printed("store: purchase debuglogging -> not paid"));
		// The refused purchase must leave GetDebugLogging false.
		Assert.False(SaveManager.instance.GetDebugLogging());
		Assert.Contains("panel: StageSelect", Game.Screen());
		// "call" presses buttons only: no static method, plain class or argument that is not a typed value.
		Game.Run("call SaveManager.SetDebugLogging true", "call StageSelectMenuManager.GetComponent SpriteText");
		Assert.False(SaveManager.instance.GetDebugLogging());
		// Each rejected command prints its own bad command line, so exactly two are counted, and
		// the flag still reads false.
		Assert.Equal(2, Game.m_Output.FindAll(Line => Line.StartsWith("bad command: call")).Count);

		Game.m_Output.Clear();
		// Cancel on the purchase prompt: the alert still shows, but no purchase is tried and the
		// stage map stays.
		Game.Run("call StageSelectMenuManager.OnStageButtonPressed 1 0 false", "alert Cancel", "frames 60");
		Assert.True(Game.m_Output.Exists(Line => Line.StartsWith("alert:")));
		Assert.False(Game.Printed("store: purchase debuglogging -> not paid"));
		Assert.Contains("panel: StageSelect", Game.Screen());
		Game.AssertNoException();
	}

	[Fact]
	public void DragAndFlickSwitchAreas()
	{
		GameHarness Game = StageMap();
		// A slow drag of three quarters of an area to the left snaps to the next area.
		Game.Run("drag 800 320 200 320 200", "frames 60");
		// The radio line names the selected area's button by its index from 0.
		Assert.Contains("radio on: m_AreaButtons1", Game.Screen());
		// A short quick flick moves one area on.
		Game.Run("drag 800 320 700 320 3", "frames 60");
		Assert.Contains("radio on: m_AreaButtons2", Game.Screen());
		// A short slow drag snaps back.
		Game.Run("drag 500 320 460 320 40", "frames 60");
		Assert.Contains("radio on: m_AreaButtons2", Game.Screen());
		// A drag that starts off the stage band does nothing.
		Game.Run("drag 800 620 100 620 4", "frames 60");
		Assert.Contains("radio on: m_AreaButtons2", Game.Screen());
		Game.AssertNoException();
	}

	[Fact]
	public void PadFocusOnAnotherAreasStageSwitchesArea()
	{
		// Two DPadRight presses keep the focus within area 0; the third reaches a stage of area
		// index 1 and switches the area, and DPadLeft moves the focus back.
		GameHarness Game = StageMap(SaveWithStages(6, false, false, false));
		Game.Run("pad DPadRight", "pad DPadRight", "frames 30");
		Assert.Contains("radio on: m_AreaButtons0", Game.Screen());
		Game.Run("pad DPadRight", "frames 60");
		Assert.Contains("radio on: m_AreaButtons1", Game.Screen());
		Game.Run("pad DPadLeft", "frames 60");
		Assert.Contains("radio on: m_AreaButtons0", Game.Screen());
		Game.AssertNoException();
	}

	[Fact]
	public void StageMapBackReturnsToTheMainMenu()
	{
		GameHarness Game = StageMap();
		// Back plays the back-button sound and swaps the stage map for the main menu panel within
		// 100 frames.
		Game.Run("call StageSelectMenuManager.OnBackButtonPressed", "frames 100");
		Assert.True(Game.Printed("sound: GuiBackButton"));
		Assert.Contains("panel: AreaSelect", Game.Screen());
		Assert.DoesNotContain("panel: StageSelect", Game.Screen());
	}

	[Fact]
	public void BadgesPadlocksAndGoldComeFromTheSave()
	{
		GameHarness Game = StageMap(SaveWithStages(6, true, true, true));
		List<string> Screen = Game.Screen();
		// Worked numbers: six stages with all four badges give 6 × 4 = 24, and the line for the
		// next locked area asks for 34 badges for Area 4.
		Assert.Contains("text m_txtTotalBadges: Badges: 24", Screen);
		Assert.Contains("text m_txtBadgesRequired: 34 badges unlock Area 4", Screen);
		// Area 1 is all gold; area 2 is open by badges and completion; area 3 waits for area 2's stages.
		Assert.Contains("shown: Gold", Screen);
		// Each of the six stages holding every badge shows its gold overlay.
		Assert.Equal(6, Screen.FindAll(Line => Line == "shown: m_StageButtonGold").Count);
		// The padlock list is exact and ordered, so padlocks 2 to 4 must show and padlock 1 must
		// not.
		Assert.Equal(new[] { "shown: m_StagePadlocks2", "shown: m_StagePadlocks3", "shown: m_StagePadlocks4" }, Screen.FindAll(Line => Line.Contains("Padlock")));
		Assert.Contains("toggle m_ToggleBadgeSkull: 0", Screen);
	}

	[Fact]
	public void StagesAfterTheFirstUncompletedOneAreDisabled()
	{
		GameHarness Game = StageMap(SaveWithStages(3, false, true, false));
		List<string> Screen = Game.Screen();
		// Three completed stages with only the coins badge: 3 × 2 (coins plus completed) = 6
		// badges.
		Assert.Contains("text m_txtTotalBadges: Badges: 6", Screen);
		// Area 1's first four stages are bright, its fifth dimmed.
		Assert.Equal("dimmed: Stage4", Screen.Find(Line => Line.StartsWith("dimmed")));
		Assert.Equal(0, Button(0, 2).m_ToggleBadgeAllCoins.StateNum);
		Assert.Equal(1, Button(0, 2).m_ToggleBadgeFastestTime.StateNum);
		Assert.Equal(1, Button(0, 3).m_ToggleBadgeComplete.StateNum);
		// Without every badge the stage's gold overlay stays hidden.
		Assert.False(Button(0, 2).m_StageButtonGold.gameObject.activeSelf);
		// Six badges are enough for area 2, but area 1 is not finished.
		Assert.True(StageSelectMenuManager.instance.m_StagePadlocks[1].activeSelf);

		// A disabled stage does nothing when pressed.
		Game.Run("call StageSelectMenuManager.OnStageButtonPressed 0 4 true", "frames 60");
		Assert.Contains("panel: StageSelect", Game.Screen());
	}

	static GameHarness Options(string DataFolder = null)
	{
		GameHarness Game = new GameHarness(DataFolder).StartToMainMenu();
		Game.Run("call AreaSelectMenuManager.OnOptionsButtonPressed", "frames 100");
		return Game;
	}

	[Fact]
	public void OptionsBackSavesAndReturnsToTheMainMenu()
	{
		GameHarness Game = Options();
		// One press turns the DPad from visible to hidden. Back writes the save, which the next
		// harness reads.
		Game.Run("call OptionsManager.OnDPadToggleButtonPressed", "call OptionsManager.OnBackButtonPressed", "frames 100");
		Assert.Contains("panel: AreaSelect", Game.Screen());

		new GameHarness(Game.m_DataFolder).StartToMainMenu();
		Assert.False(SaveManager.instance.GetDPadVisible());
	}

	[Fact]
	public void ResetDataAsksThenClearsTheSave()
	{
		// Three stages with the fastest badge give 3 × 2 = 6 badges, so the badge count shows
		// whether the reset ran.
		GameHarness Game = Options(SaveWithStages(3, true, false, false));
		Game.Run("call OptionsManager.OnResetDataButtonPressed", "frames 2");
		Assert.Contains("panel: GenericDialog", Game.Screen());
		Assert.Contains("text m_txtHeader: Reset Data", Game.Screen());
		// No keeps the data.
		Game.Run("call GenericDialogManager.OnButton2ButtonPressed", "frames 2");
		Assert.DoesNotContain("panel: GenericDialog", Game.Screen());
		Assert.Equal(6, SaveManager.instance.GetTotalBadges());

		// Button1 confirms: the badges drop to 0 at once, and a new harness on the same folder
		// finds no completed stages, so the cleared save was written.
		Game.Run("call OptionsManager.OnResetDataButtonPressed", "frames 2", "call GenericDialogManager.OnButton1ButtonPressed", "frames 2");
		Assert.DoesNotContain("panel: GenericDialog", Game.Screen());
		Assert.Equal(0, SaveManager.instance.GetTotalBadges());

		new GameHarness(Game.m_DataFolder).StartToMainMenu();
		Assert.Equal(0, SaveManager.instance.GetNumStagesCompleted());
	}

	[Fact]
	public void CreditsShowUntilTheirButton()
	{
		GameHarness Game = Options();
		// Credits open in the generic dialog; its first button closes it and leaves the Options
		// panel in view.
		Game.Run("call OptionsManager.OnCreditsButtonPressed", "frames 2");
		Assert.Contains("text m_txtHeader: Credits", Game.Screen());
		Game.Run("call GenericDialogManager.OnButton1ButtonPressed", "frames 2");
		Assert.DoesNotContain("panel: GenericDialog", Game.Screen());
		Assert.Contains("panel: Options", Game.Screen());
	}

	[Fact]
	public void VolumeSlidersAreSaved()
	{
		GameHarness Game = Options();
		Game.Run("call OptionsManager.OnVolumesButtonPressed", "frames 2");
		Assert.Contains("panel: Volumes", Game.Screen());
		Assert.Equal(SaveManager.instance.GetVolumeMusic(), VolumesDialogManager.instance.m_SliderVolumeMusic.Value);

		// Dragging a slider sets its value, then runs its handler.
		Game.Run("call UISlider.set_Value@m_SliderVolumeMusic 0.25", "call VolumesDialogManager.OnSliderVolumeMusic",
			"call UISlider.set_Value@m_SliderVolumeFX 0.5", "call VolumesDialogManager.OnSliderVolumeFX", "frames 2");
		// Changing the effects volume must play the Jump sound.
		Assert.True(Game.Printed("sound: Jump"));
		Game.Run("call VolumesDialogManager.OnButton1ButtonPressed", "frames 2");
		Assert.DoesNotContain("panel: Volumes", Game.Screen());

		new GameHarness(Game.m_DataFolder).StartToMainMenu();
		Assert.Equal(0.25f, SaveManager.instance.GetVolumeMusic());
		Assert.Equal(0.5f, SaveManager.instance.GetVolumeFX());
	}

	[Fact]
	public void GhostTogglesFlipAndRelabel()
	{
		GameHarness Game = Options();
		// Recent, Friends and BestTime are pressed once and Peers twice, so Peers ends in its
		// starting state. The single presses must read off or false, and Peers must read true.
		Game.Run("call OptionsManager.OnGhostsButtonPressed", "call GhostsDialogManager.OnRecentGhostsButtonPressed", "call GhostsDialogManager.OnFriendsGhostsButtonPressed",
			"call GhostsDialogManager.OnBestTimeGhostsButtonPressed", "call GhostsDialogManager.OnPeersGhostsButtonPressed", "call GhostsDialogManager.OnPeersGhostsButtonPressed", "frames 2");
		List<string> Screen = Game.Screen();
		Assert.Contains("text m_RecentGhostsButtonText: Recent Ghosts: Off", Screen);
		Assert.Contains("text m_BestTimeGhostsButtonText: Best Time Ghost: Off", Screen);
		Assert.False(SaveManager.instance.FriendsGhostsOn);
		Assert.True(SaveManager.instance.PeerGhostsOn);
		Game.Run("call GhostsDialogManager.OnBackButtonPressed", "frames 2");
		Assert.DoesNotContain("panel: Ghosts", Game.Screen());
	}

	[Fact]
	public void ContactUsOpensMailAndPages()
	{
		GameHarness Game = Options();
		// Report a problem opens the mail composer, and the other three buttons each open a web
		// view, so exactly 3 web view lines are expected.
		Game.Run("call OptionsManager.OnContactUsButtonPressed", "call ContactUsDialogManager.OnReportAProblemButton", "call ContactUsDialogManager.OnWebsiteButtonPressed",
			"call ContactUsDialogManager.OnTwitterButtonPressed", "call ContactUsDialogManager.OnFacebookButtonPressed", "frames 2");
		Assert.Contains(Game.m_Output, Line => Line.StartsWith("mail composer:"));
		Assert.Equal(3, Game.m_Output.FindAll(Line => Line.StartsWith("web view:")).Count);
		Game.Run("call ContactUsDialogManager.OnBackButtonPressed", "frames 2");
		Assert.DoesNotContain("panel: ContactUs", Game.Screen());
	}

	[Fact]
	public void StatisticsShowTheSaveThenGoBack()
	{
		// Two stages with all badges: 2 of 30 stages and 2 × 4 = 8 of 120 badges, which matches
		// four badges per stage.
		GameHarness Game = Options(SaveWithStages(2, true, true, true));
		Game.Run("call OptionsManager.OnStatsButtonPressed", "frames 100");
		List<string> Screen = Game.Screen();
		Assert.Contains("panel: Stats", Screen);
		Assert.Contains("text m_txtValue: 2/30", Screen);
		Assert.Contains("text m_txtValue: 8/120", Screen);
		Game.Run("call StatsManager.OnBackButtonPressed", "frames 100");
		Assert.Contains("panel: Options", Game.Screen());
	}

	[Fact]
	public void ControllerConfigRebindsThePadAndRestoresDefaults()
	{
		GameHarness Game = Options();
		// OnChangeButtonPressed starts the rebinding; each pad press below then gets two frames to
		// register.
		Game.Run("call OptionsManager.OnControllerConfigButtonPressed", "frames 100", "call ControllerConfigManager.OnChangeButtonPressed", "frames 2");
		foreach (string Button in new string[] { "Action2", "Action2", "Action3", "Action4", "LeftBumper", "RightBumper", "Action1" })
		{
			Game.Run("pad " + Button, "frames 2");
		}
		// After the sequence, pad slot 1 holds Action3, the press that came after the repeated
		// Action2, and the screen shows Button2 and Button1 labels.
		Assert.Contains("text m_txtPadValue: Button2", Game.Screen());
		Assert.Contains("text m_txtPadValue: Button1", Game.Screen());
		Assert.Equal(InControl.InputControlType.Action3, SaveManager.instance.m_ControllerConfigPad[1]);

		// Defaults put slot 1 back to DPadRight.
		Game.Run("call ControllerConfigManager.OnDefaultsButtonPressed", "frames 2");
		Assert.Equal(InControl.InputControlType.DPadRight, SaveManager.instance.m_ControllerConfigPad[1]);
		Game.Run("call ControllerConfigManager.OnBackButtonPressed", "frames 100");
		Assert.Contains("panel: Options", Game.Screen());
	}

	[Fact]
	public void RateGameAsksForAReview()
	{
		GameHarness Game = Options();
		Game.Run("call OptionsManager.OnRateGameButtonPressed", "frames 2");
		Assert.Contains(Game.m_Output, Line => Line.StartsWith("review prompt:"));
	}

	[Fact]
	public void HiddenOptionsStillWork()
	{
		GameHarness Game = Options();
		// Each hidden option is pressed once: difficulty reads Easy, the DPad turns off, dev mode
		// turns on, and the two flag buttons pick eyeFlag02 and then set it on, stored as 1.
		Game.Run("call OptionsManager.OnDifficultyButtonPressed", "call OptionsManager.OnDPadToggleButtonPressed", "call OptionsManager.OnDevModeButtonPressed",
			"call OptionsManager.OnFlagButtonPressed", "call OptionsManager.OnFlagStateButtonPressed", "frames 2");
		Assert.Equal("Difficulty: Easy", OptionsManager.instance.m_DifficultyButtonText.Text);
		Assert.Equal("DPad: Off", OptionsManager.instance.m_DPadToggleButtonText.Text);
		Assert.True(SaveManager.instance.GetDevMode());
		Assert.Equal("Flag: eyeFlag02 - ON", OptionsManager.instance.m_FlagModeButtonText.Text);
		Assert.Equal(1, SaveManager.instance.GetFlagValue("eyeFlag02"));

		// The argument picks the mini game; 2 must load the MiniGame_SnakeMos scene.
		Game.Run("call OptionsManager.OnMiniGameButtonPressed 2", "frames 30");
		Assert.True(Game.Printed("scene: MiniGame_SnakeMos"));
		Game.AssertNoException();
	}

	static GameHarness Costumes(string DataFolder = null)
	{
		GameHarness Game = new GameHarness(DataFolder).StartToMainMenu();
		Game.Run("call AreaSelectMenuManager.OnCostumesButtonPressed", "frames 100");
		return Game;
	}

	static WearableItemListItem Row(int Index)
	{
		// GetItem hands back the row as an object, and the Component cast reaches its
		// WearableItemListItem. Row 0 is the none row with m_ItemIndex -1, so items start at row
		// 1.
		return ((Component)CostumesManager.instance.m_ScrollListItems.GetItem(Index)).GetComponent<WearableItemListItem>();
	}

	// Six badges unlock the cap (3 badges), still wrapped.
	static string SixBadges()
	{
		return SaveWithStages(6, false, false, false);
	}

	[Fact]
	public void ChangingTabListsThatTypeWithANoneRow()
	{
		GameHarness Game = Costumes(SixBadges());
		// The list already has 3 rows before any tab change, and the hats tab shows its
		// notification badge for the wrapped cap.
		Assert.Equal(3, CostumesManager.instance.m_ScrollListItems.Count);
		Assert.True(CostumesManager.instance.m_TypeTabsNotificationBadges[(int)eWearableItemType.Hats].activeSelf);

		// Tab 3 is the hats type, as the z checks below show: the chosen tab comes forward to z -1
		// and the others sit back at 1.
		Game.Run("call CostumesManager.OnTypeChanged 3", "frames 2");
		Assert.Equal(3, CostumesManager.instance.m_ScrollListItems.Count);
		Assert.Equal(-1, Row(0).m_ItemIndex);
		// With no hat worn, the pad's focus is on the none row.
		Assert.Equal(0, CostumesManager.instance.m_ScrollListItems.m_CurPadItem);
		Assert.Equal(-1f, CostumesManager.instance.m_TypeTabs[(int)eWearableItemType.Hats].transform.localPosition.z);
		Assert.Equal(1f, CostumesManager.instance.m_TypeTabs[(int)eWearableItemType.Costumes].transform.localPosition.z);
		Game.AssertNoException();
	}

	[Fact]
	public void OpeningAPresentUnwrapsIt()
	{
		GameHarness Game = Costumes(SixBadges());
		Game.Run("call CostumesManager.OnTypeChanged 3", "frames 2");
		Assert.True(Row(1).m_sprPresentCover.gameObject.activeSelf);
		// The @1 suffix sends the press to row 1. A first press on a wrapped item unwraps it over
		// 120 frames and clears the hats notification.
		Game.Run("call WearableItemListItem.OnItemButtonPressed@1", "frames 120");
		Assert.True(Game.Printed("sound: GuiOpenPresent"));
		Assert.False(Row(1).m_sprPresentCover.gameObject.activeSelf);
		Assert.True(SaveManager.instance.HasOpenedWearableItem(eWearableItemType.Hats, 0));
		Assert.False(CostumesManager.instance.m_TypeTabsNotificationBadges[(int)eWearableItemType.Hats].activeSelf);
		// Opening does not put it on.
		Assert.Equal(-1, SaveManager.instance.CurrentAddonHats);
		Game.AssertNoException();
	}

	[Fact]
	public void WearingAnItemThenBackSavesTheOutfitAndTheGhostTexture()
	{
		GameHarness Game = Costumes(SixBadges());
		Game.Run("call CostumesManager.OnTypeChanged 3", "frames 2");
		// The first press unwraps; after 120 frames the second press wears the item.
		// CurrentAddonHats becomes 0 and the highlight moves from the none row to row 1.
		Row(1).OnItemButtonPressed();
		Game.Run("frames 120");
		Row(1).OnItemButtonPressed();
		Assert.True(Game.Printed("sound: GuiChangeCostume"));
		Assert.Equal(0, SaveManager.instance.CurrentAddonHats);
		Assert.True(Row(1).m_sprHighlight.gameObject.activeSelf);
		Assert.False(Row(0).m_sprHighlight.gameObject.activeSelf);

		// Back must save the outfit, write CustomMosGhost.png into the data folder and count one
		// costume change.
		Game.Run("call CostumesManager.OnBackButtonPressed", "frames 100");
		Assert.Contains("panel: AreaSelect", Game.Screen());
		Assert.True(System.IO.File.Exists(System.IO.Path.Combine(Game.m_DataFolder, "CustomMosGhost.png")));
		Assert.Equal(1, SaveManager.instance.m_Stat_NumCostumeChanges);

		new GameHarness(Game.m_DataFolder).StartToMainMenu();
		Assert.Equal(0, SaveManager.instance.CurrentAddonHats);
		Assert.True(SaveManager.instance.HasOpenedWearableItem(eWearableItemType.Hats, 0));
	}

	// A visit that swaps the shirt for the scarf changes two parts by one each way, and still counts.
	[Fact]
	public void SwappingOneWornItemForAnotherCountsAsACostumeChange()
	{
		// Six stages with the fastest badge: 6 × 2 = 12 badges.
		GameHarness Game = Costumes(SaveWithStages(6, true, false, false));
		Game.Run("call CostumesManager.OnTypeChanged 1", "frames 2");
		Row(1).OnItemButtonPressed();
		Game.Run("frames 120");
		Row(1).OnItemButtonPressed();
		// First visit: unwrap and wear row 1 of tab 1, and Back counts one change. The second
		// visit takes that item off through row 0, unwraps and wears row 1 of tab 0, and its Back
		// counts the second change.
		Game.Run("call CostumesManager.OnBackButtonPressed", "frames 100", "call AreaSelectMenuManager.OnCostumesButtonPressed", "frames 100");
		Game.Run("call CostumesManager.OnTypeChanged 1", "frames 2");
		Row(0).OnItemButtonPressed();
		Game.Run("call CostumesManager.OnTypeChanged 0", "frames 2");
		Row(1).OnItemButtonPressed();
		Game.Run("frames 120");
		Row(1).OnItemButtonPressed();
		Game.Run("call CostumesManager.OnBackButtonPressed", "frames 100");
		Assert.Equal(0, SaveManager.instance.CurrentAddonAccessories);
		Assert.Equal(-1, SaveManager.instance.CurrentAddonClothing);
		Assert.Equal(2, SaveManager.instance.m_Stat_NumCostumeChanges);
		Game.AssertNoException();
	}

	[Fact]
	public void ResetTakesEverythingOffAndRandomPicksOnlyUnwrappedItems()
	{
		GameHarness Game = Costumes(SixBadges());
		Game.Run("call CostumesManager.OnTypeChanged 3", "frames 2");
		Row(1).OnItemButtonPressed();
		Game.Run("frames 120");
		Row(1).OnItemButtonPressed();
		// Reset takes the hat off and returns the costume to index 0, so the none row is
		// highlighted again.
		Game.Run("call CostumesManager.OnResetButtonPressed");
		Assert.Equal(-1, SaveManager.instance.CurrentAddonHats);
		Assert.Equal(0, SaveManager.instance.CurrentCostume);
		Assert.True(Row(0).m_sprHighlight.gameObject.activeSelf);

		// The scarf is unlocked but still wrapped, so it never comes up.
		for (int i = 0; i < 10; i++)
		{
			// Ten presses give Random room to land on any choice; each time the accessory must
			// stay none and the hat may only be none or the unwrapped cap.
			Game.Run("call CostumesManager.OnRandomButtonPressed");
			Assert.Equal(-1, SaveManager.instance.CurrentAddonAccessories);
			Assert.InRange(SaveManager.instance.CurrentAddonHats, -1, 0);
		}
		Game.AssertNoException();
	}

	[Fact]
	public void TheCalendarShowsCollectedCharmsAndTodayThenGoesBack()
	{
		// A first harness writes day 5 as collected, and the second reads it from the same folder.
		GameHarness Earlier = new GameHarness();
		SaveManager.instance.SetDayCharmCollected(5);
		GameHarness Game = new GameHarness(Earlier.m_DataFolder).StartToMainMenu();
		Game.Run("call AreaSelectMenuManager.OnDayCharmsButtonPressed", "frames 100");
		Transform Cells = DayCharmsMenuManager.instance.m_CharmListObject.transform;
		Assert.Equal(30, Cells.gameObject.GetComponentsInChildren<CharmMenuItem>().Length);
		// Cells count from 0 and days from 1, so day 5 is cell 4, whose second child toggle reads
		// 1, while cell 5 (day 6) reads 0.
		Assert.Equal(1, Cells.GetChild(4).GetChild(1).gameObject.GetComponent<UIStateToggleBtn>().StateNum);
		Assert.Equal(0, Cells.GetChild(5).GetChild(1).gameObject.GetComponent<UIStateToggleBtn>().StateNum);
		int Today = System.DateTime.Today.Day;
		// There are only 30 cells, so on day 31 the pulse on today's label is not checked.
		if (Today <= 30)
		{
			Assert.NotNull(Cells.GetChild(Today - 1).GetChild(0).gameObject.GetComponent<TextPulse>());
		}

		Game.Run("call DayCharmsMenuManager.OnBackButtonPressed", "frames 100");
		Assert.Contains("panel: AreaSelect", Game.Screen());
		Assert.DoesNotContain("panel: DayCharms", Game.Screen());
		Game.AssertNoException();
	}

	[Fact]
	public void AchievementsEarnedShowAsPopupsOneAtATime()
	{
		GameHarness Game = new GameHarness(SaveWithStages(6, false, false, false));
		// Once the frontend is up the achievements are checked: the six completed stages earn two, shown after the first 4 s.
		Game.m_Player.Start();
		// Frame trace: nothing after 200 frames, the first popup by 300, the second by 485 and
		// neither by 670, so the two popups show one after the other.
		Game.Run("frames 200");
		Assert.DoesNotContain(Game.Screen(), Line => Line.StartsWith("text m_txtAchievementName"));
		Game.Run("frames 100");
		Assert.Contains("text m_txtAchievementName: Complete a stage", Game.Screen());
		Game.Run("frames 185");
		Assert.Contains("text m_txtAchievementName: Complete 6 stages", Game.Screen());
		Game.Run("frames 185");
		Assert.DoesNotContain(Game.Screen(), Line => Line.StartsWith("text m_txtAchievementName"));
		Game.AssertNoException();
	}
}
