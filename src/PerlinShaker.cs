using System.Collections;
using UnityEngine;
using DG.Tweening;

/// <summary>
/// Shakes a transform's local position by Perlin noise.
/// </summary>
public class PerlinShaker : MonoBehaviour {
	private static PerlinShaker instance;
	private static int shakeCount;

	void Awake() {
		instance = this;
	}

	/// <summary>
	/// Shakes target by magnitude, frequency noise steps a second, its strength easing out over
	/// duration; the target ends where it was. isSexy swings both ways around the rest position,
	/// otherwise the shake only knocks along magnitude. ignoreTimeScale runs it in real time.
	/// Shakes add up, so one may start while another runs.
	/// </summary>
	public static void ShakePosition(Transform target, Vector3 magnitude, float duration, float frequency, bool isSexy = false, bool ignoreTimeScale = false, Ease ease = Ease.OutQuad) {
		instance.StartCoroutine(instance.Shake(target, magnitude, duration, frequency, isSexy, ignoreTimeScale, ease));
	}

	IEnumerator Shake(Transform target, Vector3 magnitude, float duration, float frequency, bool isSexy, bool ignoreTimeScale, Ease ease) {
		float seed = ++shakeCount * 17.3f;
		Vector3 applied = Vector3.zero;
		for (float t = 0f; t < duration; t += ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime) {
			float strength = 1f - DOVirtual.EasedValue(0f, 1f, t / duration, ease);
			Vector3 noise = new Vector3(Noise(seed, t * frequency, isSexy), Noise(seed + 31f, t * frequency, isSexy), Noise(seed + 67f, t * frequency, isSexy));
			Vector3 offset = new Vector3(noise.x * magnitude.x, noise.y * magnitude.y, noise.z * magnitude.z) * strength;
			target.localPosition += offset - applied;
			applied = offset;
			yield return null;
		}
		target.localPosition -= applied;
	}

	float Noise(float seed, float time, bool isSexy) {
		float noise = Mathf.PerlinNoise(seed, time);
		return isSexy ? noise * 2f - 1f : noise;
	}
}
