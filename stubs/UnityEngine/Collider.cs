// Stand-in for Unity's colliders (Collider, BoxCollider, SphereCollider, CapsuleCollider, MeshCollider, TerrainCollider) and PhysicMaterial.
namespace UnityEngine
{
	/// <summary>
	/// Surface friction and bounce (kept, not simulated).
	/// </summary>

	public class PhysicMaterial : Object
	{
		/// <summary>Friction while sliding.</summary>
		public float dynamicFriction = 0.6f;
		/// <summary>Friction at rest.</summary>
		public float staticFriction = 0.6f;
		/// <summary>Bounce, 0..1.</summary>
		public float bounciness = 0f;

		/// <summary>Unnamed material.</summary>
		public PhysicMaterial () { }
		/// <summary>Named material.</summary>
		public PhysicMaterial (string name) { this.name = name; }
	}

	/// <summary>
	/// Base of the collision shapes. Box shapes and round shapes (a segment with a radius) are tested against each other.
	/// </summary>

	public class Collider : Component
	{
		/// <summary>Disabled colliders take no part in collisions and queries.</summary>
		public bool enabled = true;
		/// <summary>Triggers report overlaps (OnTriggerEnter/Exit) instead of colliding.</summary>
		public bool isTrigger = false;
		/// <summary>Surface material (kept, not simulated).</summary>
		public PhysicMaterial material;

		/// <summary>Registers the collider with the simulation.</summary>
		public Collider () { Physics.Register(this); }

		/// <summary>Same as material.</summary>
		public PhysicMaterial sharedMaterial { get { return material; } set { material = value; } }

		/// <summary>The rigidbody on this object or the nearest parent.</summary>
		public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }

		/// <summary>World-space box around the shape.</summary>
		public virtual Bounds bounds
		{
			get
			{
				Vector3 c, h;
				Quaternion r;
				GetBox(out c, out r, out h);
				Vector3 ax = r * new Vector3(h.x, 0f, 0f), ay = r * new Vector3(0f, h.y, 0f), az = r * new Vector3(0f, 0f, h.z);
				Vector3 e = new Vector3(Mathf.Abs(ax.x) + Mathf.Abs(ay.x) + Mathf.Abs(az.x),
					Mathf.Abs(ax.y) + Mathf.Abs(ay.y) + Mathf.Abs(az.y),
					Mathf.Abs(ax.z) + Mathf.Abs(ay.z) + Mathf.Abs(az.z));
				return new Bounds(c, e * 2f);
			}
		}

		/// <summary>Point of the bounds closest to the given position.</summary>
		public Vector3 ClosestPointOnBounds (Vector3 pos)
		{
			Bounds b = bounds;
			Vector3 mn = b.min, mx = b.max;
			return new Vector3(Mathf.Clamp(pos.x, mn.x, mx.x), Mathf.Clamp(pos.y, mn.y, mx.y), Mathf.Clamp(pos.z, mn.z, mx.z));
		}

		/// <summary>Casts a ray against this collider only.</summary>
		public bool Raycast (Ray ray, out RaycastHit hit, float maxDistance)
		{
			hit = new RaycastHit();
			float t;
			Vector3 n;
			Vector3 dir = ray.direction.normalized;
			if (!enabled || !Cast(ray.origin, dir, maxDistance, out t, out n)) return false;
			hit.point = ray.origin + dir * t;
			hit.normal = n;
			hit.distance = t;
			hit.collider = this;
			return true;
		}

		/// <summary>Whether the shape is a segment with a radius (sphere, capsule) rather than a box.</summary>
		internal virtual bool isRound { get { return false; } }

		/// <summary>World scale of the transform, made positive.</summary>
		internal Vector3 scale { get { Vector3 s = transform.lossyScale; return new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z)); } }

		/// <summary>World point of a local offset.</summary>
		internal Vector3 World (Vector3 local)
		{
			Transform t = transform;
			Vector3 s = t.lossyScale;
			return t.position + t.rotation * new Vector3(local.x * s.x, local.y * s.y, local.z * s.z);
		}

		/// <summary>World box: center, rotation and half size.</summary>
		internal virtual void GetBox (out Vector3 c, out Quaternion r, out Vector3 half)
		{
			c = transform.position;
			r = transform.rotation;
			half = scale * 0.5f;
		}

		/// <summary>World segment and radius of a round shape.</summary>
		internal virtual void GetSegment (out Vector3 a, out Vector3 b, out float radius)
		{
			a = b = transform.position;
			radius = 0f;
		}

		/// <summary>Point of the shape closest to p (p itself when inside).</summary>
		internal virtual Vector3 Closest (Vector3 p)
		{
			if (isRound)
			{
				Vector3 a, b;
				float r;
				GetSegment(out a, out b, out r);
				Vector3 s = Physics.OnSegment(a, b, p);
				Vector3 d = p - s;
				float m = d.magnitude;
				return (m <= r) ? p : s + d * (r / m);
			}
			Vector3 c, h;
			Quaternion q;
			GetBox(out c, out q, out h);
			Vector3 l = Quaternion.Inverse(q) * (p - c);
			l = new Vector3(Mathf.Clamp(l.x, -h.x, h.x), Mathf.Clamp(l.y, -h.y, h.y), Mathf.Clamp(l.z, -h.z, h.z));
			return c + q * l;
		}

		/// <summary>Ray test against the shape: distance along the normalized direction and surface normal.</summary>
		internal virtual bool Cast (Vector3 o, Vector3 dir, float max, out float t, out Vector3 n)
		{
			t = 0f;
			n = Vector3.up;

			if (isRound)
			{
				Vector3 a, b;
				float r;
				GetSegment(out a, out b, out r);
				// Sphere at the segment point nearest to the ray
				Vector3 s = Physics.OnSegment(a, b, o + dir * Mathf.Max(0f, Vector3.Dot(((a + b) * 0.5f) - o, dir)));
				Vector3 oc = o - s;
				float bq = Vector3.Dot(oc, dir);
				float cq = oc.sqrMagnitude - r * r;
				if (cq <= 0f) return false;
				float disc = bq * bq - cq;
				if (disc < 0f) return false;
				t = -bq - Mathf.Sqrt(disc);
				if (t < 0f) t = 0f;
				if (t > max || -bq + Mathf.Sqrt(disc) < 0f) return false;
				n = (o + dir * t - s).normalized;
				return true;
			}

			Vector3 c, h;
			Quaternion q;
			GetBox(out c, out q, out h);
			Quaternion iq = Quaternion.Inverse(q);
			Vector3 lo = iq * (o - c), ld = iq * dir;
			float tmin = 0f, tmax = max;
			int axis = -1;
			float sign = 1f;

			for (int i = 0; i < 3; ++i)
			{
				float oi = Physics.Get(lo, i), di = Physics.Get(ld, i), hi = Physics.Get(h, i);

				if (Mathf.Abs(di) < 1e-8f)
				{
					if (oi < -hi || oi > hi) return false;
					continue;
				}
				float t1 = (-hi - oi) / di, t2 = (hi - oi) / di;
				float sg = -1f;
				if (t1 > t2) { float tmp = t1; t1 = t2; t2 = tmp; sg = 1f; }
				if (t1 > tmin) { tmin = t1; axis = i; sign = sg; }
				if (t2 < tmax) tmax = t2;
				if (tmin > tmax) return false;
			}
			if (axis == -1) return false;
			t = tmin;
			Vector3 ln = Vector3.zero;
			ln = Physics.Set(ln, axis, sign);
			n = q * ln;
			return true;
		}
	}

	/// <summary>
	/// Oriented box collider.
	/// </summary>

	public class BoxCollider : Collider
	{
		/// <summary>Local center.</summary>
		public Vector3 center = Vector3.zero;
		/// <summary>Local size.</summary>
		public Vector3 size = Vector3.one;

		internal override void GetBox (out Vector3 c, out Quaternion r, out Vector3 half)
		{
			c = World(center);
			r = transform.rotation;
			Vector3 s = scale;
			half = new Vector3(size.x * s.x, size.y * s.y, size.z * s.z) * 0.5f;
		}
	}

	/// <summary>
	/// Sphere collider.
	/// </summary>

	public class SphereCollider : Collider
	{
		/// <summary>Local center.</summary>
		public Vector3 center = Vector3.zero;
		/// <summary>Local radius (scaled by the largest axis).</summary>
		public float radius = 0.5f;

		internal override bool isRound { get { return true; } }

		internal override void GetSegment (out Vector3 a, out Vector3 b, out float r)
		{
			a = b = World(center);
			Vector3 s = scale;
			r = radius * Mathf.Max(s.x, Mathf.Max(s.y, s.z));
		}

		internal override void GetBox (out Vector3 c, out Quaternion r, out Vector3 half)
		{
			float rad;
			GetSegment(out c, out c, out rad);
			r = Quaternion.identity;
			half = new Vector3(rad, rad, rad);
		}
	}

	/// <summary>
	/// Capsule collider along the local X (0), Y (1) or Z (2) axis.
	/// </summary>

	public class CapsuleCollider : Collider
	{
		/// <summary>Local center.</summary>
		public Vector3 center = Vector3.zero;
		/// <summary>Local radius.</summary>
		public float radius = 0.5f;
		/// <summary>Local length, ends included.</summary>
		public float height = 2f;
		/// <summary>Local axis: 0 x, 1 y, 2 z.</summary>
		public int direction = 1;

		internal override bool isRound { get { return true; } }

		internal override void GetSegment (out Vector3 a, out Vector3 b, out float r)
		{
			Vector3 s = scale;
			float along = Physics.Get(s, direction);
			float across = (direction == 0) ? Mathf.Max(s.y, s.z) : (direction == 1) ? Mathf.Max(s.x, s.z) : Mathf.Max(s.x, s.y);
			r = radius * across;
			float half = Mathf.Max(0f, height * along * 0.5f - r);
			Vector3 axis = Vector3.zero;
			axis = Physics.Set(axis, direction, 1f);
			axis = transform.rotation * axis;
			Vector3 c = World(center);
			a = c - axis * half;
			b = c + axis * half;
		}

		internal override void GetBox (out Vector3 c, out Quaternion r, out Vector3 half)
		{
			Vector3 a, b;
			float rad;
			GetSegment(out a, out b, out rad);
			c = (a + b) * 0.5f;
			r = transform.rotation;
			half = new Vector3(rad, rad, rad);
			half = Physics.Set(half, direction, rad + (b - a).magnitude * 0.5f);
		}
	}

	/// <summary>
	/// Mesh collider: the stand-in treats it as the box of its mesh's bounds (a unit box without a mesh).
	/// </summary>

	public class MeshCollider : Collider
	{
		/// <summary>Mesh whose bounds give the box.</summary>
		public Mesh sharedMesh;
		/// <summary>Kept, not used.</summary>
		public bool convex = false;

		internal override void GetBox (out Vector3 c, out Quaternion r, out Vector3 half)
		{
			Bounds b = (sharedMesh != null) ? sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.one);
			c = World(b.center);
			r = transform.rotation;
			Vector3 s = scale, e = b.extents;
			half = new Vector3(e.x * s.x, e.y * s.y, e.z * s.z);
		}
	}

	/// <summary>
	/// Collider of the Terrain on the same object: its surface is the terrain's heights.
	/// </summary>

	public class TerrainCollider : Collider
	{
		/// <summary>Heights used by the collider (the Terrain's when not set).</summary>
		public TerrainData terrainData
		{
			get { if (mData == null) { Terrain t = GetComponent<Terrain>(); if (t != null) return t.terrainData; } return mData; }
			set { mData = value; }
		}
		TerrainData mData;

		/// <summary>World height of the surface at x,z, or false outside the terrain.</summary>
		internal bool HeightAt (Vector3 p, out float h)
		{
			h = 0f;
			TerrainData td = terrainData;
			if (td == null) return false;
			Vector3 o = transform.position, size = td.size;
			float u = (p.x - o.x) / size.x, v = (p.z - o.z) / size.z;
			if (u < 0f || u > 1f || v < 0f || v > 1f) return false;
			h = o.y + td.GetInterpolatedHeight(u, v);
			return true;
		}

		internal override void GetBox (out Vector3 c, out Quaternion r, out Vector3 half)
		{
			TerrainData td = terrainData;
			Vector3 size = (td != null) ? td.size : Vector3.zero;
			half = size * 0.5f;
			c = transform.position + half;
			r = Quaternion.identity;
		}

		internal override Vector3 Closest (Vector3 p)
		{
			TerrainData td = terrainData;
			if (td == null) return new Vector3(p.x, float.MaxValue, p.z);
			Vector3 o = transform.position, size = td.size;
			Vector3 q = new Vector3(Mathf.Clamp(p.x, o.x, o.x + size.x), p.y, Mathf.Clamp(p.z, o.z, o.z + size.z));
			float h;
			HeightAt(q, out h);
			if (q.y > h) q.y = h;
			return q;
		}

		internal override bool Cast (Vector3 o, Vector3 dir, float max, out float t, out Vector3 n)
		{
			t = 0f;
			n = Vector3.up;
			TerrainData td = terrainData;
			if (td == null) return false;
			Vector3 c, half;
			Quaternion r;
			GetBox(out c, out r, out half);
			max = Mathf.Min(max, (o - c).magnitude + half.magnitude * 2f);
			float step = Mathf.Max(0.1f, Mathf.Min(td.heightmapScale.x, td.heightmapScale.z) * 0.5f);
			float prev = 0f, h;

			for (float d = 0f; ; d += step)
			{
				if (d > max) d = max;
				Vector3 p = o + dir * d;

				if (HeightAt(p, out h))
				{
					if (p.y <= h)
					{
						if (d == 0f) return false;
						// Refine between the last point above and this one
						float lo = prev, hi = d;

						for (int i = 0; i < 12; ++i)
						{
							float mid = (lo + hi) * 0.5f;
							Vector3 m = o + dir * mid;
							if (HeightAt(m, out h) && m.y <= h) hi = mid;
							else lo = mid;
						}
						t = hi;
						n = Normal(o + dir * t);
						return true;
					}
				}
				prev = d;
				if (d >= max) return false;
			}
		}

		/// <summary>Surface normal at x,z from the height slope.</summary>
		internal Vector3 Normal (Vector3 p)
		{
			TerrainData td = terrainData;
			float e = Mathf.Max(0.05f, td.heightmapScale.x * 0.5f);
			float hl, hr, hd, hu, h0;
			HeightAt(p, out h0);
			if (!HeightAt(p - new Vector3(e, 0f, 0f), out hl)) hl = h0;
			if (!HeightAt(p + new Vector3(e, 0f, 0f), out hr)) hr = h0;
			if (!HeightAt(p - new Vector3(0f, 0f, e), out hd)) hd = h0;
			if (!HeightAt(p + new Vector3(0f, 0f, e), out hu)) hu = h0;
			return new Vector3(hl - hr, 2f * e, hd - hu).normalized;
		}
	}
}
