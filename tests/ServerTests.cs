using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

// The server jobs behind the purchase, against the server stand-in running in this process on 127.0.0.1.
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

		public bool Holds(string Fragment)
		{
			lock (m_Text)
			{
				return m_Text.ToString().Contains(Fragment);
			}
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

	// A new player buys the full game at the stage map's purchase prompt, then starts the game again.
	static GameHarness BuyAndStartAgain(string PlayerId)
	{
		Environment.SetEnvironmentVariable("GAME_PLAYER_ID", PlayerId);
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

	[Fact]
	public void AfterThePurchaseTheNextStartSignsInAndRegisters()
	{
		GameHarness Game = BuyAndStartAgain("player-signin");

		Assert.True(Game.Printed("play games: sign-in as Player (player-signin)"));
		Assert.Contains(Game.m_Output, Line => Line.StartsWith("request: GET ") && Line.Contains("cmd_rp.php?ne=" + WWW.EscapeURL(Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("player-signin")))));
		Assert.Equal("player-signin", PlayerPrefs.GetString("PlayerId"));
		Game.AssertNoException();

		// Once signed in, later starts sign in silently.
		GameHarness Later = new GameHarness(Game.m_DataFolder).StartToMainMenu();
		RunUntil(Later, () => Later.Printed("play games: silent sign-in as Player (player-signin)"), "signed in");
	}
}
