using System.Collections;
using UnityEngine;
using TMPro;

/// <summary>
/// Brings the title panel in and out by fading its CanvasGroup.
/// </summary>
public class UIManager : MonoBehaviour {
	[SerializeField]
	private CanvasGroup titlePanel;
	[SerializeField]
	private TextMeshProUGUI lastScoreText;
	[SerializeField]
	private TextMeshProUGUI topScoreText;
	[SerializeField]
	private float fadeDuration = 0.5f;

	public void Resset() {
		titlePanel.alpha = 0f;
		titlePanel.gameObject.SetActive(false);
		lastScoreText.gameObject.SetActive(false);
		topScoreText.gameObject.SetActive(false);
	}

	/// <summary>
	/// After a game (showScore) the panel also shows the last and the best score.
	/// </summary>
	public Coroutine PanelIn(bool showScore) {
		if (showScore) {
			lastScoreText.text = GameController.LastScore.ToString();
			topScoreText.text = GameDataManager.TopScore.ToString();
			lastScoreText.gameObject.SetActive(true);
			topScoreText.gameObject.SetActive(true);
		}
		titlePanel.gameObject.SetActive(true);
		return StartCoroutine(Fade(1f));
	}

	public Coroutine PanelOut() {
		return StartCoroutine(Fade(0f));
	}

	IEnumerator Fade(float targetAlpha) {
		float startAlpha = titlePanel.alpha;
		for (float t = 0f; t < 1f; t += Time.deltaTime / fadeDuration) {
			titlePanel.alpha = Mathf.Lerp(startAlpha, targetAlpha, t);
			yield return null;
		}
		titlePanel.alpha = targetAlpha;
		titlePanel.gameObject.SetActive(targetAlpha > 0f);
	}
}
