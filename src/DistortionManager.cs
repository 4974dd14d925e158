using UnityEngine;

/// <summary>
/// The distortion wave effect of an explosion.
/// </summary>
public class DistortionManager : MonoBehaviour {
	[SerializeField]
	private ParticleSystem wave;
	private static DistortionManager instance;

	void Awake() {
		instance = this;
	}

	public static void Play(Vector3 position) {
		instance.wave.transform.position = position;
		instance.wave.Play();
	}
}
