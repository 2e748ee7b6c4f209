// Stand-in for UnityEngine.Mathf: float math helpers.
using System;

namespace UnityEngine
{
	/// <summary>Float math helpers.</summary>
	public struct Mathf
	{
		public const float PI = (float)Math.PI;
		public const float Infinity = float.PositiveInfinity;
		public const float NegativeInfinity = float.NegativeInfinity;
		public const float Deg2Rad = (float)Math.PI / 180f;
		public const float Rad2Deg = 180f / (float)Math.PI;
		static public readonly float Epsilon = float.Epsilon;

		static public float Sin (float f) { return (float)Math.Sin(f); }
		static public float Cos (float f) { return (float)Math.Cos(f); }
		static public float Tan (float f) { return (float)Math.Tan(f); }
		static public float Asin (float f) { return (float)Math.Asin(f); }
		static public float Acos (float f) { return (float)Math.Acos(f); }
		static public float Atan (float f) { return (float)Math.Atan(f); }
		static public float Atan2 (float y, float x) { return (float)Math.Atan2(y, x); }
		static public float Sqrt (float f) { return (float)Math.Sqrt(f); }
		static public float Abs (float f) { return Math.Abs(f); }
		static public int Abs (int v) { return Math.Abs(v); }
		static public float Min (float a, float b) { return a < b ? a : b; }
		static public int Min (int a, int b) { return a < b ? a : b; }
		static public float Max (float a, float b) { return a > b ? a : b; }
		static public int Max (int a, int b) { return a > b ? a : b; }

		static public float Min (params float[] v)
		{
			if (v.Length == 0) return 0f;
			float m = v[0];
			for (int i = 1; i < v.Length; ++i) if (v[i] < m) m = v[i];
			return m;
		}

		static public float Max (params float[] v)
		{
			if (v.Length == 0) return 0f;
			float m = v[0];
			for (int i = 1; i < v.Length; ++i) if (v[i] > m) m = v[i];
			return m;
		}

		static public float Pow (float f, float p) { return (float)Math.Pow(f, p); }
		static public float Exp (float p) { return (float)Math.Exp(p); }
		static public float Log (float f) { return (float)Math.Log(f); }
		static public float Log (float f, float b) { return (float)Math.Log(f, b); }
		static public float Log10 (float f) { return (float)Math.Log10(f); }
		static public float Ceil (float f) { return (float)Math.Ceiling(f); }
		static public float Floor (float f) { return (float)Math.Floor(f); }
		static public float Round (float f) { return (float)Math.Round(f); }
		static public int CeilToInt (float f) { return (int)Math.Ceiling(f); }
		static public int FloorToInt (float f) { return (int)Math.Floor(f); }

		/// <summary>Nearest int; halves go to the even number, as the engine does.</summary>
		static public int RoundToInt (float f) { return (int)Math.Round(f); }

		/// <summary>1 for zero or positive, -1 for negative.</summary>
		static public float Sign (float f) { return f >= 0f ? 1f : -1f; }

		static public float Clamp (float v, float min, float max) { return v < min ? min : (v > max ? max : v); }
		static public int Clamp (int v, int min, int max) { return v < min ? min : (v > max ? max : v); }
		static public float Clamp01 (float v) { return v < 0f ? 0f : (v > 1f ? 1f : v); }

		/// <summary>Linear interpolation, t clamped to 0..1.</summary>
		static public float Lerp (float a, float b, float t) { return a + (b - a) * Clamp01(t); }
		static public float LerpUnclamped (float a, float b, float t) { return a + (b - a) * t; }

		/// <summary>Where value lies between a and b, clamped to 0..1.</summary>
		static public float InverseLerp (float a, float b, float value) { return a != b ? Clamp01((value - a) / (b - a)) : 0f; }

		/// <summary>Interpolation of angles in degrees along the shortest way.</summary>
		static public float LerpAngle (float a, float b, float t)
		{
			float d = Repeat(b - a, 360f);
			if (d > 180f) d -= 360f;
			return a + d * Clamp01(t);
		}

		/// <summary>Moves current toward target by at most maxDelta.</summary>
		static public float MoveTowards (float current, float target, float maxDelta)
		{
			if (Math.Abs(target - current) <= maxDelta) return target;
			return current + Sign(target - current) * maxDelta;
		}

		/// <summary>Moves an angle toward a target angle by at most maxDelta degrees.</summary>
		static public float MoveTowardsAngle (float current, float target, float maxDelta)
		{
			float d = DeltaAngle(current, target);
			if (-maxDelta < d && d < maxDelta) return target;
			return MoveTowards(current, current + d, maxDelta);
		}

		/// <summary>Shortest difference between two angles in degrees (-180..180).</summary>
		static public float DeltaAngle (float current, float target)
		{
			float d = Repeat(target - current, 360f);
			if (d > 180f) d -= 360f;
			return d;
		}

		/// <summary>Smooth Hermite step between from and to.</summary>
		static public float SmoothStep (float from, float to, float t)
		{
			t = Clamp01(t);
			t = -2f * t * t * t + 3f * t * t;
			return to * t + from * (1f - t);
		}

		/// <summary>Critically damped spring toward a target.</summary>
		static public float SmoothDamp (float current, float target, ref float currentVelocity, float smoothTime, float maxSpeed, float deltaTime)
		{
			smoothTime = Math.Max(0.0001f, smoothTime);
			float omega = 2f / smoothTime;
			float x = omega * deltaTime;
			float exp = 1f / (1f + x + 0.48f * x * x + 0.235f * x * x * x);
			float change = current - target;
			float orig = target;
			float maxChange = maxSpeed * smoothTime;
			change = Clamp(change, -maxChange, maxChange);
			target = current - change;
			float temp = (currentVelocity + omega * change) * deltaTime;
			currentVelocity = (currentVelocity - omega * temp) * exp;
			float result = target + (change + temp) * exp;
			if (orig - current > 0f == result > orig)
			{
				result = orig;
				currentVelocity = (result - orig) / deltaTime;
			}
			return result;
		}

		static public float SmoothDamp (float current, float target, ref float currentVelocity, float smoothTime, float maxSpeed)
		{
			return SmoothDamp(current, target, ref currentVelocity, smoothTime, maxSpeed, Time.deltaTime);
		}

		static public float SmoothDamp (float current, float target, ref float currentVelocity, float smoothTime)
		{
			return SmoothDamp(current, target, ref currentVelocity, smoothTime, float.PositiveInfinity, Time.deltaTime);
		}

		/// <summary>SmoothDamp for angles in degrees.</summary>
		static public float SmoothDampAngle (float current, float target, ref float currentVelocity, float smoothTime)
		{
			target = current + DeltaAngle(current, target);
			return SmoothDamp(current, target, ref currentVelocity, smoothTime);
		}

		/// <summary>t wrapped into 0..length.</summary>
		static public float Repeat (float t, float length) { return Clamp(t - (float)Math.Floor(t / length) * length, 0f, length); }

		/// <summary>t bouncing between 0 and length.</summary>
		static public float PingPong (float t, float length)
		{
			t = Repeat(t, length * 2f);
			return length - Math.Abs(t - length);
		}

		/// <summary>Whether two floats are equal within a small tolerance.</summary>
		static public bool Approximately (float a, float b)
		{
			return Math.Abs(b - a) < Math.Max(1E-06f * Math.Max(Math.Abs(a), Math.Abs(b)), float.Epsilon * 8f);
		}

		/// <summary>Smooth 2D gradient noise in 0..1 (deterministic).</summary>
		static public float PerlinNoise (float x, float y)
		{
			// Gradients are picked by hashing the cell corners rather than by Unity's own noise
			// table, so the same inputs need not give the values Unity returns.
			int xi = (int)Math.Floor(x), yi = (int)Math.Floor(y);
			float xf = x - xi, yf = y - yi;
			float u = Fade(xf), v = Fade(yf);
			float n00 = Grad(Hash(xi, yi), xf, yf);
			float n10 = Grad(Hash(xi + 1, yi), xf - 1f, yf);
			float n01 = Grad(Hash(xi, yi + 1), xf, yf - 1f);
			float n11 = Grad(Hash(xi + 1, yi + 1), xf - 1f, yf - 1f);
			float nx0 = n00 + (n10 - n00) * u;
			float nx1 = n01 + (n11 - n01) * u;
			// The result is clamped to 0..1 here, whereas Unity's noise can land slightly below 0
			// or above 1.
			return Clamp01((nx0 + (nx1 - nx0) * v) * 0.5f + 0.5f);
		}

		static float Fade (float t) { return t * t * t * (t * (t * 6f - 15f) + 10f); }

		static int Hash (int x, int y)
		{
			unchecked
			{
				uint h = (uint)x * 0x27d4eb2du ^ (uint)y * 0x165667b1u;
				h ^= h >> 15;
				h *= 0x85ebca6bu;
				h ^= h >> 13;
				return (int)(h & 7u);
			}
		}

		static float Grad (int h, float x, float y)
		{
			switch (h)
			{
				case 0: return x + y;
				case 1: return -x + y;
				case 2: return x - y;
				case 3: return -x - y;
				case 4: return x;
				case 5: return -x;
				case 6: return y;
				default: return -y;
			}
		}
	}
}
