using UnityEngine;

/// <summary>
/// The player's settings, read from PlayerPrefs.
/// </summary>
public static class SettingManager {
	public const int Setting_On = 1;
	public const int Setting_Off = 0;
	const string AUDIO_SETTING = "AudioSetting";

	public static int audioSetting {
		get { return PlayerPrefs.GetInt(AUDIO_SETTING, Setting_On); }
	}
}
