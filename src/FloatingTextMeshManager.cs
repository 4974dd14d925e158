using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using TMPro;

/// <summary>
/// Pooled floating texts that rise and fade.
/// </summary>
public class FloatingTextMeshManager : MonoBehaviour {
	[SerializeField]
	private TextMeshProUGUI prefab;
	[SerializeField]
	private float rise = 1f;
	[SerializeField]
	private float duration = 0.8f;
	private readonly Queue<TextMeshProUGUI> pool = new Queue<TextMeshProUGUI>();
	private static FloatingTextMeshManager instance;

	void Awake() {
		instance = this;
	}

	public static void SpawnFloatingTextMesh(string text, Color color, Vector3 position, float size, Transform parent, bool autoPlay) {
		TextMeshProUGUI textMesh = instance.pool.Count > 0 ? instance.pool.Dequeue() : Instantiate(instance.prefab);
		textMesh.gameObject.SetActive(true);
		textMesh.transform.SetParent(parent);
		textMesh.transform.position = position;
		textMesh.text = text;
		textMesh.color = color;
		textMesh.fontSize = size;
		if (autoPlay) {
			instance.StartCoroutine(instance.Float(textMesh));
		}
	}

	IEnumerator Float(TextMeshProUGUI textMesh) {
		textMesh.transform.DOMoveY(textMesh.transform.position.y + rise, duration).SetEase(Ease.OutCubic);
		textMesh.DOFade(0f, duration);
		yield return new WaitForSeconds(duration);
		textMesh.gameObject.SetActive(false);
		pool.Enqueue(textMesh);
	}
}
