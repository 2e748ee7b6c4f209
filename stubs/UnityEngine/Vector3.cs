// Stand-in for UnityEngine.Vector3: a 3D vector with the engine's math.
using System;
using System.Globalization;

namespace UnityEngine
{
	/// <summary>Three-component vector.</summary>
	public struct Vector3 : IEquatable<Vector3>
	{
		public float x;
		public float y;
		public float z;

		public Vector3 (float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public Vector3 (float x, float y) { this.x = x; this.y = y; z = 0f; }

		static public Vector3 zero { get { return new Vector3(0f, 0f, 0f); } }
		static public Vector3 one { get { return new Vector3(1f, 1f, 1f); } }
		static public Vector3 up { get { return new Vector3(0f, 1f, 0f); } }
		static public Vector3 down { get { return new Vector3(0f, -1f, 0f); } }
		static public Vector3 left { get { return new Vector3(-1f, 0f, 0f); } }
		static public Vector3 right { get { return new Vector3(1f, 0f, 0f); } }
		static public Vector3 forward { get { return new Vector3(0f, 0f, 1f); } }
		static public Vector3 back { get { return new Vector3(0f, 0f, -1f); } }

		/// <summary>Component by index (0 x, 1 y, 2 z).</summary>
		public float this[int i]
		{
			get { return i == 0 ? x : (i == 1 ? y : (i == 2 ? z : throw new IndexOutOfRangeException())); }
			set { if (i == 0) x = value; else if (i == 1) y = value; else if (i == 2) z = value; else throw new IndexOutOfRangeException(); }
		}

		/// <summary>Length of the vector.</summary>
		public float magnitude { get { return (float)Math.Sqrt(x * x + y * y + z * z); } }

		/// <summary>Squared length of the vector.</summary>
		public float sqrMagnitude { get { return x * x + y * y + z * z; } }

		/// <summary>Unit vector in the same direction, or zero when too short.</summary>
		public Vector3 normalized { get { return Normalize(this); } }

		/// <summary>Makes this vector unit length (zero when too short).</summary>
		public void Normalize () { this = Normalize(this); }

		/// <summary>Sets all components.</summary>
		public void Set (float nx, float ny, float nz) { x = nx; y = ny; z = nz; }

		/// <summary>Multiplies component-wise by another vector.</summary>
		public void Scale (Vector3 s) { x *= s.x; y *= s.y; z *= s.z; }

		static public Vector3 Normalize (Vector3 v)
		{
			float m = v.magnitude;
			return m > 1e-5f ? v / m : zero;
		}

		static public float Magnitude (Vector3 v) { return v.magnitude; }
		static public float SqrMagnitude (Vector3 v) { return v.sqrMagnitude; }
		static public float Dot (Vector3 a, Vector3 b) { return a.x * b.x + a.y * b.y + a.z * b.z; }
		static public Vector3 Cross (Vector3 a, Vector3 b) { return new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x); }
		static public float Distance (Vector3 a, Vector3 b) { return (a - b).magnitude; }
		static public Vector3 Scale (Vector3 a, Vector3 b) { return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z); }
		static public Vector3 Min (Vector3 a, Vector3 b) { return new Vector3(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z)); }
		static public Vector3 Max (Vector3 a, Vector3 b) { return new Vector3(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z)); }

		/// <summary>Linear interpolation, t clamped to 0..1.</summary>
		static public Vector3 Lerp (Vector3 a, Vector3 b, float t) { return LerpUnclamped(a, b, Mathf.Clamp01(t)); }
		static public Vector3 LerpUnclamped (Vector3 a, Vector3 b, float t) { return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t); }

		/// <summary>Angle in degrees between two directions.</summary>
		static public float Angle (Vector3 from, Vector3 to)
		{
			float d = (float)Math.Sqrt(from.sqrMagnitude * to.sqrMagnitude);
			if (d < 1e-15f) return 0f;
			return (float)Math.Acos(Mathf.Clamp(Dot(from, to) / d, -1f, 1f)) * Mathf.Rad2Deg;
		}

		/// <summary>Signed angle around an axis.</summary>
		static public float SignedAngle (Vector3 from, Vector3 to, Vector3 axis)
		{
			float a = Angle(from, to);
			return Dot(axis, Cross(from, to)) < 0f ? -a : a;
		}

		/// <summary>Spherical interpolation of directions, interpolating lengths linearly.</summary>
		static public Vector3 Slerp (Vector3 a, Vector3 b, float t)
		{
			t = Mathf.Clamp01(t);
			float ma = a.magnitude, mb = b.magnitude;
			if (ma < 1e-6f || mb < 1e-6f) return LerpUnclamped(a, b, t);
			Vector3 na = a / ma, nb = b / mb;
			float dot = Mathf.Clamp(Dot(na, nb), -1f, 1f);
			float len = ma + (mb - ma) * t;
			if (dot > 0.9995f) return Normalize(LerpUnclamped(na, nb, t)) * len;
			float omega = (float)Math.Acos(dot);
			Vector3 axis;
			if (dot < -0.9995f)
			{
				axis = Cross(na, Math.Abs(na.x) < 0.9f ? right : up).normalized;
				return (Quaternion.AngleAxis(180f * t, axis) * na) * len;
			}
			axis = Cross(na, nb).normalized;
			return (Quaternion.AngleAxis(omega * t * Mathf.Rad2Deg, axis) * na) * len;
		}

		/// <summary>Moves a point toward a target by at most maxDelta.</summary>
		static public Vector3 MoveTowards (Vector3 current, Vector3 target, float maxDelta)
		{
			Vector3 d = target - current;
			float m = d.magnitude;
			// Gaps shorter than 1e-6 also snap to the target here, whereas Unity snaps only when
			// the gap is exactly zero or no longer than maxDelta.
			if (m <= maxDelta || m < 1e-6f) return target;
			return current + d / m * maxDelta;
		}

		/// <summary>Rotates a direction toward a target by at most maxRadians, its length by at most maxMagnitudeDelta.</summary>
		static public Vector3 RotateTowards (Vector3 current, Vector3 target, float maxRadians, float maxMagnitudeDelta)
		{
			float mc = current.magnitude, mt = target.magnitude;
			float len = Mathf.MoveTowards(mc, mt, maxMagnitudeDelta);
			if (mc < 1e-6f || mt < 1e-6f) return MoveTowards(current, target, maxMagnitudeDelta);
			float angle = Angle(current, target) * Mathf.Deg2Rad;
			if (angle < 1e-6f) return target / mt * len;
			float t = Math.Min(1f, maxRadians / angle);
			return Slerp(current / mc, target / mt, t).normalized * len;
		}

		/// <summary>Vector scaled down to at most maxLength.</summary>
		static public Vector3 ClampMagnitude (Vector3 v, float maxLength)
		{
			float sq = v.sqrMagnitude;
			return sq > maxLength * maxLength ? v * (maxLength / (float)Math.Sqrt(sq)) : v;
		}

		/// <summary>Projection of v onto a direction.</summary>
		static public Vector3 Project (Vector3 v, Vector3 onNormal)
		{
			float sq = onNormal.sqrMagnitude;
			// Normals with squared length below 1e-15 give zero here, whereas Unity tests against
			// the far smaller Mathf.Epsilon, so much shorter normals still project there.
			return sq < 1e-15f ? zero : onNormal * (Dot(v, onNormal) / sq);
		}

		/// <summary>Projection of v onto the plane with the given normal.</summary>
		static public Vector3 ProjectOnPlane (Vector3 v, Vector3 planeNormal) { return v - Project(v, planeNormal); }

		/// <summary>Reflection of a direction off the plane with the given normal.</summary>
		static public Vector3 Reflect (Vector3 dir, Vector3 normal) { return dir - 2f * Dot(dir, normal) * normal; }

		/// <summary>Critically damped spring toward a target.</summary>
		static public Vector3 SmoothDamp (Vector3 current, Vector3 target, ref Vector3 velocity, float smoothTime, float maxSpeed = float.PositiveInfinity, float deltaTime = -1f)
		{
			if (deltaTime < 0f) deltaTime = Time.deltaTime;
			float vx = velocity.x, vy = velocity.y, vz = velocity.z;
			// Each axis is damped on its own, so maxSpeed caps every component separately and the
			// combined change can reach about 1.73 times the cap, whereas Unity's
			// Vector3.SmoothDamp clamps the change by its vector length.
			Vector3 r = new Vector3(
				Mathf.SmoothDamp(current.x, target.x, ref vx, smoothTime, maxSpeed, deltaTime),
				Mathf.SmoothDamp(current.y, target.y, ref vy, smoothTime, maxSpeed, deltaTime),
				Mathf.SmoothDamp(current.z, target.z, ref vz, smoothTime, maxSpeed, deltaTime));
			velocity = new Vector3(vx, vy, vz);
			return r;
		}

		static public Vector3 operator + (Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
		static public Vector3 operator - (Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
		static public Vector3 operator - (Vector3 a) { return new Vector3(-a.x, -a.y, -a.z); }
		static public Vector3 operator * (Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
		static public Vector3 operator * (float d, Vector3 a) { return new Vector3(a.x * d, a.y * d, a.z * d); }
		static public Vector3 operator / (Vector3 a, float d) { return new Vector3(a.x / d, a.y / d, a.z / d); }

		/// <summary>Approximate equality, as the engine does.</summary>
		static public bool operator == (Vector3 a, Vector3 b) { return (a - b).sqrMagnitude < 9.99999944E-11f; }
		static public bool operator != (Vector3 a, Vector3 b) { return !(a == b); }

		static public implicit operator Vector2 (Vector3 v) { return new Vector2(v.x, v.y); }
		static public implicit operator Vector3 (Vector2 v) { return new Vector3(v.x, v.y, 0f); }

		public bool Equals (Vector3 o) { return x.Equals(o.x) && y.Equals(o.y) && z.Equals(o.z); }
		public override bool Equals (object o) { return o is Vector3 v && Equals(v); }
		public override int GetHashCode () { return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2); }
		public override string ToString () { return "(" + x.ToString("F1", CultureInfo.InvariantCulture) + ", " + y.ToString("F1", CultureInfo.InvariantCulture) + ", " + z.ToString("F1", CultureInfo.InvariantCulture) + ")"; }
		public string ToString (string format) { return "(" + x.ToString(format, CultureInfo.InvariantCulture) + ", " + y.ToString(format, CultureInfo.InvariantCulture) + ", " + z.ToString(format, CultureInfo.InvariantCulture) + ")"; }
	}
}
