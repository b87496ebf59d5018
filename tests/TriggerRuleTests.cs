using System;
using System.Reflection;
using UnityEngine;
using Xunit;

// Rules of the warp, wind and sequence triggers, in a small level of their own (tests/Data/TriggerRules.tmx)
// that the game loads the way it loads a stage.
public class TriggerRuleTests : IDisposable
{
	GameHarness m_Game;
	Game m_Running;
	Map m_Map;

	public TriggerRuleTests()
	{
		m_Game = new GameHarness().StartToMainMenu();
		m_Running = StartLevel(m_Game, "../../../tests/Data/TriggerRules");
		m_Map = m_Running.GetMap();
	}

	// A game left running would be killed by its finalizer after the next test has reset the engine.
	public void Dispose()
	{
		m_Running.Kill();
	}

	// The stage button names its stage in LastLevelName; a test names its own level there before the fade
	// loads it (a path from Maps/ to the test data, as Resources.Load reads it), then takes the running game.
	public static Game StartLevel(GameHarness Game, string Level)
	{
		Game.Run("call StageSelectMenuManager.OnStageButtonPressed 0 0 false");
		PlayerPrefs.SetString("LastLevelName", Level);
		Game.Run("frames 60");
		Game.AssertNoException();
		return (Game)typeof(GameManager).GetField("m_CurrentGame", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(GameManager.m_Instance);
	}

	[Fact]
	public void AWarpHandsThePlayerToItsTarget()
	{
		// The player starts above WarpIn and falls into it.
		m_Game.Run("frames 120");

		Assert.True(m_Map.GetTrigger("WarpIn").GetActivated());
		// Set down beside WarpOut's centre (the player's x is its left side), and not taken back.
		Assert.Equal(m_Map.GetTrigger("WarpOut").GetCentre().x - 20, m_Map.GetCurrentPlayer().GetPosition().x);
		m_Game.AssertNoException();
	}

	[Fact]
	public void AnUpdraftLiftsThePlayerOffTheGround()
	{
		Player Mos = m_Map.GetCurrentPlayer();
		// On the floor (its top is at 440) under Updraft, which blows up harder than gravity pulls.
		Mos.SetPosition(new Vector2(460, 440));
		m_Game.Run("frames 30");

		Assert.True(Mos.GetPosition().y < 300, "still at " + Mos.GetPosition());
		m_Game.AssertNoException();
	}

	// Presses a button as the player does landing on it, and lets it travel down.
	void Press(string Button)
	{
		m_Map.GetDynamicComponent(Button).OnHitByObject(5, 1);
		m_Game.Run("frames 20");
	}

	[Fact]
	public void ASequenceCompletesInOrderAndAWrongButtonStartsItOver()
	{
		Trigger Seq = m_Map.GetTrigger("Seq");
		DynamicComponent Door = m_Map.GetDynamicComponent("Door");
		float DoorY = Door.GetPosition().y;
		// Parts of the level move once the run has started, with the player's first step (after the warp).
		m_Game.Run("frames 120", "hold RightArrow", "frames 10", "release RightArrow");
		Assert.True(m_Map.GetCurrentPlayer().IsGameTimerStarted());

		// The order is 2,1,3. After 2 then a wrong 3, the sequence starts over, so 1,3 is not its end.
		Press("Button2");
		Press("Button3");
		Press("Button1");
		Press("Button3");
		m_Game.Run("frames 60");
		Assert.False(Seq.GetActivated());
		Assert.Equal(DoorY, Door.GetPosition().y);

		Press("Button2");
		Press("Button1");
		Press("Button3");
		m_Game.Run("frames 60");
		Assert.True(Seq.GetActivated());
		// Its flag opens the door: the flag part moves to its end, 40 editor units up.
		Assert.Equal(DoorY - 80, Door.GetPosition().y, 1);
		m_Game.AssertNoException();
	}
}
