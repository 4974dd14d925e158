using UnityEngine;

public class CrossBomb : Cube {
	public void PlayPopOutAnimation(float duration, float delay) {
		StartCoroutine(PopOut(duration, delay));
	}
}
