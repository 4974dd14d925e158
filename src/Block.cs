using System.Collections;
using UnityEngine;

public class Block : Cube {
	public bool isBonus;
	[SerializeField]
	private GameObject bonusMark;
	[SerializeField]
	private Material material;
	[SerializeField]
	private Color flashColor = Color.white;
	private Color baseColor;

	void Awake() {
		// Each block flashes its own copy of the material.
		material = new Material(material);
		baseColor = material.color;
	}

	public void SetIsBonus(bool isBonus) {
		this.isBonus = isBonus;
		bonusMark.SetActive(isBonus);
	}

	public void PlayPopOutAnimation(float duration, float delay) {
		StartCoroutine(PopOut(duration, delay));
	}

	/// <summary>
	/// Flashes count times within duration and ends on the block's own colour.
	/// </summary>
	public void DOFlash(int count, float duration) {
		StartCoroutine(Flash(count, duration));
	}

	IEnumerator Flash(int count, float duration) {
		WaitForSeconds half = new WaitForSeconds(duration / count / 2f);
		for (int i = 0; i < count; i++) {
			material.color = flashColor;
			yield return half;
			material.color = baseColor;
			yield return half;
		}
	}
}
