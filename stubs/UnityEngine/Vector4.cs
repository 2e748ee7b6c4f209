// Stand-in for UnityEngine.Vector4: a four-component vector (shader parameters).
using System;
using System.Globalization;

namespace UnityEngine
{
	/// <summary>Four-component vector.</summary>
	public struct Vector4 : IEquatable<Vector4>
	{
		public float x;
		public float y;
		public float z;
		public float w;

		public Vector4 (float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
		public Vector4 (float x, float y, float z) { this.x = x; this.y = y; this.z = z; w = 0f; }

		static public Vector4 zero { get { return new Vector4(0f, 0f, 0f, 0f); } }
		static public Vector4 one { get { return new Vector4(1f, 1f, 1f, 1f); } }

		/// <summary>Component by index (0 x .. 3 w).</summary>
		public float this[int i]
		{
			get { switch (i) { case 0: return x; case 1: return y; case 2: return z; case 3: return w; } throw new IndexOutOfRangeException(); }
			set { switch (i) { case 0: x = value; break; case 1: y = value; break; case 2: z = value; break; case 3: w = value; break; default: throw new IndexOutOfRangeException(); } }
		}

		/// <summary>Length of the vector.</summary>
		public float magnitude { get { return (float)Math.Sqrt(sqrMagnitude); } }

		/// <summary>Squared length of the vector.</summary>
		public float sqrMagnitude { get { return x * x + y * y + z * z + w * w; } }

		static public float Dot (Vector4 a, Vector4 b) { return a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w; }
		static public Vector4 Lerp (Vector4 a, Vector4 b, float t) { t = Mathf.Clamp01(t); return a + (b - a) * t; }

		static public Vector4 operator + (Vector4 a, Vector4 b) { return new Vector4(a.x + b.x, a.y + b.y, a.z + b.z, a.w + b.w); }
		static public Vector4 operator - (Vector4 a, Vector4 b) { return new Vector4(a.x - b.x, a.y - b.y, a.z - b.z, a.w - b.w); }
		static public Vector4 operator - (Vector4 a) { return new Vector4(-a.x, -a.y, -a.z, -a.w); }
		static public Vector4 operator * (Vector4 a, float d) { return new Vector4(a.x * d, a.y * d, a.z * d, a.w * d); }
		static public Vector4 operator * (float d, Vector4 a) { return a * d; }
		static public Vector4 operator / (Vector4 a, float d) { return new Vector4(a.x / d, a.y / d, a.z / d, a.w / d); }
		static public bool operator == (Vector4 a, Vector4 b) { return (a - b).sqrMagnitude < 9.99999944E-11f; }
		static public bool operator != (Vector4 a, Vector4 b) { return !(a == b); }
		/// <summary>
		/// Unlike Unity, which also converts implicitly between Vector4 and Vector2, this stub
		/// converts only to and from Vector3.
		/// </summary>
		static public implicit operator Vector4 (Vector3 v) { return new Vector4(v.x, v.y, v.z, 0f); }
		static public implicit operator Vector3 (Vector4 v) { return new Vector3(v.x, v.y, v.z); }

		public bool Equals (Vector4 o) { return x.Equals(o.x) && y.Equals(o.y) && z.Equals(o.z) && w.Equals(o.w); }
		public override bool Equals (object o) { return o is Vector4 v && Equals(v); }
		public override int GetHashCode () { return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2) ^ (w.GetHashCode() >> 1); }
		public override string ToString () { return "(" + x.ToString("F1", CultureInfo.InvariantCulture) + ", " + y.ToString("F1", CultureInfo.InvariantCulture) + ", " + z.ToString("F1", CultureInfo.InvariantCulture) + ", " + w.ToString("F1", CultureInfo.InvariantCulture) + ")"; }
	}
}
