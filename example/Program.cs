using System;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;

/// <summary>
/// The start: loads the scene, runs the player loop at 60 frames a second, turns each typed line
/// into touch, key or button input, and prints the board and the score after it.
/// </summary>
public static class Program {
	const float FrameTime = 1f / 60f;
	const float LineSeconds = 2f;
	static bool quit;

	public static int Main() {
		Application.quitting += () => quit = true;
		Scene.Load();
		Wait(LineSeconds);
		Print();
		string line;
		while (!quit && (line = Console.ReadLine()) != null) {
			Run(line);
			if (!quit) {
				Print();
			}
		}
		PlayerPrefs.Save();
		return 0;
	}

	/// <summary>
	/// Does what the line says, then lets the game run two seconds (or N for `wait N`).
	/// </summary>
	public static void Run(string line) {
		string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		switch (words.Length == 0 ? "" : words[0]) {
			// MouseInput maps the quadrants: up-right is Right, down-right Down, up-left Up,
			// down-left Left.
			case "up": Swipe(-1, 1); break;
			case "down": Swipe(1, -1); break;
			case "left": Swipe(-1, -1); break;
			case "right": Swipe(1, 1); break;
			case "esc": Input.ReleaseKey(KeyCode.Escape); break;
			case "start": Scene.game.OnGameStart(); break;
			case "pause": Scene.game.OnPuase(); break;
			case "resume": Scene.game.OnResume(); break;
			case "option": Scene.game.OnOpenMenuOption(); break;
			case "menu": Scene.game.OnBackToMenu(); break;
			case "giveup": Scene.game.OnGiveUpGame(); break;
			case "leaderboard": Scene.game.OnLeaderboard(); break;
			case "removeads": Scene.game.OnRemoveAds(); break;
			case "restore": Scene.game.OnRestore(); break;
			case "url": Scene.game.OnOpenURL("https://example.com/"); break;
			case "yes": Answer(DialogResult.Yes); break;
			case "no": Answer(DialogResult.No); break;
			case "continue": Revive(true); break;
			case "skip": Revive(false); break;
			case "wait":
				float seconds;
				if (words.Length < 2 || !float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out seconds)) goto default;
				Wait(seconds);
				return;
			case "":
				break;
			default:
				Console.WriteLine("unknown line: " + line);
				return;
		}
		Wait(LineSeconds);
	}

	public static void Wait(float seconds) {
		for (float t = 0; t < seconds && !quit; t += FrameTime) {
			Engine.Step(FrameTime);
		}
	}

	/// <summary>
	/// A press, a drag of a fifth of the screen width into the quadrant, and a release.
	/// </summary>
	static void Swipe(int x, int y) {
		Vector2 centre = new Vector2(Screen.width / 2f, Screen.height / 2f);
		float step = Screen.width / 5f / (float)Math.Sqrt(2);
		Input.mousePosition = centre;
		Input.PressMouseButton(0);
		Engine.Step(FrameTime);
		Input.mousePosition = centre + new Vector2(x * step, y * step);
		Engine.Step(FrameTime);
		Input.ReleaseMouseButton(0);
		Engine.Step(FrameTime);
	}

	static void Answer(DialogResult result) {
		if (AndroidDialog.Open == null) {
			Console.WriteLine("no dialog is open");
		} else {
			AndroidDialog.Open.Answer(result);
		}
	}

	/// <summary>
	/// Waits up to ten seconds for the revive offer, then presses its button.
	/// </summary>
	static void Revive(bool accept) {
		for (float t = 0; t < 10f && !Scene.revivePanel.activeInHierarchy; t += FrameTime) {
			Engine.Step(FrameTime);
		}
		if (!Scene.revivePanel.activeInHierarchy) {
			Console.WriteLine("no revive offer");
		} else if (accept) {
			Scene.continueCheck.OnContinue();
		} else {
			Scene.continueCheck.OnSkip();
		}
	}

	/// <summary>
	/// The board, top row first: P the player, # a block, B a bonus block, o a bomb, + a cross bomb.
	/// </summary>
	public static string Board() {
		char[,] cells = new char[5, 5];
		foreach (Cube cube in UnityEngine.Object.FindObjectsOfType<Cube>()) {
			Coordinate c = cube.coordinate;
			cells[c.x, c.y] = cube is Player ? 'P' : cube is Bomb ? 'o' : cube is CrossBomb ? '+' : ((Block)cube).isBonus ? 'B' : '#';
		}
		StringBuilder board = new StringBuilder();
		for (int y = 4; y >= 0; y--) {
			for (int x = 0; x < 5; x++) {
				board.Append(cells[x, y] == '\0' ? '.' : cells[x, y]);
			}
			board.AppendLine();
		}
		return board.ToString();
	}

	static void Print() {
		string status = "score: " + Scene.scoreText.text + " | ui: " + (GameController.UIState)Scene.uiAnimator.GetInteger("State");
		if (Scene.titlePanel.gameObject.activeInHierarchy) {
			status += " | title" + (Scene.lastScoreText.gameObject.activeSelf ? " (last " + Scene.lastScoreText.text + ", best " + Scene.topScoreText.text + ")" : "");
		}
		if (Scene.sfxSource.clip != null || Scene.voiceSource.clip != null) {
			status += " | last sfx: " + Scene.sfxSource.clip?.name + ", voice: " + Scene.voiceSource.clip?.name;
		}
		if (Scene.removeAdsButton.activeSelf) {
			status += " | remove-ads button";
		}
		if (Scene.revivePanel.activeInHierarchy) {
			status += " | revive offer: " + Scene.reviveCountText.text + " (continue/skip)";
		}
		Console.Write(Board());
		Console.WriteLine(status);
	}
}
