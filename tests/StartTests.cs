/*
 * Runs the game harness to the main menu and checks that the PreIntro panel opens before
 * AreaSelect.
 */
using Xunit;

public class StartTests
{
	[Fact]
	public void TheStartShowsTheLogoThenTheMainMenu()
	{
		GameHarness Game = new GameHarness().StartToMainMenu();

		Assert.True(Game.Printed("panel in: PreIntro"));
		Assert.Contains("panel: AreaSelect", Game.Screen());
		// Both entries must already be in the output, since a missing one gives an index of -1.
		Assert.True(Game.m_Output.IndexOf("panel in: PreIntro") < Game.m_Output.IndexOf("panel in: AreaSelect"));
		Game.AssertNoException();
	}
}
