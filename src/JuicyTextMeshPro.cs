using System.Collections;
using UnityEngine;
using DG.Tweening;
using TMPro;

/// <summary>
/// Sits on a TextMeshPro text and shows its changes with a punch of scale or a count up.
/// </summary>
public class JuicyTextMeshPro : MonoBehaviour {
	[SerializeField]
	private float punchScale = 1.3f;
	[SerializeField]
	private float punchDuration = 0.3f;
	private TextMeshProUGUI textMesh;
	// A new text stops a count that is still running.
	private int animationId;

	void Awake() {
		textMesh = GetComponent<TextMeshProUGUI>();
	}

	public void SetTextInstant(string text) {
		animationId++;
		textMesh.text = text;
	}

	public void SetTextAnimation(string text) {
		SetTextInstant(text);
		transform.localScale = Vector3.one * punchScale;
		transform.DOScale(1f, punchDuration).SetEase(Ease.OutBack);
	}

	/// <summary>
	/// Counts the shown number up to number over duration and ends exactly on it.
	/// </summary>
	public void SetNumberAnimation(int number, float duration) {
		StartCoroutine(CountTo(++animationId, number, duration));
	}

	IEnumerator CountTo(int id, int number, float duration) {
		int from;
		int.TryParse(textMesh.text, out from);
		for (float t = 0f; t < duration && id == animationId; t += Time.deltaTime) {
			textMesh.text = Mathf.RoundToInt(Mathf.Lerp(from, number, t / duration)).ToString();
			yield return null;
		}
		if (id == animationId) {
			textMesh.text = number.ToString();
		}
	}
}
