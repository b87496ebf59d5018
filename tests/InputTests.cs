using Xunit;

// Input through playarea as the frontend samples it each frame.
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
}
