// Stand-in for DOTween (DG.Tweening): tweens of transforms, text and materials with an Ease or an
// AnimationCurve and a delay, DOComplete, and DOVirtual.EasedValue. Tweens advance in the engine
// stand-in's frame, in scaled time, each from the value its target holds when it starts.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening {
	/// <summary>
	/// Only these twelve of DOTween's eases exist here; DOTween itself has more, such as InSine and
	/// InQuad.
	/// </summary>
	public enum Ease { Linear, InOutSine, OutQuad, OutCubic, InOutCubic, InCirc, OutCirc, InOutCirc, InBack, OutBack, OutElastic, OutBounce }

	public class Tween {
		internal readonly object target;
		readonly float duration;
		readonly Func<Action<float>> begin;
		Action<float> apply;
		float delay, elapsed;
		Ease ease = Ease.OutQuad;
		AnimationCurve curve;
		internal bool done;

		internal Tween(object target, float duration, Func<Action<float>> begin) {
			this.target = target;
			this.duration = duration;
			this.begin = begin;
			DOTween.tweens.Add(this);
		}

		public Tween SetEase(Ease ease) {
			this.ease = ease;
			curve = null;
			return this;
		}

		public Tween SetEase(AnimationCurve curve) {
			this.curve = curve;
			return this;
		}

		public Tween SetDelay(float delay) {
			this.delay = delay;
			return this;
		}

		internal void Update(float deltaTime) {
			elapsed += deltaTime;
			if (elapsed >= delay) {
				Goto(duration <= 0f ? 1f : Math.Min(1f, (elapsed - delay) / duration));
			}
		}

		internal void Goto(float progress) {
			if (apply == null) {
				apply = begin();
			}
			apply(curve != null ? curve.Evaluate(progress) : DOVirtual.EasedValue(0f, 1f, progress, ease));
			done = progress >= 1f;
		}
	}

	public static class DOTween {
		internal static readonly List<Tween> tweens = new List<Tween>();

		/// <summary>
		/// Called by the engine stand-in once a frame, after coroutines. Tweens of destroyed targets
		/// are dropped.
		/// </summary>
		public static void Step(float deltaTime) {
			foreach (Tween tween in tweens.ToArray()) {
				if (tween.target is UnityEngine.Object owner && !owner) {
					tween.done = true;
				} else if (!tween.done) {
					tween.Update(deltaTime);
				}
			}
			tweens.RemoveAll(t => t.done);
		}
	}

	public static class DOVirtual {
		public static float EasedValue(float from, float to, float lifetimePercentage, Ease easeType) {
			return from + (to - from) * Evaluate(easeType, lifetimePercentage);
		}

		static float Evaluate(Ease ease, float t) {
			const float back = 1.70158f;
			switch (ease) {
				case Ease.Linear:
					return t;
				case Ease.InOutSine:
					return -0.5f * ((float)Math.Cos(Math.PI * t) - 1f);
				case Ease.OutQuad:
					return -t * (t - 2f);
				case Ease.OutCubic:
					t -= 1f;
					return t * t * t + 1f;
				case Ease.InOutCubic:
					return t < 0.5f ? 4f * t * t * t : 1f + 4f * (t - 1f) * (t - 1f) * (t - 1f);
				case Ease.InCirc:
					return 1f - (float)Math.Sqrt(Math.Max(0f, 1f - t * t));
				case Ease.OutCirc:
					return (float)Math.Sqrt(Math.Max(0f, 1f - (t - 1f) * (t - 1f)));
				case Ease.InOutCirc:
					return t < 0.5f
						? 0.5f * (1f - (float)Math.Sqrt(Math.Max(0f, 1f - 4f * t * t)))
						: 0.5f * ((float)Math.Sqrt(Math.Max(0f, 1f - (2f * t - 2f) * (2f * t - 2f))) + 1f);
				case Ease.InBack:
					return t * t * ((back + 1f) * t - back);
				case Ease.OutBack:
					t -= 1f;
					return t * t * ((back + 1f) * t + back) + 1f;
				case Ease.OutElastic:
					if (t <= 0f || t >= 1f) {
						return t <= 0f ? 0f : 1f;
					}
					return (float)(Math.Pow(2, -10 * t) * Math.Sin((t - 0.075) * (2 * Math.PI) / 0.3) + 1);
				default:
					if (t < 1f / 2.75f) {
						return 7.5625f * t * t;
					} else if (t < 2f / 2.75f) {
						t -= 1.5f / 2.75f;
						return 7.5625f * t * t + 0.75f;
					} else if (t < 2.5f / 2.75f) {
						t -= 2.25f / 2.75f;
						return 7.5625f * t * t + 0.9375f;
					}
					t -= 2.625f / 2.75f;
					return 7.5625f * t * t + 0.984375f;
			}
		}
	}

	public static class ShortcutExtensions {
		public static Tween DOScale(this Transform target, Vector3 endValue, float duration) {
			return new Tween(target, duration, () => {
				Vector3 start = target.localScale;
				return t => target.localScale = start + (endValue - start) * t;
			});
		}

		public static Tween DOScale(this Transform target, float endValue, float duration) {
			return target.DOScale(Vector3.one * endValue, duration);
		}

		public static Tween DOScaleY(this Transform target, float endValue, float duration) {
			return To(target, () => target.localScale.y, y => target.localScale = new Vector3(target.localScale.x, y, target.localScale.z), endValue, duration);
		}

		public static Tween DOMoveY(this Transform target, float endValue, float duration) {
			return To(target, () => target.position.y, y => target.position = new Vector3(target.position.x, y, target.position.z), endValue, duration);
		}

		public static Tween DOLocalMoveY(this Transform target, float endValue, float duration) {
			return To(target, () => target.localPosition.y, y => target.localPosition = new Vector3(target.localPosition.x, y, target.localPosition.z), endValue, duration);
		}

		public static Tween DOLocalMove(this Transform target, Vector3 endValue, float duration) {
			return new Tween(target, duration, () => {
				Vector3 start = target.localPosition;
				return t => target.localPosition = start + (endValue - start) * t;
			});
		}

		public static Tween DOFade(this TMPro.TextMeshProUGUI target, float endValue, float duration) {
			return To(target, () => target.color.a, a => target.color = new Color(target.color.r, target.color.g, target.color.b, a), endValue, duration);
		}

		public static Tween DOFade(this Material target, float endValue, float duration) {
			return To(target, () => target.color.a, a => target.color = new Color(target.color.r, target.color.g, target.color.b, a), endValue, duration);
		}

		/// <summary>
		/// A tween of one value, from what getter reads when it starts.
		/// </summary>
		static Tween To(object target, Func<float> getter, Action<float> setter, float endValue, float duration) {
			return new Tween(target, duration, () => {
				float start = getter();
				return t => setter(start + (endValue - start) * t);
			});
		}

		/// <summary>
		/// Jumps every tween of this target to its end.
		/// </summary>
		public static int DOComplete(this Component target) {
			int count = 0;
			foreach (Tween tween in DOTween.tweens.ToArray()) {
				if (tween.target == (object)target && !tween.done) {
					tween.Goto(1f);
					count++;
				}
			}
			return count;
		}
	}
}
