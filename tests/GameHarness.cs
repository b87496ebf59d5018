using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using StartProgram = UnityPlayer.Player;
using Xunit;

// The engine and the game keep their state in statics, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Starts the game as the start program does, in a fresh data folder, and keeps what it prints.
public class GameHarness
{
	public readonly StartProgram m_Player = new StartProgram();
	public readonly List<string> m_Output = new List<string>();
	public readonly string m_DataFolder;

	// A new start in a new data folder; pass the folder of an earlier run to start again on its save.
	public GameHarness(string DataFolder = null)
	{
		m_DataFolder = DataFolder ?? Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
		Environment.SetEnvironmentVariable("GAME_DATA_DIR", m_DataFolder);
		// The last run's game is never finalized, as its process would have ended: its Kill would touch the statics forgotten below.
		object LastGame = ReferenceEquals(GameManager.m_Instance, null) ? null : typeof(GameManager).GetField("m_CurrentGame", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(GameManager.m_Instance);
		if (LastGame != null)
		{
			GC.SuppressFinalize(LastGame);
		}
		ForgetStatics(typeof(GameManager).Assembly, typeof(IAPManager).Assembly);
		EngineHost.Reset();
		EngineHost.Log = m_Output.Add;
	}

	private static Dictionary<FieldInfo, object> m_InitialStatics;

	// A process that starts anew has none of the last run's statics: each goes back to its first value.
	private static void ForgetStatics(params Assembly[] Assemblies)
	{
		if (m_InitialStatics == null)
		{
			m_InitialStatics = new Dictionary<FieldInfo, object>();
			foreach (Assembly A in Assemblies)
			{
				foreach (Type T in A.GetTypes())
				{
					if (T.IsGenericTypeDefinition)
					{
						continue;
					}
					foreach (FieldInfo F in T.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (!F.IsLiteral && !F.IsInitOnly)
						{
							m_InitialStatics[F] = F.GetValue(null);
						}
					}
				}
			}
		}
		foreach (KeyValuePair<FieldInfo, object> Initial in m_InitialStatics)
		{
			object Value = Initial.Value;
			// The game's own objects are made anew; catalogues its classes load once (lists, tables) are kept.
			if (Value != null && Array.IndexOf(Assemblies, Value.GetType().Assembly) >= 0 && Value.GetType().GetConstructor(Type.EmptyTypes) != null)
			{
				Value = Activator.CreateInstance(Value.GetType());
			}
			Initial.Key.SetValue(null, Value);
		}
	}

	// The start up to the main menu.
	public GameHarness StartToMainMenu()
	{
		m_Player.Start();
		m_Player.RunFrames(600);
		return this;
	}

	public void Run(params string[] Commands)
	{
		foreach (string Command in Commands)
		{
			m_Player.Execute(Command);
		}
	}

	public bool Printed(string Line)
	{
		return m_Output.Contains(Line);
	}

	// What "dump" prints now.
	public List<string> Screen()
	{
		int From = m_Output.Count;
		m_Player.Dump();
		List<string> Lines = m_Output.GetRange(From, m_Output.Count - From);
		m_Output.RemoveRange(From, Lines.Count);
		return Lines;
	}

	public void AssertNoException()
	{
		string First = m_Output.Find(Line => Line.StartsWith("Exception"));
		Assert.True(First == null, First);
	}
}
