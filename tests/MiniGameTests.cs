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

	static SnakePosition SnakeHead(SnakeRenderer Renderer)
	{
		return Renderer.m_CurrentSnake[Renderer.m_CurrentSnake.Count - 1];
	}

	// One arrow key, then frames until the snake has stepped.
	static void SnakeStep(GameHarness Game, SnakeRenderer Renderer, string Key)
	{
		SnakePosition Head = SnakeHead(Renderer);
		Game.Run("key " + Key);
		for (int Frame = 0; Frame < 20 && Renderer.m_CurrentSnake != null && SnakeHead(Renderer) == Head; Frame++)
		{
			Game.Run("frames 1");
		}
	}

	[Fact]
	public void SnakeSteersToTheFoodScoresRunsIntoItselfAndKeepsItsBest()
	{
		GameHarness Game = StartMiniGame(2);
		SnakeMosGameManager Snake = Live<SnakeMosGameManager>();
		SnakeRenderer Renderer = Snake.m_SnakeRenderer;
		Game.Run("frames 150");
		Assert.False(Snake.m_txtInfo.gameObject.activeInHierarchy);

		// The player turns toward the food the short way round the wrapping board, never straight back.
		for (int Step = 0; Step < 100 && Snake.m_txtCurrentScore.Text == "Score: 0"; Step++)
		{
			SnakePosition Head = SnakeHead(Renderer);
			SnakePosition Neck = Renderer.m_CurrentSnake[Renderer.m_CurrentSnake.Count - 2];
			FoodPosition Food = Renderer.m_CurrentFoodList[0];
			int Dx = ((Food.m_X - Head.m_X) % 10 + 15) % 10 - 5;
			int Dy = ((Food.m_Y - Head.m_Y) % 10 + 15) % 10 - 5;
			string Key = Dx > 0 && Neck.m_X != Head.m_X + 1 ? "RightArrow" : Dx < 0 && Neck.m_X != Head.m_X - 1 ? "LeftArrow"
				: Dy > 0 && Neck.m_Y != Head.m_Y + 1 ? "DownArrow" : Neck.m_Y != Head.m_Y - 1 ? "UpArrow" : "DownArrow";
			SnakeStep(Game, Renderer, Key);
		}
		// Eating keeps the tail: six segments, and the score is the new length.
		Assert.Equal("Score: 6", Snake.m_txtCurrentScore.Text);
		Assert.Equal(6, Renderer.m_CurrentSnake.Count);

		// A tight turn back into its own body ends the run; the best is saved after the game-over pause.
		SnakePosition Last = SnakeHead(Renderer);
		SnakePosition Before = Renderer.m_CurrentSnake[Renderer.m_CurrentSnake.Count - 2];
		bool bAcross = Last.m_Y == Before.m_Y;
		SnakeStep(Game, Renderer, bAcross ? "UpArrow" : "LeftArrow");
		SnakeStep(Game, Renderer, bAcross ? (Last.m_X > Before.m_X ? "LeftArrow" : "RightArrow") : (Last.m_Y > Before.m_Y ? "UpArrow" : "DownArrow"));
		SnakeStep(Game, Renderer, bAcross ? "DownArrow" : "RightArrow");
		Game.Run("frames 1");
		Assert.Equal("Game Over\nNew High Score!", Snake.m_txtInfo.Text);
		Game.Run("frames 160");
		Assert.Equal("High: 6", Snake.m_txtHighScore.Text);
		Assert.Equal(6, SaveManager.instance.m_Minigame_HighScore_Snake);
		Assert.Equal("Get Ready!", Snake.m_txtInfo.Text);
		LeaveByTheExit(Game);

		GameHarness Next = StartMiniGame(2, new GameHarness(Game.m_DataFolder));
		Assert.Contains("text m_txtHighScore: High: 6", Next.Screen());
	}

	static int MosCell(BoulderMap Map)
	{
		return System.Array.FindIndex(Map.m_MapData, Cell => Cell.m_Type == eBoulderObjectType.Mos);
	}

	// Holds an arrow key until Mos has moved one cell (a held direction repeats every map tick).
	static void BoulderStep(GameHarness Game, BoulderMap Map, string Key, int Count = 1)
	{
		for (int i = 0; i < Count; i++)
		{
			int From = MosCell(Map);
			Game.Run("hold " + Key);
			for (int Frame = 0; Frame < 30 && MosCell(Map) == From; Frame++)
			{
				Game.Run("frames 1");
			}
			Game.Run("release " + Key);
		}
	}

	[Fact]
	public void BoulderDigsToADiamondIsCrushedUnderABoulderAndTheLevelStartsAgain()
	{
		GameHarness Game = StartMiniGame(3);
		BoulderMosGameManager Boulder = Live<BoulderMosGameManager>();
		BoulderMap Map = Boulder.m_MapRenderer.m_CurrentMap;
		Assert.Equal(2 + 1 * 20, MosCell(Map));
		Assert.Equal("Score: 0/10", Boulder.m_txtCurrentScore.Text);

		BoulderStep(Game, Map, "DownArrow", 2);
		BoulderStep(Game, Map, "RightArrow");
		Game.Run("frames 1");
		Assert.Equal("Score: 1/10", Boulder.m_txtCurrentScore.Text);

		// Along the row to under the boulder at (9,1), up beneath it and back down: it falls onto Mos.
		BoulderStep(Game, Map, "RightArrow", 6);
		BoulderStep(Game, Map, "UpArrow");
		BoulderStep(Game, Map, "DownArrow");
		Assert.Equal(9 + 3 * 20, MosCell(Map));
		Game.Run("frames 30");
		Assert.Equal(-1, MosCell(Map));

		// With no Mos for 30 ticks the level loads again from the start.
		Game.Run("frames 200");
		Assert.Equal(2 + 1 * 20, MosCell(Map));
		Assert.Equal("Score: 0/10", Boulder.m_txtCurrentScore.Text);
		LeaveByTheExit(Game);
	}

	[Fact]
	public void HoldingFireTakesTheNextCellsDiamondWithoutStepping()
	{
		GameHarness Game = StartMiniGame(3);
		BoulderMosGameManager Boulder = Live<BoulderMosGameManager>();
		BoulderMap Map = Boulder.m_MapRenderer.m_CurrentMap;
		BoulderStep(Game, Map, "DownArrow", 2);

		// The fire pad is held (GUI units are half screen pixels from the centre) while right is pressed.
		Vector3 Fire = Boulder.m_sprGUIFire.transform.position;
		EngineHost.SetMousePosition(480f + Fire.x * 2f, 320f + Fire.y * 2f);
		EngineHost.SetMouseButton(0, true);
		Game.Run("hold RightArrow", "frames 12", "release RightArrow");
		EngineHost.SetMouseButton(0, false);
		Game.Run("frames 1");

		Assert.Equal(2 + 3 * 20, MosCell(Map));
		Assert.Equal("Score: 1/10", Boulder.m_txtCurrentScore.Text);
		Game.AssertNoException();
	}

	[Fact]
	public void RunnerHopsOnATouchJumpsOnTheKeyRunsUpMetresFallsAndKeepsTheBestOfTheSession()
	{
		GameHarness Game = StartMiniGame(4);
		RunnerMosGameManager Runner = Live<RunnerMosGameManager>();
		Game.Run("frames 5");
		float Ground = Runner.m_sprRunnerMos.transform.localPosition.y;
		// A tap lets go at once and gives a short hop; back on the platform, a held jump goes higher.
		Game.Run("click 480 320", "frames 8");
		float Hop = Runner.m_sprRunnerMos.transform.localPosition.y - Ground;
		Game.Run("frames 20", "hold Space", "frames 20", "release Space");
		Assert.True(Runner.m_sprRunnerMos.transform.localPosition.y - Ground > Hop + 40f);

		// Without more jumps Mos misses a platform and falls; the run's metres become the best and a new run starts.
		for (int Frame = 0; Frame < 3000 && Runner.m_txtHighScore.Text == "High: 0m"; Frame++)
		{
			Game.Run("frames 1");
		}
		int Best = int.Parse(Runner.m_txtHighScore.Text.Substring(6).TrimEnd('m'));
		Assert.True(Best > 20, Runner.m_txtHighScore.Text);
		Game.Run("frames 1");
		Assert.Equal("Score: 0m", Runner.m_txtCurrentScore.Text);
		LeaveByTheExit(Game);
	}

	static int ScoreOf(SpriteText Text)
	{
		return int.Parse(Text.Text.Substring(Text.Text.IndexOf(' ') + 1).TrimEnd('m'));
	}

	[Fact]
	public void DoodleSteersOntoPlatformsClimbsFallsAndKeepsTheBestOfTheSession()
	{
		GameHarness Game = StartMiniGame(1);
		DoodleMosGameManager Doodle = Live<DoodleMosGameManager>();
		// The player steers under the next platform up (the lowest one not well below Mos) and lands on it.
		string Held = null;
		float LastX = 0f;
		for (int Frame = 0; Frame < 3000 && ScoreOf(Doodle.m_txtCurrentScore) < 60; Frame++)
		{
			Vector3 Mos = Doodle.m_sprDoodleMos.transform.localPosition;
			float TargetY = float.MaxValue;
			float Dx = 0f;
			foreach (GameObject Go in EngineHost.AllGameObjects)
			{
				Vector3 At = Go.transform.localPosition;
				if (Go.name == "m_pfbPlatform(Clone)" && At.y > Mos.y - 20f && At.y < TargetY)
				{
					TargetY = At.y;
					Dx = Wrap(At.x + 8f - Mos.x);
				}
			}
			float Speed = Wrap(Mos.x - LastX) - Mathf.Clamp(Dx * 0.1f, -8f, 8f);
			LastX = Mos.x;
			string Key = Speed > 0.3f ? "LeftArrow" : Speed < -0.3f ? "RightArrow" : null;
			if (Key != Held)
			{
				Game.Run(Held == null ? "frames 0" : "release " + Held, Key == null ? "frames 0" : "hold " + Key);
				Held = Key;
			}
			Game.Run("frames 1");
		}
		int Score = ScoreOf(Doodle.m_txtCurrentScore);
		Assert.True(Score >= 60, Doodle.m_txtCurrentScore.Text);

		// Running left at full speed, Mos soon misses a platform and falls out of the screen; the run's score becomes the best.
		Game.Run(Held == null ? "frames 0" : "release " + Held, "hold LeftArrow");
		string Before = Doodle.m_txtHighScore.Text;
		for (int Frame = 0; Frame < 3000 && Doodle.m_txtHighScore.Text == Before; Frame++)
		{
			Score = ScoreOf(Doodle.m_txtCurrentScore);
			Game.Run("frames 1");
		}
		Assert.Equal("High: " + Score, Doodle.m_txtHighScore.Text);
		Assert.Equal("Score: 0", Doodle.m_txtCurrentScore.Text);
		LeaveByTheExit(Game);
	}

	static float Wrap(float Dx)
	{
		return (Dx % 512f + 768f) % 512f - 256f;
	}

	[Fact]
	public void SnakeIgnoresATurnStraightBackWrapsAcrossTheEdgeAndGrowsWhenItEats()
	{
		GameHarness Game = StartMiniGame(2);
		SnakeRenderer Renderer = Live<SnakeMosGameManager>().m_SnakeRenderer;
		Game.Run("frames 150");
		// The food goes two cells past the right edge, on the row the snake runs along (head at 7,5).
		FoodPosition Food = Renderer.m_CurrentFoodList[0];
		Food.m_X = 0;
		Food.m_Y = 5;

		SnakeStep(Game, Renderer, "LeftArrow");
		Assert.Equal(8, SnakeHead(Renderer).m_X);
		SnakeStep(Game, Renderer, "RightArrow");
		SnakeStep(Game, Renderer, "RightArrow");
		Game.Run("frames 1");

		// The head keeps counting past the edge (10 is column 0); eating there keeps the tail, so the snake is one longer.
		Assert.Equal(10, SnakeHead(Renderer).m_X);
		Assert.Equal(5, Renderer.m_CurrentSnake[0].m_X);
		Assert.NotSame(Food, Renderer.m_CurrentFoodList[0]);
		SnakeStep(Game, Renderer, "RightArrow");
		Assert.Equal(6, Renderer.m_CurrentSnake[0].m_X);
	}

	static readonly eBoulderObjectType[] BOULDER_CELLS = { eBoulderObjectType.Space, eBoulderObjectType.Dirt, eBoulderObjectType.SteelWall,
		eBoulderObjectType.Boulder, eBoulderObjectType.Diamond, eBoulderObjectType.Mos, eBoulderObjectType.PreExit };

	// A map from rows of cells: '#' steel, '.' dirt, ' ' space, 'O' boulder, '*' diamond, 'M' Mos, 'E' exit (closed, as the game loads one).
	static BoulderMap BoulderLevel(params string[] Rows)
	{
		BoulderMap Map = new BoulderMap { m_Width = Rows[0].Length, m_Height = Rows.Length, m_Timer = 100f };
		Map.m_MapData = new BoulderMapObject[Map.m_Width * Map.m_Height];
		for (int i = 0; i < Map.m_MapData.Length; i++)
		{
			eBoulderObjectType Type = BOULDER_CELLS[" .#O*ME".IndexOf(Rows[i / Map.m_Width][i % Map.m_Width])];
			Map.m_MapData[i] = new BoulderMapObject { m_Type = Type };
			Map.m_MapData[i].SetObjectParams();
			Map.m_DiamondsNeeded += Type == eBoulderObjectType.Diamond ? 1 : 0;
		}
		return Map;
	}

	static bool BoulderTick(BoulderMap Map, eTileDir Dir = eTileDir.none)
	{
		float X = 0f, Y = 0f;
		return Map.Update(Dir, ref X, ref Y);
	}

	[Fact]
	public void ABoulderFallsOneCellATickAndCrushesMos()
	{
		BoulderMap Map = BoulderLevel("#####", "# O #", "#   #", "# M #", "#####");
		BoulderTick(Map);
		BoulderTick(Map);
		Assert.Equal(eBoulderObjectType.BoulderFalling, Map.m_MapData[7].m_Type);
		BoulderTick(Map);
		Assert.Equal(eBoulderObjectType.BoulderFalling, Map.m_MapData[12].m_Type);
		Assert.Equal(eBoulderObjectType.Space, Map.m_MapData[7].m_Type);

		// Landing on Mos blows up the 3x3 round it; the steel border stands, and the blast clears to space over five ticks.
		BoulderTick(Map);
		Assert.Equal(eBoulderObjectType.ExplodeToSpace0, Map.m_MapData[17].m_Type);
		Assert.Equal(eBoulderObjectType.ExplodeToSpace0, Map.m_MapData[12].m_Type);
		Assert.Equal(eBoulderObjectType.SteelWall, Map.m_MapData[22].m_Type);
		for (int i = 0; i < 5; i++)
		{
			BoulderTick(Map);
		}
		Assert.Equal(eBoulderObjectType.Space, Map.m_MapData[17].m_Type);
	}

	[Fact]
	public void DiamondsAreCountedAndTheExitOpensOnlyOnceAllAreCollected()
	{
		BoulderMap Map = BoulderLevel("#######", "#M*.*E#", "#######");
		BoulderTick(Map);
		BoulderTick(Map, eTileDir.right);
		Assert.Equal(1, Map.m_DiamondsCollected);
		BoulderTick(Map, eTileDir.right);
		BoulderTick(Map);
		Assert.Equal(eBoulderObjectType.PreExit, Map.m_MapData[12].m_Type);
		BoulderTick(Map, eTileDir.right);
		Assert.Equal(2, Map.m_DiamondsCollected);
		Assert.Equal(eBoulderObjectType.Exit, Map.m_MapData[12].m_Type);
		BoulderTick(Map, eTileDir.right);
		Assert.True(Map.m_bWon);
		Assert.Equal(eBoulderObjectType.Mos, Map.m_MapData[12].m_Type);
	}

	[Fact]
	public void ACrateInTheWayCutsTheRunnersSpeedOnceAndItEasesBack()
	{
		GameHarness Game = StartMiniGame(4);
		RunnerMosGameManager Runner = Live<RunnerMosGameManager>();
		Game.Run("frames 5");
		Assert.Equal(550f, Runner.m_GameSpeed, 1);
		// A crate on the platform just ahead of Mos (at x -170, feet at y 100).
		RunnerObstacle Crate = new RunnerObstacle { m_sprObstacle = new GameObject("Crate"), m_X = -160f, m_Y = 85f, m_Width = 30f };
		((List<RunnerObstacle>)Private(Runner, "m_Crates")).Add(Crate);
		Game.Run("frames 1");
		Assert.True(Crate.m_bHit);
		Assert.Equal(550f * 0.6f + (550f - 550f * 0.6f) * 0.02f, Runner.m_GameSpeed, 1);

		// It tumbles away and is not hit again; the speed eases back by 2% of the gap a frame.
		Game.Run("frames 30");
		Assert.True(Crate.m_Y > 100f);
		Assert.Equal(550f - 220f * Mathf.Pow(0.98f, 31f), Runner.m_GameSpeed, 1);
	}
}
