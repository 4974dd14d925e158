using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pooled wave effects of cross bomb explosions; a wave goes back to the pool when it stops.
/// </summary>
public class CrossBombWavePool : MonoBehaviour {
	[SerializeField]
	private ParticleSystem wavePrefab;
	private readonly Queue<ParticleSystem> pool = new Queue<ParticleSystem>();
	private static CrossBombWavePool instance;

	void Awake() {
		instance = this;
	}

	public static void CrossBombExpode(Vector3 position, Transform parent) {
		ParticleSystem wave = instance.pool.Count > 0 ? instance.pool.Dequeue() : Instantiate(instance.wavePrefab);
		wave.gameObject.SetActive(true);
		wave.transform.SetParent(parent);
		wave.transform.localPosition = position;
		wave.Play();
		instance.StartCoroutine(instance.Recycle(wave));
	}

	IEnumerator Recycle(ParticleSystem wave) {
		while (wave.isPlaying) {
			yield return null;
		}
		wave.gameObject.SetActive(false);
		pool.Enqueue(wave);
	}
}
