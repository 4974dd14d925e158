// Stand-in for the Unity engine's render, animation and sound types: Camera, Light, Material,
// ParticleSystem, Animator, AnimationCurve, Sprite, CanvasGroup, AudioClip, AudioSource and
// AudioLowPassFilter. They hold their values and draw or play nothing; a particle system plays
// for its duration, and a curve interpolates its keys.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	public class Camera : Behaviour {
		/// <summary>
		/// The first active camera tagged MainCamera.
		/// </summary>
		public static Camera main {
			// Unity's Camera.main takes only an enabled camera; this stub ignores the Camera
			// component's enabled flag and only checks that its object is active and tagged.
			get { return Engine.objects.Where(o => o.activeInHierarchy && o.tag == "MainCamera").Select(o => o.GetComponent<Camera>()).FirstOrDefault(c => c != null); }
		}
	}

	public class Light : Behaviour {
		public Color color { get; set; } = Color.white;

		public float intensity { get; set; } = 1f;
	}

	public class Material : Object {
		readonly Dictionary<string, float> floats = new Dictionary<string, float>();

		public Color color { get; set; } = Color.white;

		public Vector2 mainTextureOffset { get; set; }

		public Vector2 mainTextureScale { get; set; } = Vector2.one;

		public Material() {
		}

		public Material(Material source) {
			name = source.name;
			color = source.color;
			mainTextureOffset = source.mainTextureOffset;
			mainTextureScale = source.mainTextureScale;
			floats = new Dictionary<string, float>(source.floats);
		}

		public void SetFloat(string propertyName, float value) {
			floats[propertyName] = value;
		}
	}

	/// <summary>
	/// Plays from Play until its duration has passed in scaled time (a looping system plays on), or
	/// until Stop.
	/// </summary>
	public class ParticleSystem : Component {
		Color startColor = Color.white;
		float rateOverTime = 10f;
		float duration = 1f;
		bool loop;
		double playedAt;
		bool playing;

		public bool isPlaying {
			get { return playing && (loop || Time.now - playedAt < duration); }
		}

		public MainModule main {
			get { return new MainModule(this); }
		}

		public EmissionModule emission {
			get { return new EmissionModule(this); }
		}

		public void Play() {
			playing = true;
			playedAt = Time.now;
		}

		public void Stop() {
			playing = false;
		}

		public void Clear() {
		}

		public struct MainModule {
			readonly ParticleSystem system;

			internal MainModule(ParticleSystem system) {
				this.system = system;
			}

			public MinMaxGradient startColor {
				get { return new MinMaxGradient(system.startColor); }
				set { system.startColor = value.color; }
			}

			public float duration {
				get { return system.duration; }
				set { system.duration = value; }
			}

			public bool loop {
				get { return system.loop; }
				set { system.loop = value; }
			}
		}

		public struct EmissionModule {
			readonly ParticleSystem system;

			internal EmissionModule(ParticleSystem system) {
				this.system = system;
			}

			public MinMaxCurve rateOverTime {
				get { return new MinMaxCurve(system.rateOverTime); }
				set { system.rateOverTime = value.constant; }
			}
		}

		public struct MinMaxGradient {
			public Color color;

			public MinMaxGradient(Color color) {
				this.color = color;
			}
		}

		public struct MinMaxCurve {
			public float constant;

			public MinMaxCurve(float constant) {
				this.constant = constant;
			}

			public static implicit operator MinMaxCurve(float constant) {
				return new MinMaxCurve(constant);
			}
		}
	}

	public struct Keyframe {
		public float time, value, inTangent, outTangent;

		public Keyframe(float time, float value, float inTangent = 0f, float outTangent = 0f) {
			this.time = time;
			this.value = value;
			this.inTangent = inTangent;
			this.outTangent = outTangent;
		}
	}

	/// <summary>
	/// Hermite interpolation between keys by their tangents; before the first key and after the last
	/// the end values hold.
	/// </summary>
	public class AnimationCurve {
		readonly Keyframe[] keys;

		public AnimationCurve(params Keyframe[] keys) {
			this.keys = keys.OrderBy(k => k.time).ToArray();
		}

		public float Evaluate(float time) {
			if (time <= keys[0].time) {
				return keys[0].value;
			}
			for (int i = 1; i < keys.Length; i++) {
				Keyframe a = keys[i - 1], b = keys[i];
				if (time <= b.time) {
					float span = b.time - a.time;
					float t = (time - a.time) / span;
					float t2 = t * t, t3 = t2 * t;
					return (2 * t3 - 3 * t2 + 1) * a.value + (t3 - 2 * t2 + t) * span * a.outTangent
						+ (-2 * t3 + 3 * t2) * b.value + (t3 - t2) * span * b.inTangent;
				}
			}
			return keys[keys.Length - 1].value;
		}
	}

	public class Animator : Behaviour {
		readonly Dictionary<string, object> parameters = new Dictionary<string, object>();

		public void SetInteger(string name, int value) {
			parameters[name] = value;
		}

		public int GetInteger(string name) {
			return parameters.TryGetValue(name, out object value) ? (int)value : 0;
		}

		public void SetBool(string name, bool value) {
			parameters[name] = value;
		}

		public bool GetBool(string name) {
			return parameters.TryGetValue(name, out object value) && (bool)value;
		}

		/// <summary>
		/// The empty body leaves the Animator's state unchanged, whereas Unity switches to the
		/// named state.
		/// </summary>
		public void Play(string stateName) {
		}
	}

	public class Sprite : Object {
	}

	public class CanvasGroup : Behaviour {
		public float alpha { get; set; } = 1f;
	}

	public class AudioClip : Object {
	}

	public class AudioSource : Behaviour {
		public AudioClip clip { get; set; }

		public float volume { get; set; } = 1f;

		public float pitch { get; set; } = 1f;

		public bool isPlaying { get; private set; }

		public void Play() {
			// isPlaying stays true until Stop is called, whereas in Unity a source that is not
			// looping stops playing when its clip ends.
			isPlaying = true;
		}

		public void Stop() {
			isPlaying = false;
		}
	}

	public class AudioLowPassFilter : Behaviour {
		public float cutoffFrequency { get; set; } = 5000f;
	}
}
