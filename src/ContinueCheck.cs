using System;
using System.Collections;
using UnityEngine;
using TMPro;

/// <summary>
/// The revive offer: a panel with a countdown, a continue button and a skip button.
/// </summary>
public class ContinueCheck : MonoBehaviour {
	[SerializeField]
	private GameObject panel;
	[SerializeField]
	private TextMeshProUGUI countText;
	[SerializeField]
	private float countDownSeconds = 5f;
	private bool? answer;

	/// <summary>
	/// Continue reports true; skip or the end of the count reports false. The panel closes either
	/// way.
	/// </summary>
	public Coroutine StartCountDown(Action<bool> onResult) {
		return StartCoroutine(CountDown(onResult));
	}

	public void OnContinue() {
		answer = true;
	}

	public void OnSkip() {
		answer = false;
	}

	IEnumerator CountDown(Action<bool> onResult) {
		answer = null;
		panel.SetActive(true);
		for (float left = countDownSeconds; left > 0f && answer == null; left -= Time.deltaTime) {
			countText.text = Mathf.CeilToInt(left).ToString();
			yield return null;
		}
		panel.SetActive(false);
		onResult(answer == true);
	}
}
