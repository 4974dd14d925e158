using System.Collections;
using UnityEngine;
using DG.Tweening;

/// <summary>
/// A piece on the board. collideMode tells how a slide treats it: Pushable cubes are pushed along,
/// None cubes leave the board when pushed, and Static cubes stop the slide.
/// </summary>
public class Cube : MonoBehaviour {
	public enum CollideMode { None, Static, Pushable }

	public Coordinate coordinate;
	public CollideMode collideMode = CollideMode.Pushable;
	[SerializeField]
	private float moveDuration = 0.1f;
	[SerializeField]
	private float spawnDuration = 0.3f;

	/// <summary>
	/// The coordinate changes at once; the cube follows, at once or tweened.
	/// </summary>
	public void MoveToCoordinate(Coordinate coordinate, bool instant = false) {
		this.coordinate = coordinate;
		if (instant) {
			transform.localPosition = coordinate.ToVector3();
		} else {
			transform.DOLocalMove(coordinate.ToVector3(), moveDuration);
		}
	}

	public void MoveToCoordinate(Coordinate coordinate, AnimationCurve curve, float duration, float delay) {
		this.coordinate = coordinate;
		transform.DOLocalMove(coordinate.ToVector3(), duration).SetEase(curve).SetDelay(delay);
	}

	public void PlaySpawnAnimation() {
		transform.localScale = Vector3.zero;
		transform.DOScale(1f, spawnDuration).SetEase(Ease.OutBack);
	}

	/// <summary>
	/// Shrinks the cube away after delay, playing sound as it starts, then returns it to the pool.
	/// </summary>
	protected IEnumerator PopOut(float duration, float delay, AudioSource sound = null) {
		yield return new WaitForSeconds(delay);
		if (sound != null) {
			sound.Play();
		}
		transform.DOScale(0f, duration).SetEase(Ease.InBack);
		yield return new WaitForSeconds(duration);
		CubeObjectPool.Push(this);
	}
}
