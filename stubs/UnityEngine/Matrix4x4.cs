// Stand-in for UnityEngine.Matrix4x4: a column-vector 4x4 matrix (transforms, projections).
using System;

namespace UnityEngine
{
	/// <summary>4x4 matrix; mRC is row R, column C; points are column vectors.</summary>
	public struct Matrix4x4
	{
		public float m00, m10, m20, m30;
		public float m01, m11, m21, m31;
		public float m02, m12, m22, m32;
		public float m03, m13, m23, m33;

		/// <summary>Element at row, column.</summary>
		public float this[int row, int col]
		{
			get { return this[row + col * 4]; }
			set { this[row + col * 4] = value; }
		}

		/// <summary>Element by column-major index.</summary>
		public float this[int i]
		{
			get
			{
				switch (i)
				{
					case 0: return m00; case 1: return m10; case 2: return m20; case 3: return m30;
					case 4: return m01; case 5: return m11; case 6: return m21; case 7: return m31;
					case 8: return m02; case 9: return m12; case 10: return m22; case 11: return m32;
					case 12: return m03; case 13: return m13; case 14: return m23; case 15: return m33;
				}
				throw new IndexOutOfRangeException();
			}
			set
			{
				switch (i)
				{
					case 0: m00 = value; break; case 1: m10 = value; break; case 2: m20 = value; break; case 3: m30 = value; break;
					case 4: m01 = value; break; case 5: m11 = value; break; case 6: m21 = value; break; case 7: m31 = value; break;
					case 8: m02 = value; break; case 9: m12 = value; break; case 10: m22 = value; break; case 11: m32 = value; break;
					case 12: m03 = value; break; case 13: m13 = value; break; case 14: m23 = value; break; case 15: m33 = value; break;
					default: throw new IndexOutOfRangeException();
				}
			}
		}

		static public Matrix4x4 zero { get { return new Matrix4x4(); } }

		static public Matrix4x4 identity
		{
			get
			{
				Matrix4x4 m = new Matrix4x4();
				m.m00 = m.m11 = m.m22 = m.m33 = 1f;
				return m;
			}
		}

		/// <summary>Column i as a vector.</summary>
		public Vector4 GetColumn (int i) { return new Vector4(this[0, i], this[1, i], this[2, i], this[3, i]); }
		public void SetColumn (int i, Vector4 v) { this[0, i] = v.x; this[1, i] = v.y; this[2, i] = v.z; this[3, i] = v.w; }

		/// <summary>Translation, then rotation, then scale matrix (applied scale first).</summary>
		static public Matrix4x4 TRS (Vector3 pos, Quaternion q, Vector3 s)
		{
			Vector3 r = q * new Vector3(s.x, 0f, 0f);
			Vector3 u = q * new Vector3(0f, s.y, 0f);
			Vector3 f = q * new Vector3(0f, 0f, s.z);
			Matrix4x4 m = new Matrix4x4();
			m.SetColumn(0, new Vector4(r.x, r.y, r.z, 0f));
			m.SetColumn(1, new Vector4(u.x, u.y, u.z, 0f));
			m.SetColumn(2, new Vector4(f.x, f.y, f.z, 0f));
			m.SetColumn(3, new Vector4(pos.x, pos.y, pos.z, 1f));
			return m;
		}

		/// <summary>Inverse matrix (zero when singular).</summary>
		public Matrix4x4 inverse
		{
			get
			{
				float[,] a = new float[4, 8];
				for (int r = 0; r < 4; ++r)
				{
					for (int c = 0; c < 4; ++c) a[r, c] = this[r, c];
					a[r, 4 + r] = 1f;
				}
				for (int c = 0; c < 4; ++c)
				{
					int p = c;
					for (int r = c + 1; r < 4; ++r) if (Math.Abs(a[r, c]) > Math.Abs(a[p, c])) p = r;
					if (Math.Abs(a[p, c]) < 1e-12f) return zero;
					if (p != c) for (int k = 0; k < 8; ++k) { float t = a[c, k]; a[c, k] = a[p, k]; a[p, k] = t; }
					float d = a[c, c];
					for (int k = 0; k < 8; ++k) a[c, k] /= d;
					for (int r = 0; r < 4; ++r)
					{
						if (r == c) continue;
						float f = a[r, c];
						if (f != 0f) for (int k = 0; k < 8; ++k) a[r, k] -= f * a[c, k];
					}
				}
				Matrix4x4 m = new Matrix4x4();
				for (int r = 0; r < 4; ++r) for (int c = 0; c < 4; ++c) m[r, c] = a[r, 4 + c];
				return m;
			}
		}

		/// <summary>Transforms a point with the perspective divide.</summary>
		public Vector3 MultiplyPoint (Vector3 p)
		{
			Vector4 v = this * new Vector4(p.x, p.y, p.z, 1f);
			// When w is zero, this stub leaves x, y and z undivided, unlike Unity, which divides
			// by w regardless and so gives infinities or NaN.
			float w = v.w != 0f ? 1f / v.w : 1f;
			return new Vector3(v.x * w, v.y * w, v.z * w);
		}

		/// <summary>Transforms a point by the affine part only.</summary>
		public Vector3 MultiplyPoint3x4 (Vector3 p)
		{
			return new Vector3(
				m00 * p.x + m01 * p.y + m02 * p.z + m03,
				m10 * p.x + m11 * p.y + m12 * p.z + m13,
				m20 * p.x + m21 * p.y + m22 * p.z + m23);
		}

		/// <summary>Transforms a direction (no translation).</summary>
		public Vector3 MultiplyVector (Vector3 p)
		{
			return new Vector3(
				m00 * p.x + m01 * p.y + m02 * p.z,
				m10 * p.x + m11 * p.y + m12 * p.z,
				m20 * p.x + m21 * p.y + m22 * p.z);
		}

		static public Vector4 operator * (Matrix4x4 m, Vector4 v)
		{
			return new Vector4(
				m.m00 * v.x + m.m01 * v.y + m.m02 * v.z + m.m03 * v.w,
				m.m10 * v.x + m.m11 * v.y + m.m12 * v.z + m.m13 * v.w,
				m.m20 * v.x + m.m21 * v.y + m.m22 * v.z + m.m23 * v.w,
				m.m30 * v.x + m.m31 * v.y + m.m32 * v.z + m.m33 * v.w);
		}

		static public Matrix4x4 operator * (Matrix4x4 a, Matrix4x4 b)
		{
			Matrix4x4 m = new Matrix4x4();
			for (int r = 0; r < 4; ++r)
				for (int c = 0; c < 4; ++c)
					m[r, c] = a[r, 0] * b[0, c] + a[r, 1] * b[1, c] + a[r, 2] * b[2, c] + a[r, 3] * b[3, c];
			return m;
		}

		static public bool operator == (Matrix4x4 a, Matrix4x4 b)
		{
			// Elements are compared exactly here, unlike Unity, whose == compares the columns as
			// Vector4 values with a small tolerance, so nearly equal matrices count as different
			// in this stub.
			for (int i = 0; i < 16; ++i) if (a[i] != b[i]) return false;
			return true;
		}

		static public bool operator != (Matrix4x4 a, Matrix4x4 b) { return !(a == b); }
		public override bool Equals (object o) { return o is Matrix4x4 m && this == m; }
		public override int GetHashCode () { return GetColumn(0).GetHashCode() ^ (GetColumn(1).GetHashCode() << 2) ^ (GetColumn(2).GetHashCode() >> 2) ^ (GetColumn(3).GetHashCode() >> 1); }
	}
}
