using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

// The five mini-games, each reached from Options' hidden handler, played by keys and touches, and left by the exit button.
public class MiniGameTests
{
	static GameHarness StartMiniGame(int Index, GameHarness Game = null)
	{
		Game = (Game ?? new GameHarness()).StartToMainMenu();
		Game.Run("call OptionsManager.OnMiniGameButtonPressed " + Index, "frames 2");
		return Game;
	}

	static T Live<T>() where T : Component
	{
		foreach (GameObject Go in EngineHost.AllGameObjects)
		{
			T Found = Go.GetComponent(typeof(T)) as T;
			if (Found != null && Go.activeInHierarchy)
			{
				return Found;
			}
		}
		return null;
	}

	static object Private(object Owner, string Field)
	{
		return Owner.GetType().GetField(Field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Owner);
	}

	// A touch on the exit button (top right) loads "Game" again, and the frontend comes back to the main menu.
	static void LeaveByTheExit(GameHarness Game)
	{
		int From = Game.m_Output.Count;
		Game.Run("click 860 560", "frames 600");
		Assert.Contains("scene: Game", Game.m_Output.GetRange(From, Game.m_Output.Count - From));
		Assert.Contains("panel: AreaSelect", Game.Screen());
		Game.AssertNoException();
	}

	[Fact]
	public void FlappyFlapsThroughAPillarScoresCrashesAndKeepsItsBestForTheNextStart()
	{
		GameHarness Game = StartMiniGame(0);
		FlappyMosGameManager Flappy = Live<FlappyMosGameManager>();
		// The player flaps whenever Mos sinks near the bottom of the next gap, until one pillar is passed.
		for (int Frame = 0; Frame < 1200 && Flappy.m_txtCurrentScore.Text != "Score: 1"; Frame++)
		{
			float MosY = Flappy.m_sprFlappyMos.transform.localPosition.y;
			float GapBottom = 40f;
			float NearestX = float.MaxValue;
			foreach (GameObject Go in EngineHost.AllGameObjects)
			{
				float X = Go.transform.localPosition.x;
				if (Go.name == "m_pfbPipeBottom(Clone)" && X + 96f > -185f && X < NearestX)
				{
					NearestX = X;
					GapBottom = Go.transform.localPosition.y;
				}
			}
			Game.Run(MosY < GapBottom + 28f ? "key Space" : "frames 1");
		}
		Assert.Equal("Score: 1", Flappy.m_txtCurrentScore.Text);

		// Mos falls to the ground; after the game-over pause the best is saved and a new run starts.
		Game.Run("frames 90");
		Assert.Equal("Game Over\nNew High Score!", Flappy.m_txtInfo.Text);
		Game.Run("frames 90");
		Assert.Equal("High: 1", Flappy.m_txtHighScore.Text);
		Assert.Equal("Tap to Flap\nAvoid the pillars", Flappy.m_txtInfo.Text);
		LeaveByTheExit(Game);

		GameHarness Next = StartMiniGame(0, new GameHarness(Game.m_DataFolder));
		Assert.Contains("text m_txtHighScore: High: 1", Next.Screen());
	}
}
