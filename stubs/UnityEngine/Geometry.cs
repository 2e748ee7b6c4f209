// Stand-in for UnityEngine's geometry structs: Ray, Plane, Bounds and Rect.
using System;
using System.Globalization;

namespace UnityEngine
{
	/// <summary>Half-line from an origin along a unit direction.</summary>
	public struct Ray
	{
		Vector3 mOrigin;
		Vector3 mDir;

		public Ray (Vector3 origin, Vector3 direction) { mOrigin = origin; mDir = direction.normalized; }

		public Vector3 origin { get { return mOrigin; } set { mOrigin = value; } }
		public Vector3 direction { get { return mDir; } set { mDir = value.normalized; } }

		/// <summary>Point at the given distance along the ray.</summary>
		public Vector3 GetPoint (float distance) { return mOrigin + mDir * distance; }

		public override string ToString () { return "Origin: " + mOrigin + ", Dir: " + mDir; }
	}

	/// <summary>Infinite plane: points p with Dot(normal, p) + distance == 0.</summary>
	public struct Plane
	{
		Vector3 mNormal;
		float mDist;

		public Plane (Vector3 inNormal, float d) { mNormal = inNormal.normalized; mDist = d; }
		public Plane (Vector3 inNormal, Vector3 inPoint) { mNormal = inNormal.normalized; mDist = -Vector3.Dot(mNormal, inPoint); }

		public Plane (Vector3 a, Vector3 b, Vector3 c)
		{
			mNormal = Vector3.Cross(b - a, c - a).normalized;
			mDist = -Vector3.Dot(mNormal, a);
		}

		public Vector3 normal { get { return mNormal; } set { mNormal = value; } }
		public float distance { get { return mDist; } set { mDist = value; } }

		/// <summary>Signed distance from the plane to a point.</summary>
		public float GetDistanceToPoint (Vector3 p) { return Vector3.Dot(mNormal, p) + mDist; }

		/// <summary>Whether a point lies on the normal's side.</summary>
		public bool GetSide (Vector3 p) { return GetDistanceToPoint(p) > 0f; }

		/// <summary>Distance along the ray to the plane; false when parallel or behind (enter then negative or 0).</summary>
		public bool Raycast (Ray ray, out float enter)
		{
			float vd = Vector3.Dot(ray.direction, mNormal);
			float nd = -Vector3.Dot(ray.origin, mNormal) - mDist;
			if (Math.Abs(vd) < 1e-6f)
			{
				enter = 0f;
				return false;
			}
			enter = nd / vd;
			return enter > 0f;
		}
	}

	/// <summary>Axis-aligned box given by centre and extents.</summary>
	public struct Bounds
	{
		Vector3 mCenter;
		Vector3 mExtents;

		public Bounds (Vector3 center, Vector3 size) { mCenter = center; mExtents = size * 0.5f; }

		public Vector3 center { get { return mCenter; } set { mCenter = value; } }
		public Vector3 size { get { return mExtents * 2f; } set { mExtents = value * 0.5f; } }
		public Vector3 extents { get { return mExtents; } set { mExtents = value; } }
		public Vector3 min { get { return mCenter - mExtents; } set { SetMinMax(value, max); } }
		public Vector3 max { get { return mCenter + mExtents; } set { SetMinMax(min, value); } }

		/// <summary>Sets the box from its corners.</summary>
		public void SetMinMax (Vector3 min, Vector3 max)
		{
			mExtents = (max - min) * 0.5f;
			mCenter = min + mExtents;
		}

		/// <summary>Grows the box to hold a point.</summary>
		public void Encapsulate (Vector3 p) { SetMinMax(Vector3.Min(min, p), Vector3.Max(max, p)); }

		/// <summary>Grows the box to hold another box.</summary>
		public void Encapsulate (Bounds b) { Encapsulate(b.min); Encapsulate(b.max); }

		/// <summary>Grows the size by amount on every axis.</summary>
		public void Expand (float amount) { mExtents += new Vector3(amount, amount, amount) * 0.5f; }
		public void Expand (Vector3 amount) { mExtents += amount * 0.5f; }

		/// <summary>Whether the point is inside the box (edges included).</summary>
		public bool Contains (Vector3 p)
		{
			Vector3 a = min, b = max;
			return p.x >= a.x && p.y >= a.y && p.z >= a.z && p.x <= b.x && p.y <= b.y && p.z <= b.z;
		}

		/// <summary>Whether two boxes overlap.</summary>
		public bool Intersects (Bounds o)
		{
			Vector3 a = min, b = max, c = o.min, d = o.max;
			return a.x <= d.x && b.x >= c.x && a.y <= d.y && b.y >= c.y && a.z <= d.z && b.z >= c.z;
		}

		/// <summary>Squared distance from the box to a point (0 inside).</summary>
		public float SqrDistance (Vector3 p) { return (ClosestPoint(p) - p).sqrMagnitude; }

		/// <summary>Closest point of the box to p.</summary>
		public Vector3 ClosestPoint (Vector3 p) { return Vector3.Min(Vector3.Max(p, min), max); }

		/// <summary>Whether the ray hits the box.</summary>
		public bool IntersectRay (Ray ray)
		{
			float d;
			return IntersectRay(ray, out d);
		}

		/// <summary>Whether the ray hits the box, with the distance to the hit.</summary>
		public bool IntersectRay (Ray ray, out float distance)
		{
			float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
			Vector3 a = min, b = max, o = ray.origin, dir = ray.direction;
			for (int i = 0; i < 3; ++i)
			{
				if (Math.Abs(dir[i]) < 1e-8f)
				{
					if (o[i] < a[i] || o[i] > b[i]) { distance = 0f; return false; }
					continue;
				}
				float t1 = (a[i] - o[i]) / dir[i], t2 = (b[i] - o[i]) / dir[i];
				if (t1 > t2) { float t = t1; t1 = t2; t2 = t; }
				tmin = Math.Max(tmin, t1);
				tmax = Math.Min(tmax, t2);
			}
			distance = tmin < 0f ? 0f : tmin;
			return tmax >= Math.Max(tmin, 0f);
		}

		static public bool operator == (Bounds a, Bounds b) { return a.mCenter == b.mCenter && a.mExtents == b.mExtents; }
		static public bool operator != (Bounds a, Bounds b) { return !(a == b); }
		public override bool Equals (object o) { return o is Bounds b && this == b; }
		public override int GetHashCode () { return mCenter.GetHashCode() ^ (mExtents.GetHashCode() << 2); }
		public override string ToString () { return "Center: " + mCenter + ", Extents: " + mExtents; }
	}

	/// <summary>2D rectangle from x, y (min corner), width and height.</summary>
	public struct Rect
	{
		public float x;
		public float y;
		public float width;
		public float height;

		public Rect (float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
		public Rect (Vector2 position, Vector2 size) { x = position.x; y = position.y; width = size.x; height = size.y; }

		public float xMin { get { return x; } set { width += x - value; x = value; } }
		public float yMin { get { return y; } set { height += y - value; y = value; } }
		public float xMax { get { return x + width; } set { width = value - x; } }
		public float yMax { get { return y + height; } set { height = value - y; } }
		public Vector2 position { get { return new Vector2(x, y); } set { x = value.x; y = value.y; } }
		public Vector2 size { get { return new Vector2(width, height); } set { width = value.x; height = value.y; } }
		public Vector2 center { get { return new Vector2(x + width * 0.5f, y + height * 0.5f); } set { x = value.x - width * 0.5f; y = value.y - height * 0.5f; } }
		public Vector2 min { get { return new Vector2(xMin, yMin); } }
		public Vector2 max { get { return new Vector2(xMax, yMax); } }

		/// <summary>Rectangle from its corner coordinates.</summary>
		static public Rect MinMaxRect (float xmin, float ymin, float xmax, float ymax) { return new Rect(xmin, ymin, xmax - xmin, ymax - ymin); }

		/// <summary>Whether the point lies inside (max edges excluded).</summary>
		public bool Contains (Vector2 p) { return p.x >= xMin && p.x < xMax && p.y >= yMin && p.y < yMax; }
		public bool Contains (Vector3 p) { return Contains(new Vector2(p.x, p.y)); }

		/// <summary>Whether two rectangles overlap.</summary>
		public bool Overlaps (Rect o) { return o.xMax > xMin && o.xMin < xMax && o.yMax > yMin && o.yMin < yMax; }

		static public bool operator == (Rect a, Rect b) { return a.x == b.x && a.y == b.y && a.width == b.width && a.height == b.height; }
		static public bool operator != (Rect a, Rect b) { return !(a == b); }
		public override bool Equals (object o) { return o is Rect r && this == r; }
		public override int GetHashCode () { return x.GetHashCode() ^ (width.GetHashCode() << 2) ^ (y.GetHashCode() >> 2) ^ (height.GetHashCode() >> 1); }
		public override string ToString () { return "(x:" + x.ToString("F2", CultureInfo.InvariantCulture) + ", y:" + y.ToString("F2", CultureInfo.InvariantCulture) + ", width:" + width.ToString("F2", CultureInfo.InvariantCulture) + ", height:" + height.ToString("F2", CultureInfo.InvariantCulture) + ")"; }
	}
}
