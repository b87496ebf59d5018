// Stand-in for the Prime31 Play Game Services plug-in: a local sign-in (player id and name from GAME_PLAYER_ID / GAME_PLAYER_NAME,
// friends' ids from GAME_PLAYER_FRIENDS)
// that keeps submitted scores and unlocked achievements in memory and answers through GPGManager's events on the next frame.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// PlayGameServices keeps the sign-in, scores and achievements in static fields and reports each
/// result through a GPGManager method, which queues the event for its next Update.
/// </summary>
public enum GPGLeaderboardTimeScope
{
	ALL_TIME = 3
}

public class GPGPlayerInfo
{
	public string playerId;
	public string name;
}

public class GPGScore
{
	public string playerId;
	public string displayName;
	public long value;
}

// Raises the plug-in's events from its Update, a frame after the call that caused them, as the real callbacks arrive later.
public class GPGManager : MonoBehaviour
{
	public static event Action<string> authenticationSucceededEvent;
	public static event Action<string> authenticationFailedEvent;
	public static event Action<List<GPGScore>> loadScoresSucceededEvent;
	public static event Action<string, string> loadScoresFailedEvent;
	public static event Action<string, Dictionary<string, object>> submitScoreSucceededEvent;
	public static event Action<string, string> submitScoreFailedEvent;
	public static event Action<string, bool> unlockAchievementSucceededEvent;
	public static event Action<string, string> unlockAchievementFailedEvent;

	private static GPGManager m_Instance;
	private static List<Action> m_Pending = new List<Action>();

	private static void Queue(Action raise)
	{
		if (m_Instance == null || !EngineHost.AllGameObjects.Contains(m_Instance.gameObject))
		{
			GameObject go = new GameObject();
			go.name = "GPGManager";
			m_Instance = go.AddComponent<GPGManager>();
		}
		m_Pending.Add(raise);
	}

	void Update()
	{
		Action[] pending = m_Pending.ToArray();
		m_Pending.Clear();
		foreach (Action raise in pending)
		{
			raise();
		}
	}

	internal static void AuthenticationSucceeded(string playerId)
	{
		Queue(() => authenticationSucceededEvent?.Invoke(playerId));
	}

	internal static void LoadScoresSucceeded(List<GPGScore> scores)
	{
		Queue(() => loadScoresSucceededEvent?.Invoke(scores));
	}

	internal static void LoadScoresFailed(string leaderboardId, string error)
	{
		Queue(() => loadScoresFailedEvent?.Invoke(leaderboardId, error));
	}

	internal static void SubmitScoreSucceeded(string leaderboardId, Dictionary<string, object> result)
	{
		Queue(() => submitScoreSucceededEvent?.Invoke(leaderboardId, result));
	}

	internal static void SubmitScoreFailed(string leaderboardId, string error)
	{
		Queue(() => submitScoreFailedEvent?.Invoke(leaderboardId, error));
	}

	internal static void UnlockAchievementSucceeded(string achievementId, bool newlyUnlocked)
	{
		Queue(() => unlockAchievementSucceededEvent?.Invoke(achievementId, newlyUnlocked));
	}

	internal static void UnlockAchievementFailed(string achievementId, string error)
	{
		Queue(() => unlockAchievementFailedEvent?.Invoke(achievementId, error));
	}
}

public class PlayGameServices
{
	private const string NOT_SIGNED_IN = "not signed in";

	private static GPGPlayerInfo m_Player;
	private static Dictionary<string, long> m_Scores = new Dictionary<string, long>();
	private static HashSet<string> m_Achievements = new HashSet<string>();

	public static bool isSignedIn()
	{
		return m_Player != null;
	}

	public static GPGPlayerInfo getLocalPlayerInfo()
	{
		return m_Player;
	}

	public static void authenticate()
	{
		SignIn("sign-in");
	}

	public static void attemptSilentAuthentication()
	{
		SignIn("silent sign-in");
	}

	private static void SignIn(string how)
	{
		m_Player = new GPGPlayerInfo();
		m_Player.playerId = Environment.GetEnvironmentVariable("GAME_PLAYER_ID") ?? "local-player";
		m_Player.name = Environment.GetEnvironmentVariable("GAME_PLAYER_NAME") ?? "Player";
		EngineHost.Print("play games: " + how + " as " + m_Player.name + " (" + m_Player.playerId + ")");
		GPGManager.AuthenticationSucceeded(m_Player.playerId);
	}

	public static void submitScore(string leaderboardId, long score)
	{
		EngineHost.Print("play games: submit score " + score + " to " + leaderboardId);
		if (m_Player == null)
		{
			GPGManager.SubmitScoreFailed(leaderboardId, NOT_SIGNED_IN);
			return;
		}
		// Each submit replaces the kept score, even with a lower one, unlike Play Games
		// leaderboards, which keep the player's best score.
		m_Scores[leaderboardId] = score;
		Dictionary<string, object> result = new Dictionary<string, object>();
		result["leaderboardId"] = leaderboardId;
		result["score"] = score;
		GPGManager.SubmitScoreSucceeded(leaderboardId, result);
	}

	public static void unlockAchievement(string achievementId, bool showsCompletionNotification)
	{
		EngineHost.Print("play games: unlock achievement " + achievementId);
		if (m_Player == null)
		{
			GPGManager.UnlockAchievementFailed(achievementId, NOT_SIGNED_IN);
			return;
		}
		GPGManager.UnlockAchievementSucceeded(achievementId, m_Achievements.Add(achievementId));
	}

	public static void showAchievements()
	{
		EngineHost.Print("play games: achievements [" + string.Join(", ", m_Achievements) + "]");
	}

	// The local player is on the leaderboards with the score last submitted to each; the social one also lists the
	// player's friends (GAME_PLAYER_FRIENDS, ids separated by commas), whose scores are not known here.
	public static void loadScoresForLeaderboard(string leaderboardId, GPGLeaderboardTimeScope timeScope, bool isSocial, bool personalWindow)
	{
		// timeScope and personalWindow are ignored here, and each friend's entry carries value 0.
		EngineHost.Print("play games: load scores of " + leaderboardId);
		if (m_Player == null)
		{
			GPGManager.LoadScoresFailed(leaderboardId, NOT_SIGNED_IN);
			return;
		}
		List<GPGScore> scores = new List<GPGScore>();
		long kept;
		if (m_Scores.TryGetValue(leaderboardId, out kept))
		{
			GPGScore score = new GPGScore();
			score.playerId = m_Player.playerId;
			score.displayName = m_Player.name;
			score.value = kept;
			scores.Add(score);
		}
		foreach (string friend in (isSocial ? Environment.GetEnvironmentVariable("GAME_PLAYER_FRIENDS") ?? "" : "").Split(',', StringSplitOptions.RemoveEmptyEntries))
		{
			GPGScore score = new GPGScore();
			score.playerId = friend;
			score.displayName = friend;
			scores.Add(score);
		}
		GPGManager.LoadScoresSucceeded(scores);
	}
}
