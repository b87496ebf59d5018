using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Xunit;

// A stage played from the stage map with typed input, and the result the game keeps.
public class StageTests
{
	public static readonly string[] TO_STAGE_MAP = { "call AreaSelectMenuManager.OnStartButtonPressed", "alert OK", "frames 120" };
	// Area0_Stage0 from the stage map: jump onto the ledge for its coins, step back for the one below it,
	// the skull and the checkpoint on the way; then a jump over the spikes and the wall, on to the end.
	public static readonly string[] STAGE0_RUN =
	{
		"call StageSelectMenuManager.OnStageButtonPressed 0 0 false", "frames 200",
		"hold RightArrow", "frames 64", "hold Space", "frames 60", "release Space", "frames 20",
		"release RightArrow", "hold LeftArrow", "frames 8", "release LeftArrow", "hold RightArrow", "frames 133",
	};
	public static readonly string[] STAGE0_END = { "hold Space", "frames 40", "release Space", "frames 200", "release RightArrow", "frames 200" };
	// The same with a second's stop past the wall.
	static readonly string[] STAGE0_SLOW_END =
	{
		"hold Space", "frames 40", "release Space", "frames 20", "release RightArrow", "frames 60", "hold RightArrow", "frames 200", "release RightArrow", "frames 200",
	};

	static GameHarness PlayStage0(params string[] Rest)
	{
		GameHarness Game = new GameHarness().StartToMainMenu();
		Game.Run(TO_STAGE_MAP);
		Game.Run(STAGE0_RUN);
		Game.Run(Rest.Length > 0 ? Rest : STAGE0_END);
		return Game;
	}

	static Player CurrentPlayer()
	{
		return CurrentGame().GetMap().GetCurrentPlayer();
	}

	static List<GhostPlayer> GhostPlayers()
	{
		return (List<GhostPlayer>)typeof(Map).GetField("m_GhostPlayers", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(CurrentGame().GetMap());
	}

	static Game CurrentGame()
	{
		return (Game)typeof(GameManager).GetField("m_CurrentGame", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(GameManager.m_Instance);
	}

	[Fact]
	public void AScriptedRunCompletesTheStageAndKeepsTheSaveAndTheGhost()
	{
		GameHarness Game = PlayStage0();

		Assert.True(Game.Printed("sound: HitCheckpoint"));
		Assert.True(Game.Printed("panel in: StageComplete"));
		// The day charm lies on the way; the game offers it on the 1st of the month only.
		bool bCharmDay = Helpers.GetCurrentDay() == 1;
		Assert.Equal(bCharmDay, Game.Printed("sound: DayCharm"));
		Assert.Contains(Game.m_Output, Line => Line.StartsWith("analytics event: stageComplete 1-1 time=8.1") && Line.EndsWith("coinsCollected=10, badgeCompleted=True, badgeAllCoins=True, badgeFastestTime=True, badgeSkull=True, dayCharmCollected=" + bCharmDay));
		Assert.Contains("text m_txtItemsCollected: Coins: 10 / 10", Game.Screen());
		Assert.Contains("text m_txtStageName: Stage 1-1", Game.Screen());
		Assert.True(File.Exists(Path.Combine(Game.m_DataFolder, "SaveManagerLocal.txt")));
		// One frame of 6 bytes per step of the 8.1 s run; the file ends with the gzip trailer, whose last word is that size.
		byte[] Stored = File.ReadAllBytes(Path.Combine(Game.m_DataFolder, "GhostReplay000.bytes"));
		GhostData Ghost = new GhostData();
		Ghost.SetFromCompressedData(Stored);
		Assert.Equal(486, Ghost.GetNumFrames());
		Assert.Equal(486 * 6, System.BitConverter.ToInt32(Stored, Stored.Length - 4));

		Game.Run("call StageCompleteMenuManager.OnNextLevelButtonPressed", "frames 120");
		Assert.Equal("Area0_Stage1", UnityEngine.PlayerPrefs.GetString("LastLevelName", ""));
		Game.AssertNoException();
	}

	[Fact]
	public void BehindThePaidUnlockAStageOfTheSecondAreaPlaysToItsEndWithItsBadges()
	{
		GameHarness Game = new GameHarness(FrontendTests.SaveWithStages(6, true, true, true)).StartToMainMenu();
		Game.Run(TO_STAGE_MAP);
		IAPManager.TestAnswerPaid = true;
		try
		{
			Game.Run("call StageSelectMenuManager.OnAreaButtonPressed 1", "frames 120", "call StageSelectMenuManager.OnStageButtonPressed 1 0 false", "alert OK", "alert OK");
		}
		finally
		{
			IAPManager.TestAnswerPaid = false;
		}
		// Along the floor past its coins and its skull to its end, inside its target time.
		Game.Run("call StageSelectMenuManager.OnStageButtonPressed 1 0 false", "frames 200", "hold RightArrow", "frames 320", "release RightArrow", "frames 250");
		Assert.Contains("text m_txtLevelNameHeader: Stage 2-1 Complete", Game.Screen());
		Assert.Contains(Game.m_Output, Line => Line.StartsWith("analytics event: stageComplete 2-1") && Line.Contains("coinsCollected=5, badgeCompleted=True, badgeAllCoins=True, badgeFastestTime=True, badgeSkull=True"));
		Game.AssertNoException();
	}

	[Fact]
	public void ADeathRespawnsAtTheCheckpointOnceThenAtTheStart()
	{
		// Past the checkpoint, on into the spikes before the wall.
		GameHarness Game = PlayStage0("frames 40", "release RightArrow", "frames 80");
		Assert.True(Game.Printed("sound: Death"));
		Assert.True(CameraGUI.instance.m_sprStaticHappyFace.gameObject.activeSelf);
		Game.Run("frames 60");
		Assert.Equal(new UnityEngine.Vector2(1200f, 680f), CurrentPlayer().GetPosition());
		Assert.Contains("text m_txtCoins: 7/10", Game.Screen());

		// The checkpoint is spent: the next death shows the sad face and starts the stage again, the failed run as a ghost.
		Game.Run("hold RightArrow", "frames 40", "release RightArrow", "frames 125");
		Assert.True(CameraGUI.instance.m_sprStaticSadFace.gameObject.activeSelf);
		Game.Run("frames 40");
		Assert.Equal(new UnityEngine.Vector2(120f, 680f), CurrentPlayer().GetPosition());
		Assert.Contains("text m_txtCoins: 0/10", Game.Screen());
		Assert.Single(GhostPlayers());
		Game.AssertNoException();
	}

	[Fact]
	public void PauseContinuesMovesTheDPadRestartsAndExitsToTheStageMap()
	{
		GameHarness Game = PlayStage0("frames 20", "key Escape");
		Assert.True(Game.Printed("panel in: Pause"));
		Game.Run("call PauseMenuManager.OnContinueButtonPressed", "frames 10", "call GameManager.OnPauseButtonPressed", "frames 10",
			"call PauseMenuManager.OnMoveDPadButtonPressed", "frames 10", "call MoveDPadManager.OnSaveButtonPressed", "frames 10");
		Assert.Contains("panel: Pause", Game.Screen());
		Game.Run("call PauseMenuManager.OnRestartButtonPressed", "frames 10");
		Assert.Equal(new UnityEngine.Vector2(120f, 680f), CurrentPlayer().GetPosition());
		// The HUD's restart button does the same while running.
		Game.Run("hold RightArrow", "frames 60", "release RightArrow", "frames 10", "call GameManager.OnRestartButtonPressed", "frames 10");
		Assert.Equal(new UnityEngine.Vector2(120f, 680f), CurrentPlayer().GetPosition());
		Game.Run("pad Start", "frames 10", "call PauseMenuManager.OnMenuButtonPressed", "frames 120");
		Assert.Contains("panel: StageSelect", Game.Screen());
		Assert.True(File.Exists(Path.Combine(Game.m_DataFolder, "SaveManagerLocal.txt")));
		Game.AssertNoException();
	}

	[Fact]
	public void TheNextStartShowsTheSavedRunAndABetterOneReplacesTheGhostThatReplaysInStep()
	{
		GameHarness First = PlayStage0(STAGE0_SLOW_END);
		string GhostFile = Path.Combine(First.m_DataFolder, "GhostReplay000.bytes");
		byte[] SlowGhost = File.ReadAllBytes(GhostFile);

		GameHarness Next = new GameHarness(First.m_DataFolder).StartToMainMenu();
		Next.Run(TO_STAGE_MAP);
		Assert.Contains("text m_txtTotalBadges: Badges: 4", Next.Screen());
		Next.Run(STAGE0_RUN);
		Assert.Contains("text m_txtTimerFastest: 9.0", Next.Screen());
		Next.Run(STAGE0_END);
		Assert.NotEqual(SlowGhost, File.ReadAllBytes(GhostFile));

		// Played again, the new best time's ghost runs where the player runs.
		Next.Run("call StageCompleteMenuManager.OnRestartButtonPressed", "frames 100", "hold RightArrow", "frames 64", "hold Space", "frames 30");
		GhostPlayer Ghost = Assert.Single(GhostPlayers());
		Assert.Equal(CurrentPlayer().GetPosition().x, Ghost.m_X, 0);
		Next.AssertNoException();
	}
}
