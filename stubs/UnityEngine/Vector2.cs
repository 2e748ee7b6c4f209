// Stand-in for UnityEngine.Vector2: a 2D vector with the engine's math.
using System;
using System.Globalization;

namespace UnityEngine
{
	/// <summary>Two-component vector.</summary>
	public struct Vector2 : IEquatable<Vector2>
	{
		public float x;
		public float y;

		public Vector2 (float x, float y) { this.x = x; this.y = y; }

		static public Vector2 zero { get { return new Vector2(0f, 0f); } }
		static public Vector2 one { get { return new Vector2(1f, 1f); } }
		static public Vector2 up { get { return new Vector2(0f, 1f); } }
		static public Vector2 down { get { return new Vector2(0f, -1f); } }
		static public Vector2 left { get { return new Vector2(-1f, 0f); } }
		static public Vector2 right { get { return new Vector2(1f, 0f); } }

		/// <summary>Component by index (0 x, 1 y).</summary>
		public float this[int i]
		{
			get { return i == 0 ? x : (i == 1 ? y : throw new IndexOutOfRangeException()); }
			set { if (i == 0) x = value; else if (i == 1) y = value; else throw new IndexOutOfRangeException(); }
		}

		/// <summary>Length of the vector.</summary>
		public float magnitude { get { return (float)Math.Sqrt(x * x + y * y); } }

		/// <summary>Squared length of the vector.</summary>
		public float sqrMagnitude { get { return x * x + y * y; } }

		/// <summary>Unit vector in the same direction, or zero when too short.</summary>
		public Vector2 normalized
		{
			get
			{
				float m = magnitude;
				return m > 1e-5f ? new Vector2(x / m, y / m) : zero;
			}
		}

		/// <summary>Makes this vector unit length.</summary>
		public void Normalize () { this = normalized; }

		/// <summary>Sets both components.</summary>
		public void Set (float nx, float ny) { x = nx; y = ny; }

		static public float Dot (Vector2 a, Vector2 b) { return a.x * b.x + a.y * b.y; }
		static public float Distance (Vector2 a, Vector2 b) { return (a - b).magnitude; }
		static public float SqrMagnitude (Vector2 v) { return v.sqrMagnitude; }
		static public Vector2 Scale (Vector2 a, Vector2 b) { return new Vector2(a.x * b.x, a.y * b.y); }
		static public Vector2 Min (Vector2 a, Vector2 b) { return new Vector2(Math.Min(a.x, b.x), Math.Min(a.y, b.y)); }
		static public Vector2 Max (Vector2 a, Vector2 b) { return new Vector2(Math.Max(a.x, b.x), Math.Max(a.y, b.y)); }
		static public Vector2 Lerp (Vector2 a, Vector2 b, float t) { t = Mathf.Clamp01(t); return new Vector2(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t); }

		/// <summary>Unsigned angle in degrees between two directions.</summary>
		static public float Angle (Vector2 from, Vector2 to)
		{
			float d = (float)Math.Sqrt(from.sqrMagnitude * to.sqrMagnitude);
			if (d < 1e-15f) return 0f;
			return (float)Math.Acos(Mathf.Clamp(Dot(from, to) / d, -1f, 1f)) * Mathf.Rad2Deg;
		}

		/// <summary>Moves a point toward a target by at most maxDelta.</summary>
		static public Vector2 MoveTowards (Vector2 current, Vector2 target, float maxDelta)
		{
			Vector2 d = target - current;
			float m = d.magnitude;
			// Gaps shorter than 1e-6 also snap to the target here, whereas Unity snaps only when
			// the gap is exactly zero or no longer than maxDelta.
			if (m <= maxDelta || m < 1e-6f) return target;
			return current + d / m * maxDelta;
		}

		/// <summary>Vector scaled down to at most maxLength.</summary>
		static public Vector2 ClampMagnitude (Vector2 v, float maxLength)
		{
			float sq = v.sqrMagnitude;
			return sq > maxLength * maxLength ? v * (maxLength / (float)Math.Sqrt(sq)) : v;
		}

		static public Vector2 operator + (Vector2 a, Vector2 b) { return new Vector2(a.x + b.x, a.y + b.y); }
		static public Vector2 operator - (Vector2 a, Vector2 b) { return new Vector2(a.x - b.x, a.y - b.y); }
		static public Vector2 operator - (Vector2 a) { return new Vector2(-a.x, -a.y); }
		static public Vector2 operator * (Vector2 a, Vector2 b) { return new Vector2(a.x * b.x, a.y * b.y); }
		static public Vector2 operator / (Vector2 a, Vector2 b) { return new Vector2(a.x / b.x, a.y / b.y); }
		static public Vector2 operator * (Vector2 a, float d) { return new Vector2(a.x * d, a.y * d); }
		static public Vector2 operator * (float d, Vector2 a) { return new Vector2(a.x * d, a.y * d); }
		static public Vector2 operator / (Vector2 a, float d) { return new Vector2(a.x / d, a.y / d); }
		static public bool operator == (Vector2 a, Vector2 b) { return (a - b).sqrMagnitude < 9.99999944E-11f; }
		static public bool operator != (Vector2 a, Vector2 b) { return !(a == b); }
		static public implicit operator Vector4 (Vector2 v) { return new Vector4(v.x, v.y, 0f, 0f); }
		static public implicit operator Vector2 (Vector4 v) { return new Vector2(v.x, v.y); }

		public bool Equals (Vector2 o) { return x.Equals(o.x) && y.Equals(o.y); }
		public override bool Equals (object o) { return o is Vector2 v && Equals(v); }
		public override int GetHashCode () { return x.GetHashCode() ^ (y.GetHashCode() << 2); }
		public override string ToString () { return "(" + x.ToString("F1", CultureInfo.InvariantCulture) + ", " + y.ToString("F1", CultureInfo.InvariantCulture) + ")"; }
		public string ToString (string format) { return "(" + x.ToString(format, CultureInfo.InvariantCulture) + ", " + y.ToString(format, CultureInfo.InvariantCulture) + ")"; }
	}
}
