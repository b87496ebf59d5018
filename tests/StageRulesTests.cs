using System.IO;
using System.Reflection;
using Xunit;

// The rules a played stage's result rests on: what the save keeps, what the panel calls new.
public class StageRulesTests
{
	static GhostData GhostAt(float X)
	{
		GhostData Ghost = new GhostData();
		Ghost.AddPosition(X, 680f, 5, 2, true, true);
		return Ghost;
	}

	static void Badges(int Area, int Stage, out bool bTime, out bool bCoins, out bool bSkull, out bool bCompleted)
	{
		bTime = bCoins = bSkull = bCompleted = false;
		SaveManager.instance.GetStageBadges(Area, Stage, ref bTime, ref bCoins, ref bSkull, ref bCompleted);
	}

	[Fact]
	public void TheSaveKeepsEveryBadgeEarnedAndOnlyABetterTimesGhost()
	{
		GameHarness Game = new GameHarness();
		string GhostFile = Path.Combine(Game.m_DataFolder, "GhostReplay000.bytes");
		byte[] First = GhostAt(100f).GetCompressedData();
		Assert.True(SaveManager.instance.SetStageInfo(0, 0, 20f, GhostAt(100f), true, false, true, true));
		Assert.Equal(First, File.ReadAllBytes(GhostFile));

		// Slower: the ghost and time stay, the badge it adds is kept all the same.
		Assert.False(SaveManager.instance.SetStageInfo(0, 0, 25f, GhostAt(200f), false, true, false, true));
		Assert.Equal(First, File.ReadAllBytes(GhostFile));
		bool bTime, bCoins, bSkull, bCompleted;
		Badges(0, 0, out bTime, out bCoins, out bSkull, out bCompleted);
		Assert.True(bTime && bCoins && bSkull && bCompleted);
		Assert.Equal(20f, SaveManager.instance.GetStageFastestTime(0, 0));

		Assert.True(SaveManager.instance.SetStageInfo(0, 0, 15f, GhostAt(300f), false, false, false, true));
		Assert.Equal(GhostAt(300f).GetCompressedData(), File.ReadAllBytes(GhostFile));
		Assert.Equal(15f, SaveManager.instance.GetStageFastestTime(0, 0));
	}

	[Fact]
	public void TheStageCompletePanelShowsOnlyTheBadgesNotHeldBeforeAsNew()
	{
		GameHarness Earlier = new GameHarness();
		SaveManager.instance.SetStageInfo(0, 0, 40f, GhostAt(100f), false, false, false, true);

		GameHarness Game = new GameHarness(Earlier.m_DataFolder).StartToMainMenu();
		Game.Run(StageTests.TO_STAGE_MAP);
		Game.Run(StageTests.STAGE0_RUN);
		Game.Run(StageTests.STAGE0_END);

		// Completed was held; all coins, the time and the skull come new, one a second after another.
		float[] Timers = (float[])typeof(StageCompleteMenuManager).GetField("m_BadgeEffectTimers", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(StageCompleteMenuManager.instance);
		Assert.True(Timers[0] > 1000f);
		Assert.True(Timers[1] < 1000f && Timers[2] < 1000f && Timers[3] < 1000f);
		// The day charm badge only on the day the game offers this stage's charm.
		Assert.Equal(Helpers.GetCurrentDay() == 1, Timers[4] > -1000f);
		Game.AssertNoException();
	}
}
