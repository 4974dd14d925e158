using UnityEngine;

/// <summary>
/// Flags kept in PlayerPrefs as 1 or 0.
/// </summary>
public static class GameDataBridge {
	public static void SetBool(string key, bool value) {
		PlayerPrefs.SetInt(key, value ? 1 : 0);
	}

	public static bool GetBool(string key, bool defaultValue) {
		return PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) == 1;
	}
}
