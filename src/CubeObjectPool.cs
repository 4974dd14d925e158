using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Keeps the board's cubes for reuse: a pushed cube is inactive until popped again.
/// </summary>
public class CubeObjectPool : MonoBehaviour {
	[SerializeField]
	private Cube[] prefabs;
	private readonly List<Cube> cubes = new List<Cube>();
	private static CubeObjectPool instance;

	void Awake() {
		instance = this;
	}

	public static T Pop<T>() where T : Cube {
		T cube = instance.cubes.OfType<T>().FirstOrDefault(c => !c.gameObject.activeSelf);
		if (cube == null) {
			cube = (T)Instantiate(instance.prefabs.First(p => p.GetType() == typeof(T)));
			instance.cubes.Add(cube);
		}
		cube.gameObject.SetActive(true);
		return cube;
	}

	public static void Push(Cube cube) {
		cube.gameObject.SetActive(false);
	}
}
