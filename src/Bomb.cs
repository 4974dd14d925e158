using UnityEngine;

public class Bomb : Cube {
	[SerializeField]
	private AudioSource popSound;
	[SerializeField]
	private float pitchStep = 0.1f;

	/// <summary>
	/// The pop sound rises by pitchStep for each pitchLevel.
	/// </summary>
	public void PlayPopOutAnimation(float duration, float delay, int pitchLevel) {
		popSound.pitch = 1f + pitchLevel * pitchStep;
		StartCoroutine(PopOut(duration, delay, popSound));
	}
}
