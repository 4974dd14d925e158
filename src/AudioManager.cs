using UnityEngine;

/// <summary>
/// Plays effects and voices, each output on its own AudioSource.
/// </summary>
public class AudioManager : MonoBehaviour {
	public enum AudioOutput { Sfx, Voice }

	[SerializeField]
	private AudioSource sfxSource;
	[SerializeField]
	private AudioSource voiceSource;
	private static AudioManager instance;

	void Awake() {
		instance = this;
	}

	public static void PlaySFX(AudioClip clip, AudioOutput output, float volume = 1f) {
		AudioSource source = output == AudioOutput.Sfx ? instance.sfxSource : instance.voiceSource;
		source.clip = clip;
		source.volume = volume;
		source.Play();
	}

	/// <summary>
	/// Plays one of the clips, picked at random.
	/// </summary>
	public static void PlaySFX(AudioClip[] clips, AudioOutput output) {
		PlaySFX(clips[Random.Range(0, clips.Length)], output);
	}
}
