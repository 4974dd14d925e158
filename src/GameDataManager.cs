using System;
using UnityEngine;

/// <summary>
/// The player's records, kept in PlayerPrefs.
/// </summary>
public static class GameDataManager {
	const string TOP_SCORE = "TopScore";
	const string IS_RATED = "IsRated";
	const string PLAY_DURATION = "PlayDuration";

	public static int TopScore {
		get { return PlayerPrefs.GetInt(TOP_SCORE, 0); }
	}

	/// <summary>
	/// Keeps the higher of the stored and the given score.
	/// </summary>
	public static void SetTopScore(int score) {
		if (score > TopScore) {
			PlayerPrefs.SetInt(TOP_SCORE, score);
		}
	}

	public static bool IsRated {
		get { return GameDataBridge.GetBool(IS_RATED, false); }
	}

	public static void RegistRated() {
		GameDataBridge.SetBool(IS_RATED, true);
	}

	public static TimeSpan Play_Duration {
		get { return TimeSpan.FromTicks(long.Parse(PlayerPrefs.GetString(PLAY_DURATION, "0"))); }
	}

	public static void AddPlayDuration(TimeSpan duration) {
		PlayerPrefs.SetString(PLAY_DURATION, (Play_Duration + duration).Ticks.ToString());
	}
}
