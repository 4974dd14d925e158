using UnityEngine;

public class Player : Cube {
	/// <summary>
	/// Turns the player to face dir; a zero dir leaves it as it is.
	/// </summary>
	public void PlayRotateAnimation(Coordinate dir) {
		if (dir != Coordinate.Zero) {
			transform.rotation = Quaternion.Euler(0, Mathf.Atan2(dir.x, dir.y) * Mathf.Rad2Deg, 0);
		}
	}
}
