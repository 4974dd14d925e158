// Stand-in for the Unity engine's maths types: Mathf, Vector2, Vector3, Quaternion and Color, as
// Unity documents them (RoundToInt rounds halves to even, Sign(0) is 1, Lerp clamps t).
using System;

namespace UnityEngine {
	public static class Mathf {
		public const float PI = (float)Math.PI;
		public const float Rad2Deg = 180f / PI;

		public static int Abs(int value) {
			return Math.Abs(value);
		}

		public static int Max(int a, int b) {
			return Math.Max(a, b);
		}

		public static float Max(float a, float b) {
			return Math.Max(a, b);
		}

		/// <summary>
		/// An empty array throws here when values[0] is read, whereas Unity's Mathf.Max returns 0
		/// for no values.
		/// </summary>
		public static float Max(params float[] values) {
			float max = values[0];
			foreach (float value in values) {
				max = Math.Max(max, value);
			}
			return max;
		}

		public static int Min(int a, int b) {
			return Math.Min(a, b);
		}

		public static int Clamp(int value, int min, int max) {
			return value < min ? min : value > max ? max : value;
		}

		public static float Clamp(float value, float min, float max) {
			return value < min ? min : value > max ? max : value;
		}

		public static float Clamp01(float value) {
			return Clamp(value, 0f, 1f);
		}

		public static float Lerp(float a, float b, float t) {
			return a + (b - a) * Clamp01(t);
		}

		/// <summary>
		/// Takes the short way round, treating a and b as degrees.
		/// </summary>
		public static float LerpAngle(float a, float b, float t) {
			float delta = Repeat(b - a, 360f);
			if (delta > 180f) {
				delta -= 360f;
			}
			return a + delta * Clamp01(t);
		}

		public static float Repeat(float t, float length) {
			return Clamp(t - Floor(t / length) * length, 0f, length);
		}

		public static float Pow(float f, float p) {
			return (float)Math.Pow(f, p);
		}

		public static float Exp(float power) {
			return (float)Math.Exp(power);
		}

		public static float Sin(float f) {
			return (float)Math.Sin(f);
		}

		public static float Atan2(float y, float x) {
			return (float)Math.Atan2(y, x);
		}

		public static float Sign(float f) {
			return f >= 0f ? 1f : -1f;
		}

		public static float Floor(float f) {
			return (float)Math.Floor(f);
		}

		public static int FloorToInt(float f) {
			return (int)Math.Floor(f);
		}

		public static int CeilToInt(float f) {
			return (int)Math.Ceiling(f);
		}

		public static int RoundToInt(float f) {
			return (int)Math.Round(f, MidpointRounding.ToEven);
		}

		static readonly int[] permutation = BuildPermutation();

		static int[] BuildPermutation() {
			System.Random generator = new System.Random(0);
			int[] p = new int[512];
			for (int i = 0; i < 256; i++) {
				p[i] = i;
			}
			for (int i = 255; i > 0; i--) {
				int j = generator.Next(i + 1);
				(p[i], p[j]) = (p[j], p[i]);
			}
			Array.Copy(p, 0, p, 256, 256);
			return p;
		}

		/// <summary>
		/// Gradient noise over the plane, 0 to 1, smooth and repeatable.
		/// </summary>
		public static float PerlinNoise(float x, float y) {
			int xi = FloorToInt(x) & 255;
			int yi = FloorToInt(y) & 255;
			float xf = x - Floor(x);
			float yf = y - Floor(y);
			float u = xf * xf * xf * (xf * (xf * 6 - 15) + 10);
			float v = yf * yf * yf * (yf * (yf * 6 - 15) + 10);
			int aa = permutation[permutation[xi] + yi];
			int ab = permutation[permutation[xi] + yi + 1];
			int ba = permutation[permutation[xi + 1] + yi];
			int bb = permutation[permutation[xi + 1] + yi + 1];
			float bottom = LerpUnclamped(Gradient(aa, xf, yf), Gradient(ba, xf - 1, yf), u);
			float top = LerpUnclamped(Gradient(ab, xf, yf - 1), Gradient(bb, xf - 1, yf - 1), u);
			// The stub clamps its result to 0..1, while Unity documents that its PerlinNoise may
			// return values slightly below 0 or above 1.
			return Clamp01((LerpUnclamped(bottom, top, v) + 1f) * 0.5f);
		}

		static float Gradient(int hash, float x, float y) {
			return ((hash & 1) == 0 ? x : -x) + ((hash & 2) == 0 ? y : -y);
		}

		static float LerpUnclamped(float a, float b, float t) {
			return a + (b - a) * t;
		}
	}

	public struct Vector2 {
		public float x, y;

		public Vector2(float x, float y) {
			this.x = x;
			this.y = y;
		}

		public static Vector2 zero {
			get { return new Vector2(0, 0); }
		}

		public static Vector2 one {
			get { return new Vector2(1, 1); }
		}

		public float magnitude {
			get { return (float)Math.Sqrt(x * x + y * y); }
		}

		public static Vector2 operator +(Vector2 a, Vector2 b) {
			return new Vector2(a.x + b.x, a.y + b.y);
		}

		public static Vector2 operator -(Vector2 a, Vector2 b) {
			return new Vector2(a.x - b.x, a.y - b.y);
		}

		public static Vector2 operator *(Vector2 a, float d) {
			return new Vector2(a.x * d, a.y * d);
		}

		public static Vector2 operator *(float d, Vector2 a) {
			return a * d;
		}

		public static implicit operator Vector2(Vector3 v) {
			return new Vector2(v.x, v.y);
		}

		public static implicit operator Vector3(Vector2 v) {
			return new Vector3(v.x, v.y, 0);
		}
	}

	public struct Vector3 {
		public float x, y, z;

		public Vector3(float x, float y, float z) {
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static Vector3 zero {
			get { return new Vector3(0, 0, 0); }
		}

		public static Vector3 one {
			get { return new Vector3(1, 1, 1); }
		}

		public static Vector3 up {
			get { return new Vector3(0, 1, 0); }
		}

		public static Vector3 operator +(Vector3 a, Vector3 b) {
			return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		}

		public static Vector3 operator -(Vector3 a, Vector3 b) {
			return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		}

		public static Vector3 operator *(Vector3 a, float d) {
			return new Vector3(a.x * d, a.y * d, a.z * d);
		}

		public static Vector3 operator *(float d, Vector3 a) {
			return a * d;
		}
	}

	public struct Quaternion {
		public float x, y, z, w;

		public Quaternion(float x, float y, float z, float w) {
			this.x = x;
			this.y = y;
			this.z = z;
			this.w = w;
		}

		public static Quaternion identity {
			get { return new Quaternion(0, 0, 0, 1); }
		}

		/// <summary>
		/// Degrees, applied in Unity's order: z, then x, then y.
		/// </summary>
		public static Quaternion Euler(float x, float y, float z) {
			float hx = x * Mathf.PI / 360f, hy = y * Mathf.PI / 360f, hz = z * Mathf.PI / 360f;
			float cx = (float)Math.Cos(hx), sx = (float)Math.Sin(hx);
			float cy = (float)Math.Cos(hy), sy = (float)Math.Sin(hy);
			float cz = (float)Math.Cos(hz), sz = (float)Math.Sin(hz);
			return new Quaternion(
				cy * sx * cz + sy * cx * sz,
				sy * cx * cz - cy * sx * sz,
				cy * cx * sz - sy * sx * cz,
				cy * cx * cz + sy * sx * sz);
		}

		public static Quaternion Slerp(Quaternion a, Quaternion b, float t) {
			t = Mathf.Clamp01(t);
			float dot = a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
			if (dot < 0) {
				b = new Quaternion(-b.x, -b.y, -b.z, -b.w);
				dot = -dot;
			}
			float wa = 1 - t, wb = t;
			if (dot < 0.9995f) {
				float angle = (float)Math.Acos(dot);
				float sin = (float)Math.Sin(angle);
				wa = (float)Math.Sin(wa * angle) / sin;
				wb = (float)Math.Sin(wb * angle) / sin;
			}
			Quaternion q = new Quaternion(wa * a.x + wb * b.x, wa * a.y + wb * b.y, wa * a.z + wb * b.z, wa * a.w + wb * b.w);
			float length = (float)Math.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
			return new Quaternion(q.x / length, q.y / length, q.z / length, q.w / length);
		}
	}

	public struct Color {
		public float r, g, b, a;

		public Color(float r, float g, float b, float a = 1f) {
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}

		public static Color black {
			get { return new Color(0, 0, 0); }
		}

		public static Color white {
			get { return new Color(1, 1, 1); }
		}

		public static Color cyan {
			get { return new Color(0, 1, 1); }
		}

		public static Color Lerp(Color a, Color b, float t) {
			t = Mathf.Clamp01(t);
			return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
		}
	}
}
