/*
 * Flashes a wall material to full alpha and tweens it to zero over fadeDuration with OutCubic,
 * either the one wall at dir's index in sides or every wall, so walls must follow the order of
 * sides.
 */
using System;
using UnityEngine;
using DG.Tweening;

/// <summary>
/// Lights a wall of the board and fades it out.
/// </summary>
public class WallHint : MonoBehaviour {
	[Header("Up, Down, Right, Left")]
	[SerializeField]
	private Material[] walls;
	[SerializeField]
	private float fadeDuration = 0.5f;
	private static readonly Coordinate[] sides = { Coordinate.Up, Coordinate.Down, Coordinate.Right, Coordinate.Left };

	public void FadeWall(Coordinate dir) {
		// A dir that is not in sides gives -1, and no wall fades.
		int index = Array.IndexOf(sides, dir);
		if (index >= 0) {
			Fade(walls[index]);
		}
	}

	public void FadeAllWall() {
		foreach (Material wall in walls) {
			Fade(wall);
		}
	}

	void Fade(Material wall) {
		wall.color = new Color(wall.color.r, wall.color.g, wall.color.b, 1f);
		wall.DOFade(0f, fadeDuration).SetEase(Ease.OutCubic);
	}
}
