// Stand-in for the Google Play Game Services plugin (PlayGameServices, GPGManager, GPGPlayerInfo): a local sign-in
// that keeps the best score per leaderboard and unlocked achievements; its licence check always refuses.
using System;
using System.Collections.Generic;
using UnityEngine;

public class GPGPlayerInfo {
	public string name;
}

public static class GPGManager {
	public static event Action<string> authenticationSucceededEvent;
	/// <summary>
	/// Never raised in this stub, because sign-in here always succeeds.
	/// </summary>
	public static event Action<string> authenticationFailedEvent;
	public static event Action licenseCheckFailedEvent;

	internal static void AuthenticationSucceeded(string param) { if (authenticationSucceededEvent != null) authenticationSucceededEvent(param); }
	internal static void LicenseCheckFailed() { if (licenseCheckFailedEvent != null) licenseCheckFailedEvent(); }

	internal static void Reset() {
		authenticationSucceededEvent = null;
		authenticationFailedEvent = null;
		licenseCheckFailedEvent = null;
	}
}

public static class PlayGameServices {
	public static Dictionary<string, bool> achievements = new Dictionary<string, bool>();
	public static Dictionary<string, long> scores = new Dictionary<string, long>();
	static GPGPlayerInfo localPlayer;

	// Signs in the local player (PLAYER_NAME, default "Player") on a later frame; then the licence check refuses.
	public static void attemptSilentAuthentication() {
		string playerName = Environment.GetEnvironmentVariable("PLAYER_NAME");
		if (string.IsNullOrEmpty(playerName)) playerName = "Player";
		Debug.Log("PlayGameServices: silent sign-in of " + playerName);
		StandInScheduler.NextFrame(() => {
			localPlayer = new GPGPlayerInfo { name = playerName };
			GPGManager.AuthenticationSucceeded(playerName);
			GPGManager.LicenseCheckFailed();
		});
	}

	public static bool isSignedIn() {
		return localPlayer != null;
	}

	public static GPGPlayerInfo getLocalPlayerInfo() {
		return localPlayer ?? new GPGPlayerInfo();
	}

	/// <summary>
	/// showsCompletionNotification is ignored here, while the plugin can show an unlock
	/// notification.
	/// </summary>
	public static void unlockAchievement(string achievementId, bool showsCompletionNotification) {
		if (!isSignedIn()) { Debug.Log("PlayGameServices: not signed in, achievement " + achievementId + " ignored"); return; }
		if (!achievements.ContainsKey(achievementId)) Debug.Log("PlayGameServices: achievement unlocked " + achievementId);
		achievements[achievementId] = true;
	}

	/// <summary>
	/// metadata is ignored in this stub.
	/// </summary>
	public static void submitScore(string leaderboardId, long score, string metadata) {
		if (!isSignedIn()) { Debug.Log("PlayGameServices: not signed in, score for " + leaderboardId + " ignored"); return; }
		long best;
		bool lower = LowerIsBetter(leaderboardId);
		if (!scores.TryGetValue(leaderboardId, out best) || (lower ? score < best : score > best)) scores[leaderboardId] = score;
		Debug.Log("PlayGameServices: score " + score + " submitted to " + leaderboardId);
	}

	/// <summary>
	/// Only logs the best score this stub keeps, while the plugin opens the leaderboard screen.
	/// </summary>
	public static void showLeaderboard(string leaderboardId) {
		long best;
		if (!isSignedIn()) Debug.Log("PlayGameServices: leaderboard " + leaderboardId + ": not signed in");
		else if (scores.TryGetValue(leaderboardId, out best)) Debug.Log("PlayGameServices: leaderboard " + leaderboardId + ": 1. " + localPlayer.name + " " + best);
		else Debug.Log("PlayGameServices: leaderboard " + leaderboardId + ": no scores");
	}

	// Boards of times (an id part "ET" or "TIME", e.g. LEADERBOARD_BEST_ET_ID) rank the lowest first.
	static bool LowerIsBetter(string leaderboardId) {
		string[] parts = leaderboardId.Split('_');
		return Array.IndexOf(parts, "ET") >= 0 || Array.IndexOf(parts, "TIME") >= 0;
	}

	internal static void Reset() {
		achievements.Clear();
		scores.Clear();
		localPlayer = null;
	}
}
