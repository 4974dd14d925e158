// Stand-in for the Android native plugin: the play services sign-in (GooglePlayConnection), its
// leaderboards and achievements (GooglePlayManager), the phone's message, yes/no and rate-us
// dialogs, SA.Common.Pattern.Singleton and SA.Foundation.Templates. Connecting succeeds while the
// network is reachable; scores and achievements are kept per id and printed when shown; a dialog
// prints its text and waits until the host answers it.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SA.Foundation.Templates;

namespace SA.Common.Pattern {
	public static class Singleton<T> where T : new() {
		static T instance;

		public static T Instance {
			get {
				if (instance == null) {
					instance = new T();
				}
				return instance;
			}
		}
	}
}

namespace SA.Foundation.Templates {
	public class SA_Result {
		public bool IsSuccess { get; protected set; }
	}
}

public enum GPConnectionState { STATE_DISCONNECTED, STATE_CONNECTED }

public class GooglePlayConnectionResult : SA_Result {
	public int code { get; }

	public GooglePlayConnectionResult(bool isSuccess, int code) {
		IsSuccess = isSuccess;
		this.code = code;
	}
}

public class GooglePlayConnection {
	public static GPConnectionState State { get; private set; }

	public static event Action<GooglePlayConnectionResult> ActionConnectionResultReceived;

	public void Connect() {
		bool reachable = Application.internetReachability != NetworkReachability.NotReachable;
		State = reachable ? GPConnectionState.STATE_CONNECTED : GPConnectionState.STATE_DISCONNECTED;
		Debug.Log("play services: connect " + (reachable ? "succeeded" : "failed"));
		ActionConnectionResultReceived?.Invoke(new GooglePlayConnectionResult(reachable, reachable ? 0 : 7));
	}
}

public class GooglePlayManager {
	public readonly Dictionary<string, long> scores = new Dictionary<string, long>();
	public readonly Dictionary<string, int> achievements = new Dictionary<string, int>();

	/// <summary>
	/// Keeps the best score of each board.
	/// </summary>
	public void SubmitScoreById(string leaderboardId, long score) {
		scores[leaderboardId] = Math.Max(score, scores.TryGetValue(leaderboardId, out long best) ? best : 0);
		Debug.Log("play services: submit " + score + " to " + leaderboardId);
	}

	public void ShowLeaderBoardById(string leaderboardId) {
		Debug.Log("play services: leaderboard " + leaderboardId + " best " + (scores.TryGetValue(leaderboardId, out long best) ? best.ToString() : "none"));
	}

	public void ShowAchievementsUI() {
		Debug.Log("play services: achievements " + string.Join(", ", achievements.Select(a => a.Key + "=" + a.Value)));
	}

	public void UnlockAchievementById(string achievementId) {
		achievements[achievementId] = -1;
		Debug.Log("play services: unlock " + achievementId);
	}

	public void IncrementAchievementById(string achievementId, int numsteps) {
		achievements[achievementId] = (achievements.TryGetValue(achievementId, out int steps) ? Math.Max(steps, 0) : 0) + numsteps;
		Debug.Log("play services: increment " + achievementId + " by " + numsteps);
	}

	public void ResetAllAchievements() {
		achievements.Clear();
		Debug.Log("play services: achievements reset");
	}
}

public enum DialogResult { Yes, No }

public class AndroidMessage {
	public static AndroidMessage Create(string title, string message) {
		Debug.Log("message: " + title + " / " + message);
		return new AndroidMessage();
	}
}

/// <summary>
/// The open dialog is kept in Open until the host answers it.
/// </summary>
public class AndroidDialog {
	public static AndroidDialog Open { get; private set; }

	public event Action<DialogResult> ActionComplete;

	public static AndroidDialog Create(string title, string message, string yes, string no) {
		Debug.Log("dialog: " + title + " / " + message + " [" + yes + "/" + no + "]");
		Open = new AndroidDialog();
		return Open;
	}

	public void Answer(DialogResult result) {
		Open = null;
		Debug.Log("dialog: answered " + result);
		ActionComplete?.Invoke(result);
	}
}

public class AndroidRateUsPopUp {
	public static AndroidRateUsPopUp Create(string title, string message, string url) {
		Debug.Log("rate us: " + title + " / " + message + " " + url);
		return new AndroidRateUsPopUp();
	}
}
