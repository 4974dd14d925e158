// Stand-in for the Unity engine's player loop and runtime services: scene load, the frame step,
// coroutines, Time, Input, Screen, Application, PlayerPrefs, Debug and Random. Engine is the
// host's handle: it loads the scene built in code, steps frames and resets between runs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	public static class Engine {
		internal static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
		internal static bool loaded;

		/// <summary>
		/// Runs Awake on every component of the objects made so far; their serialized fields are set
		/// by then.
		/// </summary>
		public static void LoadScene() {
			loaded = true;
			foreach (Component component in objects.SelectMany(o => o.components).ToList()) {
				Awake(component);
			}
		}

		/// <summary>
		/// One frame: Start where due, Update of each enabled behaviour on an active object, then
		/// coroutines, then tweens; the one-frame input flags clear at the end.
		/// </summary>
		public static void Step(float delta) {
			Time.frameCount++;
			Time.unscaledDeltaTime = delta;
			Time.deltaTime = delta * Time.timeScale;
			Time.now += Time.deltaTime;

			List<MonoBehaviour> behaviours = objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components).OfType<MonoBehaviour>().ToList();
			foreach (MonoBehaviour behaviour in behaviours) {
				if (behaviour.enabled && !behaviour.started) {
					behaviour.started = true;
					Send(behaviour, "Start");
				}
			}
			foreach (MonoBehaviour behaviour in behaviours) {
				if (behaviour.enabled && behaviour.gameObject.activeInHierarchy) {
					Send(behaviour, "Update");
				}
			}

			foreach (Coroutine coroutine in coroutines.ToList()) {
				// Deactivating an object stops its coroutines, as in Unity.
				if (!coroutine.owner.gameObject.activeInHierarchy) {
					coroutine.done = true;
				} else if (!coroutine.done && coroutine.IsReady()) {
					coroutine.MoveNext();
				}
			}
			coroutines.RemoveAll(c => c.done);

			DG.Tweening.DOTween.Step(Time.deltaTime);
			Input.EndFrame();
		}

		/// <summary>
		/// Destroys every object and forgets running coroutines, time and input, as a new run of the
		/// app would start.
		/// </summary>
		public static void Reset() {
			foreach (GameObject gameObject in objects) {
				gameObject.destroyed = true;
				foreach (Component component in gameObject.components) {
					component.destroyed = true;
				}
			}
			objects.Clear();
			coroutines.Clear();
			loaded = false;
			Time.timeScale = 1f;
			Time.now = 0;
			Input.EndFrame();
		}

		internal static void Awake(Component component) {
			if (!component.awoken) {
				component.awoken = true;
				Send(component, "Awake");
			}
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine) {
			Coroutine coroutine = new Coroutine(owner, routine);
			coroutines.Add(coroutine);
			coroutine.MoveNext();
			return coroutine;
		}

		static void Send(Component component, string message) {
			Type type = component.GetType();
			if (!messages.TryGetValue((type, message), out MethodInfo method)) {
				for (Type t = type; method == null && t != typeof(MonoBehaviour) && t != null; t = t.BaseType) {
					method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				}
				messages[(type, message)] = method;
			}
			method?.Invoke(component, BindingFlags.DoNotWrapExceptions, null, null, null);
		}
	}

	public class YieldInstruction {
	}

	public sealed class WaitForSeconds : YieldInstruction {
		internal readonly float seconds;

		public WaitForSeconds(float seconds) {
			this.seconds = seconds;
		}
	}

	/// <summary>
	/// Waits a frame on null, scaled seconds from the yield on WaitForSeconds, the end of a yielded
	/// Coroutine, and runs a yielded IEnumerator nested.
	/// </summary>
	public sealed class Coroutine : YieldInstruction {
		readonly IEnumerator routine;
		internal readonly MonoBehaviour owner;
		internal bool done;
		object waitFor;
		double resumeAt;
		int frame;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine) {
			this.owner = owner;
			this.routine = routine;
		}

		internal bool IsReady() {
			if (waitFor is WaitForSeconds) {
				return Time.now >= resumeAt;
			}
			if (waitFor is Coroutine nested) {
				return nested.done;
			}
			return Time.frameCount > frame;
		}

		internal void MoveNext() {
			if (!routine.MoveNext()) {
				done = true;
				return;
			}
			waitFor = routine.Current;
			frame = Time.frameCount;
			if (waitFor is WaitForSeconds wait) {
				resumeAt = Time.now + wait.seconds;
			} else if (waitFor is IEnumerator nested) {
				waitFor = owner.StartCoroutine(nested);
			}
		}
	}

	public static class Time {
		internal static double now;

		public static float timeScale { get; set; } = 1f;

		public static float deltaTime { get; internal set; }

		public static float unscaledDeltaTime { get; internal set; }

		internal static int frameCount;
	}

	public enum KeyCode { Escape, UpArrow, DownArrow, RightArrow, LeftArrow }

	/// <summary>
	/// Key and mouse button flags hold for the frame they are set for; the host sets them with
	/// PressKey, ReleaseKey, PressMouseButton, ReleaseMouseButton and mousePosition.
	/// </summary>
	public static class Input {
		static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> keysUp = new HashSet<KeyCode>();
		static readonly HashSet<int> buttonsDown = new HashSet<int>();
		static readonly HashSet<int> buttonsUp = new HashSet<int>();

		public static Vector3 mousePosition { get; set; }

		public static bool GetKeyDown(KeyCode key) {
			return keysDown.Contains(key);
		}

		public static bool GetKeyUp(KeyCode key) {
			return keysUp.Contains(key);
		}

		public static bool GetMouseButtonDown(int button) {
			return buttonsDown.Contains(button);
		}

		public static bool GetMouseButtonUp(int button) {
			return buttonsUp.Contains(button);
		}

		public static void PressKey(KeyCode key) {
			keysDown.Add(key);
		}

		public static void ReleaseKey(KeyCode key) {
			keysUp.Add(key);
		}

		public static void PressMouseButton(int button) {
			buttonsDown.Add(button);
		}

		public static void ReleaseMouseButton(int button) {
			buttonsUp.Add(button);
		}

		internal static void EndFrame() {
			keysDown.Clear();
			keysUp.Clear();
			buttonsDown.Clear();
			buttonsUp.Clear();
		}
	}

	public static class Screen {
		public static int width {
			get { return 1080; }
		}

		public static int height {
			get { return 1920; }
		}
	}

	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

	public static class Application {
		public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

		public static string identifier {
			get { return "com.example.game"; }
		}

		public static event Action quitting;

		public static void OpenURL(string url) {
			Debug.Log("Application.OpenURL: " + url);
		}

		public static void Quit() {
			Debug.Log("Application.Quit");
			quitting?.Invoke();
		}
	}

	/// <summary>
	/// Kept in a file beside the program, written by Save, so values last between runs.
	/// </summary>
	public static class PlayerPrefs {
		static readonly string path = Path.Combine(AppContext.BaseDirectory, "PlayerPrefs.txt");
		static Dictionary<string, string> values;

		static Dictionary<string, string> Values {
			get {
				if (values == null) {
					values = new Dictionary<string, string>();
					if (File.Exists(path)) {
						foreach (string line in File.ReadAllLines(path)) {
							string[] pair = line.Split('\t');
							values[pair[0]] = pair[1];
						}
					}
				}
				return values;
			}
		}

		public static int GetInt(string key, int defaultValue = 0) {
			return Values.TryGetValue(key, out string value) ? int.Parse(value, CultureInfo.InvariantCulture) : defaultValue;
		}

		public static void SetInt(string key, int value) {
			Values[key] = value.ToString(CultureInfo.InvariantCulture);
		}

		public static string GetString(string key, string defaultValue = "") {
			return Values.TryGetValue(key, out string value) ? value : defaultValue;
		}

		public static void SetString(string key, string value) {
			Values[key] = value;
		}

		public static void DeleteAll() {
			Values.Clear();
		}

		public static void Save() {
			File.WriteAllLines(path, Values.Select(pair => pair.Key + "\t" + pair.Value));
		}
	}

	public static class Debug {
		public static void Log(object message) {
			Console.WriteLine(message);
		}
	}

	public static class Random {
		static System.Random generator = new System.Random();

		public static void InitState(int seed) {
			generator = new System.Random(seed);
		}

		/// <summary>
		/// The maximum is excluded; a range with max not above min gives min.
		/// </summary>
		public static int Range(int min, int max) {
			return max <= min ? min : generator.Next(min, max);
		}
	}
}
