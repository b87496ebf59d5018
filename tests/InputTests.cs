using Xunit;

// Input through playarea as the frontend samples it each frame, and texts whose tokens the code fills in.
public class InputTests
{
	[Fact]
	public void AHeldKeyReadsPressedOnceAndHeldUntilReleased()
	{
		GameHarness Game = new GameHarness().StartToMainMenu();
		playarea Input = playarea.instance;

		Game.Run("hold Space", "frames 1");
		Assert.True(Input.GetPadJumpSelectPressed(true));
		Assert.True(Input.GetPadJumpSelectPressed(false));

		Game.Run("frames 1");
		Assert.False(Input.GetPadJumpSelectPressed(true));
		Assert.True(Input.GetPadJumpSelectPressed(false));
		Assert.False(Input.GetPadJumpSelectReleased());

		Game.Run("release Space", "frames 1");
		Assert.False(Input.GetPadJumpSelectPressed(false));
		Assert.True(Input.GetPadJumpSelectReleased());
		Game.AssertNoException();
	}

	[Fact]
	public void ARebindingInTheControllerMenuChangesWhichKeyJumps()
	{
		GameHarness Game = new GameHarness().StartToMainMenu();
		Game.Run("call AreaSelectMenuManager.OnOptionsButtonPressed", "frames 90", "call OptionsManager.OnControllerConfigButtonPressed", "frames 90");

		// The menu asks for left, right, up, down, jump, pause in turn; the first key makes it a keyboard pass.
		Game.Run("call ControllerConfigManager.OnChangeButtonPressed", "frames 1", "key A", "key D", "key W", "key S", "key J", "key Escape", "frames 1");
		Assert.Contains("text m_txtKeyValue: J", Game.Screen());

		Game.Run("hold J", "frames 1");
		Assert.True(playarea.instance.GetPadJumpSelectPressed(true));
		Game.Run("release J", "hold Space", "frames 1");
		Assert.False(playarea.instance.GetPadJumpSelectPressed(false));
		Game.AssertNoException();
	}

	[Fact]
	public void TheStageMapFillsInTheBadgeCountAndTheNextArea()
	{
		GameHarness Game = new GameHarness();
		SaveManager.instance.SetStageInfo(0, 0, 20f, new GhostData(), true, true, false, true);
		Game.StartToMainMenu();
		Game.Run("call AreaSelectMenuManager.OnStartButtonPressed", "frames 5", "alert OK", "frames 120");

		Assert.Contains("text m_txtTotalBadges: Badges: 3", Game.Screen());
		Assert.Contains("text m_txtBadgesRequired: 6 badges unlock Area 2", Game.Screen());
		Game.AssertNoException();
	}
}
