using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs the example's scene and frame loop for a test, and reaches GameController's private parts
/// by name.
/// </summary>
static class Driver {
	const BindingFlags Members = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
	static StringWriter printed;

	/// <summary>
	/// What the game and the stand-ins printed since the launch.
	/// </summary>
	public static string Printed {
		get { return printed.ToString(); }
	}

	public static GameController Game {
		get { return Scene.game; }
	}

	/// <summary>
	/// A fresh install: no saved data, the network reachable, a repeatable board, the title shown.
	/// </summary>
	public static void Launch(int seed = 1) {
		Console.SetOut(printed = new StringWriter());
		PlayerPrefs.DeleteAll();
		Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		Store.AppStore.paying = false;
		SA.Common.Pattern.Singleton<GooglePlayManager>.Instance.scores.Clear();
		UnityEngine.Random.InitState(seed);
		Scene.Load();
		Program.Wait(2f);
	}

	public static T Get<T>(object target, string name) {
		return (T)target.GetType().GetField(name, Members).GetValue(target);
	}

	public static void Set(object target, string name, object value) {
		target.GetType().GetField(name, Members).SetValue(target, value);
	}

	public static T Call<T>(string name, params object[] args) {
		return (T)typeof(GameController).GetMethod(name, Members).Invoke(Game, BindingFlags.DoNotWrapExceptions, null, args, null);
	}

	/// <summary>
	/// Runs one of GameController's coroutines to its end.
	/// </summary>
	public static void Run(string name, params object[] args) {
		Coroutine coroutine = Game.StartCoroutine(Call<IEnumerator>(name, args));
		for (int i = 0; i < 600 && !Get<bool>(coroutine, "done"); i++) {
			Engine.Step(1f / 60f);
		}
	}

	/// <summary>
	/// Lays out the board through the game's own spawn methods, top row first, in the letters that
	/// Program.Board prints.
	/// </summary>
	public static void Lay(params string[] rows) {
		Call<object>("Clear");
		Player player = Get<Player>(Game, "player");
		Get<List<Cube>>(Game, "allCube").Add(player);
		for (int y = 0; y < 5; y++) {
			for (int x = 0; x < 5; x++) {
				Coordinate c = new Coordinate(x, y);
				switch (rows[4 - y][x]) {
					case 'P': player.MoveToCoordinate(c, true); break;
					case '#': Call<object>("SpawnBlockAtCoodinate", c, false); break;
					case 'B': Call<object>("SpawnBlockAtCoodinate", c, true); break;
					case 'o': Call<object>("SpawnBombAtCoodinate", c); break;
					case '+': Call<object>("SpawnCrossBombAtCoordinate", c); break;
				}
			}
		}
	}

	/// <summary>
	/// The board as Program.Board prints it, rows joined by |.
	/// </summary>
	public static string Board {
		get { return Program.Board().Replace(Environment.NewLine, "|"); }
	}

	/// <summary>
	/// A started game on a board where a right swipe takes the player's last move: the spawn fills
	/// the cell it leaves. corner is the cube in the lower left corner.
	/// </summary>
	public static void StartStuckGame(char corner, int score) {
		Program.Run("start");
		Lay("####o", "###o#", "#P.##", "#o###", corner + "####");
		Set(Game, "round", 0);
		Set(Game, "score", score);
		Program.Run("right");
	}
}
