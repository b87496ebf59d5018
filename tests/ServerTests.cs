using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

// The server jobs, behind the purchase but for the cairn counters, against the server stand-in running in this process on 127.0.0.1.
public class ServerTests
{
	// What the server prints (the console of this process).
	class ServerLog : TextWriter
	{
		StringBuilder m_Text = new StringBuilder();

		public override Encoding Encoding { get { return Encoding.UTF8; } }

		public override void Write(char c)
		{
			lock (m_Text)
			{
				m_Text.Append(c);
			}
		}

		public override string ToString()
		{
			lock (m_Text)
			{
				return m_Text.ToString();
			}
		}

		public bool Holds(string Fragment)
		{
			return ToString().Contains(Fragment);
		}
	}

	static ServerLog m_ServerLog = new ServerLog();

	// HttpClient reads http_proxy once per process, at the first request: the server is started and the proxy set
	// before any test runs, so no request of any test leaves this machine.
	[ModuleInitializer]
	internal static void StartServer()
	{
		TcpListener Probe = new TcpListener(IPAddress.Loopback, 0);
		Probe.Start();
		string Port = ((IPEndPoint)Probe.LocalEndpoint).Port.ToString();
		Probe.Stop();
		Console.SetOut(m_ServerLog);
		Thread Server = new Thread(() => typeof(GameServer).Assembly.EntryPoint.Invoke(null, new object[] { new string[] { Port } }));
		Server.IsBackground = true;
		Server.Start();
		Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + Port);
		SpinWait.SpinUntil(() => m_ServerLog.Holds("listening on 127.0.0.1:" + Port), 5000);
	}

	// A new player (with the friends named) buys the full game at the stage map's purchase prompt, then starts the game again.
	static GameHarness BuyAndStartAgain(string PlayerId, string Friends = null)
	{
		Environment.SetEnvironmentVariable("GAME_PLAYER_FRIENDS", Friends);
		Environment.SetEnvironmentVariable("GAME_PLAYER_ID", PlayerId);
		Environment.SetEnvironmentVariable("GAME_PLAYER_NAME", PlayerId);
		GameHarness Shop = new GameHarness().StartToMainMenu();
		IAPManager.TestAnswerPaid = true;
		Shop.Run("call AreaSelectMenuManager.OnStartButtonPressed", "alert OK", "frames 120",
			"call StageSelectMenuManager.OnAreaButtonPressed 1", "frames 120",
			"call StageSelectMenuManager.OnStageButtonPressed 1 0 false", "alert OK", "alert OK");
		Assert.True(Shop.Printed("store: purchase debuglogging -> paid"));

		GameHarness Game = new GameHarness(Shop.m_DataFolder).StartToMainMenu();
		RunUntil(Game, () => PlayerPrefs.HasKey("PlayerId"), "registered");
		return Game;
	}

	// Frames run far faster than the network: they go on until Done, a few seconds at most.
	static void RunUntil(GameHarness Game, Func<bool> Done, string What)
	{
		Stopwatch Clock = Stopwatch.StartNew();
		while (!Done() && Clock.ElapsedMilliseconds < 5000)
		{
			Game.Run("frames 1");
		}
		Assert.True(Done(), "not " + What);
	}

	// From the main menu into stage 1-1.
	static void EnterFirstStage(GameHarness Game)
	{
		Game.Run("call AreaSelectMenuManager.OnStartButtonPressed", "frames 120", "call StageSelectMenuManager.OnStageButtonPressed 0 0 false", "frames 300");
	}

	// Runs right and jumps through the stage until the panel comes in.
	static void RunToStageEnd(GameHarness Game, string Panel = "StageComplete")
	{
		int From = Game.m_Output.Count;
		Func<bool> Done = () => Game.m_Output.FindIndex(From, Line => Line == "panel in: " + Panel) >= 0;
		Game.Run("hold RightArrow");
		for (int i = 0; i < 40 && !Done(); i++)
		{
			Game.Run("frames 30", "hold Space", "frames 12", "release Space");
		}
		Game.Run("release RightArrow");
		Assert.True(Done(), "no panel " + Panel);
	}

	// Ann has put up her run of stage 1-1; Bob, her friend, who has finished that stage before, switches the ghost kinds
	// named off and goes back into it.
	static GameHarness EnterStageAfterAnothersRun(string Ann, string Bob, params string[] GhostsOff)
	{
		GameHarness First = BuyAndStartAgain(Ann);
		EnterFirstStage(First);
		RunToStageEnd(First);
		RunUntil(First, () => m_ServerLog.Holds("POST cmd_rbt.php?ne=" + Ne(Ann)), "uploaded");

		GameHarness Game = BuyAndStartAgain(Bob, Ann);
		SwitchGhostOptions(Game, GhostsOff);
		EnterFirstStage(Game);
		RunToStageEnd(Game);
		Game.Run("call StageCompleteMenuManager.OnMenuButtonPressed", "frames 200", "call StageSelectMenuManager.OnStageButtonPressed 0 0 false", "frames 200");
		return Game;
	}

	// Options, Ghosts: each kind named is switched over, then back to the main menu (which saves).
	static void SwitchGhostOptions(GameHarness Game, params string[] Kinds)
	{
		Game.Run("call AreaSelectMenuManager.OnOptionsButtonPressed", "frames 60", "call OptionsManager.OnGhostsButtonPressed", "frames 10");
		foreach (string Kind in Kinds)
		{
			Game.Run("call GhostsDialogManager.On" + Kind + "GhostsButtonPressed");
		}
		Game.Run("call GhostsDialogManager.OnBackButtonPressed", "frames 10", "call OptionsManager.OnBackButtonPressed", "frames 60");
	}

	// Frames run until the cairn shows its count.
	static int CairnCount(GameHarness Game)
	{
		string Count = null;
		RunUntil(Game, () => (Count = Game.Screen().Find(Line => Line.StartsWith("text 0: "))) != null, "counted");
		return int.Parse(Count.Substring(8));
	}

	static string Ne(string PlayerId)
	{
		return WWW.EscapeURL(Convert.ToBase64String(Encoding.UTF8.GetBytes(PlayerId)));
	}

	// The ghost carrying this name tag, where it is drawn now.
	static Vector3 GhostPosition(string Name)
	{
		foreach (GameObject Tag in EngineHost.AllGameObjects)
		{
			SpriteText Text = Tag.GetComponent(typeof(SpriteText)) as SpriteText;
			if (Text != null && Text.Text == Name && Tag.activeInHierarchy)
			{
				return Tag.transform.parent.position;
			}
		}
		throw new Exception("no ghost " + Name);
	}

	[Fact]
	public void AfterThePurchaseTheNextStartSignsInAndRegisters()
	{
		GameHarness Game = BuyAndStartAgain("player-signin");

		Assert.True(Game.Printed("play games: sign-in as player-signin (player-signin)"));
		Assert.Contains(Game.m_Output, Line => Line.StartsWith("request: GET ") && Line.Contains("cmd_rp.php?ne=" + Ne("player-signin") + "&de="));
		Assert.Equal("player-signin", PlayerPrefs.GetString("PlayerId"));
		Game.AssertNoException();

		// Once signed in, later starts sign in silently.
		GameHarness Later = new GameHarness(Game.m_DataFolder).StartToMainMenu();
		RunUntil(Later, () => Later.Printed("play games: silent sign-in as player-signin (player-signin)"), "signed in");
	}

	[Fact]
	public void ANewBestTimeGoesUpWithItsGhost()
	{
		GameHarness Game = BuyAndStartAgain("player-upload");
		EnterFirstStage(Game);
		RunToStageEnd(Game);

		long GhostSize = new FileInfo(Path.Combine(Game.m_DataFolder, "GhostReplay000.bytes")).Length;
		string Upload = "POST cmd_rbt.php?ne=" + Ne("player-upload") + "&stage=0&besttime=" + SaveManager.instance.GetStageFastestTime(0, 0) +
		                "&filesize=" + GhostSize + " [" + GhostSize + " bytes] -> TRUE#";
		RunUntil(Game, () => m_ServerLog.Holds(Upload), "uploaded");
		Game.AssertNoException();
	}

	[Fact]
	public void TheStageScoreAndNewAchievementsGoToPlayGamesOnce()
	{
		GameHarness Game = BuyAndStartAgain("player-scores");
		EnterFirstStage(Game);
		RunToStageEnd(Game);

		string Score = "play games: submit score " + (long)(SaveManager.instance.GetStageFastestTime(0, 0) * 1000f) + " to YOUR_LEADERBOARD_ID_0_0";
		string Achievement = "play games: unlock achievement YOUR_ACHIEVEMENT_ID_100";
		RunUntil(Game, () => Game.Printed(Score) && Game.Printed(Achievement), "submitted");
		Game.Run("frames 10");

		// The save remembers what Play Games took.
		GameHarness Later = new GameHarness(Game.m_DataFolder).StartToMainMenu();
		Later.Run("frames 300");
		Assert.DoesNotContain(Later.m_Output, Line => Line.StartsWith("play games: submit") || Line.StartsWith("play games: unlock"));
	}

	[Fact]
	public void AnotherPlayersGhostComesDownIntoTheStageAndReplays()
	{
		GameHarness Game = EnterStageAfterAnothersRun("Ann-ghost", "Bob-ghost", "BestTime", "Peers");

		// Only friends' ghosts are asked for: Ann's comes as Bob's friend's.
		Assert.Contains(Game.m_Output, Line => Line.StartsWith("request: GET cmd_rp.php") && Line.EndsWith("&fs=" + Ne("Ann-ghost")));
		Assert.Contains(Game.m_Output, Line => Line.StartsWith("request: GET ") && Line.Contains("cmd_ggd.php?ne=" + Ne("Bob-ghost") + "&stage=0&ov=2&gtm=1"));
		RunUntil(Game, () => Game.Screen().Contains("text 0: Ann-ghost"), "ghost in the stage");
		Vector3 Before = GhostPosition("Ann-ghost");
		Game.Run("hold RightArrow", "frames 60", "release RightArrow");
		Assert.NotEqual(Before, GhostPosition("Ann-ghost"));
		Game.AssertNoException();
	}

	[Fact]
	public void TheLeaderboardAfterTheStageRanksTheGhostsRunsWithThePlayers()
	{
		GameHarness Game = EnterStageAfterAnothersRun("Ann-board", "Bob-board");
		RunUntil(Game, () => Game.Screen().Contains("text 0: Ann-board"), "ghost in the stage");

		RunToStageEnd(Game, "Leaderboard");
		List<string> Screen = Game.Screen();
		Assert.Contains("text m_txtName: Ann-board", Screen);
		Assert.Contains("text m_txtName: Bob-board", Screen);
		Game.AssertNoException();
	}

	[Fact]
	public void TheGhostOptionsChooseWhichGhostsAreAskedFor()
	{
		GameHarness Game = BuyAndStartAgain("player-masks");
		SwitchGhostOptions(Game, "Friends", "Peers");
		EnterFirstStage(Game);
		RunToStageEnd(Game);
		Game.Run("call StageCompleteMenuManager.OnMenuButtonPressed", "frames 200", "call StageSelectMenuManager.OnStageButtonPressed 0 0 false", "frames 200");
		Assert.Contains(Game.m_Output, Line => Line.StartsWith("request: GET ") && Line.Contains("cmd_ggd.php?ne=" + Ne("player-masks") + "&stage=0&ov=2&gtm=2"));

		// With best times off too, no ghosts are asked for.
		GameHarness Later = new GameHarness(Game.m_DataFolder).StartToMainMenu();
		SwitchGhostOptions(Later, "BestTime");
		EnterFirstStage(Later);
		Assert.True(Later.Printed("sound: LevelStart"));
		Assert.DoesNotContain(Later.m_Output, Line => Line.Contains("cmd_ggd.php"));
		Later.AssertNoException();
	}

	// src/Cairn.cs asks for the counts itself, without the purchase: an unpaid player walks stage 1-5 past the rock to the cairn.
	[Fact]
	public void ACairnShowsHowManyHaveUsedItAndCountsThePlayerOnce()
	{
		GameHarness Game = new GameHarness().StartToMainMenu();
		Game.Run("call StageSelectMenuManager.OnStageButtonPressed 0 4 false", "frames 200");
		int Before = CairnCount(Game);
		Game.Run("hold RightArrow", "frames 900", "release RightArrow");
		RunUntil(Game, () => m_ServerLog.Holds("GET cmd_icd.php?area=0 -> TRUE#" + (Before + 1) + ","), "counted up");

		// On a later visit the count comes from the server; the same player is not counted again.
		GameHarness Later = new GameHarness(Game.m_DataFolder).StartToMainMenu();
		Later.Run("call StageSelectMenuManager.OnStageButtonPressed 0 4 false", "frames 200");
		Assert.Equal(Before + 1, CairnCount(Later));
		Later.Run("hold RightArrow", "frames 900", "release RightArrow");
		Assert.True(Later.Printed("sound: LevelComplete"));
		Assert.False(Later.Printed("request: GET cmd_icd.php?area=0"));
		Later.AssertNoException();
	}

	[Fact]
	public void WithoutThePurchaseNothingIsSent()
	{
		Environment.SetEnvironmentVariable("GAME_PLAYER_ID", "player-unpaid");
		GameHarness Game = new GameHarness().StartToMainMenu();
		Game.Run("call AreaSelectMenuManager.OnStartButtonPressed", "alert OK", "frames 120", "call StageSelectMenuManager.OnStageButtonPressed 0 0 false", "frames 300");
		RunToStageEnd(Game);
		Game.Run("call StageCompleteMenuManager.OnMenuButtonPressed", "frames 200", "call StageSelectMenuManager.OnStageButtonPressed 0 0 false", "frames 300");

		Assert.True(File.Exists(Path.Combine(Game.m_DataFolder, "GhostReplay000.bytes")));
		Assert.DoesNotContain(Game.m_Output, Line => Line.StartsWith("request:") || Line.StartsWith("play games:"));
		Assert.False(PlayerPrefs.HasKey("PlayerId"));
	}
}
