// Stand-in for Unity's Physics: queries against collider shapes and terrain heights, and the fixed-step simulation with its messages.
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	/// <summary>
	/// Gravity, queries, ignore rules and the step that moves bodies, keeps hulls on the water (y = 0) and sends
	/// OnCollisionEnter/Exit and OnTriggerEnter/Exit.
	/// </summary>

	static public class Physics
	{
		/// <summary>Acceleration applied to bodies that use gravity.</summary>
		static public Vector3 gravity = new Vector3(0f, -9.81f, 0f);

		/// <summary>
		/// Unordered pair of colliders, compared by reference.
		/// </summary>

		struct Pair
		{
			public Collider a, b;
			public Pair (Collider x, Collider y) { a = x; b = y; }
		}

		class PairComparer : IEqualityComparer<Pair>
		{
			public bool Equals (Pair x, Pair y)
			{
				return ((object)x.a == (object)y.a && (object)x.b == (object)y.b) || ((object)x.a == (object)y.b && (object)x.b == (object)y.a);
			}
			public int GetHashCode (Pair p) { return RuntimeHelpers.GetHashCode(p.a) ^ RuntimeHelpers.GetHashCode(p.b); }
		}

		static readonly object mLock = new object();
		static List<Rigidbody> mBodies = new List<Rigidbody>();
		static List<Collider> mCols = new List<Collider>();
		static Collider[] mSnapshot = new Collider[0];
		static bool mDirty = false;
		static int mStep = 0;
		static uint[] mLayerIgnore = new uint[32];
		static HashSet<Pair> mIgnored = new HashSet<Pair>(new PairComparer());
		static Dictionary<Pair, bool> mTouching = new Dictionary<Pair, bool>(new PairComparer());

		static internal void Register (Rigidbody rb) { lock (mLock) mBodies.Add(rb); }
		static internal void Register (Collider c) { lock (mLock) { mCols.Add(c); mDirty = true; } }

		/// <summary>
		/// All registered colliders (an array that is replaced, never changed, so other threads may read it).
		/// </summary>

		static Collider[] Snapshot ()
		{
			lock (mLock)
			{
				if (mDirty)
				{
					mSnapshot = mCols.ToArray();
					mDirty = false;
				}
				return mSnapshot;
			}
		}

		/// <summary>
		/// Whether the collider exists, is enabled and its object is active.
		/// </summary>

		static bool Live (Collider c)
		{
			if (c == null || !c.enabled) return false;
			GameObject go = c.gameObject;
			return go != null && go.activeInHierarchy;
		}

		static bool InMask (Collider c, int mask) { return ((1 << c.gameObject.layer) & mask) != 0; }

		static bool Dynamic (Rigidbody rb) { return rb != null && !rb.isKinematic; }

		static Vector3 Vel (Rigidbody rb) { return Dynamic(rb) ? rb.velocity : Vector3.zero; }

		static internal float Get (Vector3 v, int i) { return (i == 0) ? v.x : (i == 1) ? v.y : v.z; }

		static internal Vector3 Set (Vector3 v, int i, float f)
		{
			if (i == 0) v.x = f;
			else if (i == 1) v.y = f;
			else v.z = f;
			return v;
		}

		/// <summary>Point of segment a-b closest to p.</summary>
		static internal Vector3 OnSegment (Vector3 a, Vector3 b, Vector3 p)
		{
			Vector3 d = b - a;
			float len = Vector3.Dot(d, d);
			if (len < 1e-10f) return a;
			return a + d * Mathf.Clamp01(Vector3.Dot(p - a, d) / len);
		}

		/// <summary>
		/// Zeroes the frozen components (first flag: 2 for position, 16 for rotation).
		/// </summary>

		static Vector3 Constrain (Vector3 v, RigidbodyConstraints c, int first)
		{
			if (((int)c & first) != 0) v.x = 0f;
			if (((int)c & (first << 1)) != 0) v.y = 0f;
			if (((int)c & (first << 2)) != 0) v.z = 0f;
			return v;
		}

		// ---------------------------------------------------------------- Ignore rules

		/// <summary>Stops (or restarts) collisions between two colliders.</summary>
		static public void IgnoreCollision (Collider a, Collider b, bool ignore = true)
		{
			if (a == null || b == null) return;
			Pair p = new Pair(a, b);
			if (ignore)
			{
				mIgnored.Add(p);
				mTouching.Remove(p);
			}
			else mIgnored.Remove(p);
		}

		/// <summary>Stops (or restarts) collisions between two layers.</summary>
		static public void IgnoreLayerCollision (int a, int b, bool ignore = true)
		{
			if (ignore)
			{
				mLayerIgnore[a] |= 1u << b;
				mLayerIgnore[b] |= 1u << a;
			}
			else
			{
				mLayerIgnore[a] &= ~(1u << b);
				mLayerIgnore[b] &= ~(1u << a);
			}
		}

		/// <summary>Whether two layers ignore each other.</summary>
		static public bool GetIgnoreLayerCollision (int a, int b) { return (mLayerIgnore[a] & (1u << b)) != 0; }

		// ---------------------------------------------------------------- Queries

		/// <summary>Colliders touching the sphere (triggers and the terrain included).</summary>
		static public Collider[] OverlapSphere (Vector3 pos, float radius, int layerMask = -1)
		{
			List<Collider> list = new List<Collider>();

			foreach (Collider c in Snapshot())
			{
				if (Live(c) && InMask(c, layerMask) && (c.Closest(pos) - pos).sqrMagnitude <= radius * radius) list.Add(c);
			}
			return list.ToArray();
		}

		/// <summary>Whether any collider touches the sphere.</summary>
		static public bool CheckSphere (Vector3 pos, float radius, int layerMask = -1)
		{
			foreach (Collider c in Snapshot())
			{
				if (Live(c) && InMask(c, layerMask) && (c.Closest(pos) - pos).sqrMagnitude <= radius * radius) return true;
			}
			return false;
		}

		static public bool Raycast (Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = -1)
		{
			RaycastHit hit;
			return Cast(origin, direction, maxDistance, layerMask, out hit, null);
		}

		static public bool Raycast (Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance = float.PositiveInfinity, int layerMask = -1)
		{
			return Cast(origin, direction, maxDistance, layerMask, out hit, null);
		}

		static public bool Raycast (Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = -1)
		{
			RaycastHit hit;
			return Cast(ray.origin, ray.direction, maxDistance, layerMask, out hit, null);
		}

		/// <summary>Nearest hit along the ray; the water plane (y = 0) counts when the mask holds the "Water" layer.</summary>
		static public bool Raycast (Ray ray, out RaycastHit hit, float maxDistance = float.PositiveInfinity, int layerMask = -1)
		{
			return Cast(ray.origin, ray.direction, maxDistance, layerMask, out hit, null);
		}

		/// <summary>Every hit along the ray, in no particular order.</summary>
		static public RaycastHit[] RaycastAll (Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = -1)
		{
			List<RaycastHit> all = new List<RaycastHit>();
			RaycastHit hit;
			Cast(ray.origin, ray.direction, maxDistance, layerMask, out hit, all);
			return all.ToArray();
		}

		static public bool Linecast (Vector3 start, Vector3 end, int layerMask = -1)
		{
			RaycastHit hit;
			return Cast(start, end - start, (end - start).magnitude, layerMask, out hit, null);
		}

		static public bool Linecast (Vector3 start, Vector3 end, out RaycastHit hit, int layerMask = -1)
		{
			return Cast(start, end - start, (end - start).magnitude, layerMask, out hit, null);
		}

		/// <summary>
		/// Casts a ray against the live colliders in the mask and the water plane; fills 'all' with every hit when given.
		/// </summary>

		static bool Cast (Vector3 o, Vector3 dir, float max, int mask, out RaycastHit hit, List<RaycastHit> all)
		{
			hit = new RaycastHit();
			float m = dir.magnitude;
			if (m < 1e-8f) return false;
			dir = dir / m;
			bool found = false;
			float best = max, t;
			Vector3 n;

			foreach (Collider c in Snapshot())
			{
				if (!Live(c) || !InMask(c, mask) || !c.Cast(o, dir, (all != null) ? max : best, out t, out n)) continue;
				RaycastHit h = new RaycastHit();
				h.point = o + dir * t;
				h.normal = n;
				h.distance = t;
				h.collider = c;
				if (all != null) all.Add(h);

				if (!found || t < best)
				{
					best = t;
					hit = h;
					found = true;
				}
			}

			int water = LayerMask.NameToLayer("Water");

			if (water >= 0 && (mask & (1 << water)) != 0 && dir.y != 0f && o.y != 0f)
			{
				t = -o.y / dir.y;

				if (t >= 0f && t <= max && (all != null || !found || t < best))
				{
					RaycastHit h = new RaycastHit();
					h.point = new Vector3(o.x + dir.x * t, 0f, o.z + dir.z * t);
					h.normal = (o.y > 0f) ? Vector3.up : Vector3.down;
					h.distance = t;
					if (all != null) all.Add(h);

					if (!found || t < best)
					{
						hit = h;
						found = true;
					}
				}
			}
			return found;
		}

		// ---------------------------------------------------------------- Simulation

		/// <summary>
		/// Forgets contacts and ignore rules and restores gravity (for Engine.Reset).
		/// </summary>

		static internal void Reset ()
		{
			gravity = new Vector3(0f, -9.81f, 0f);
			mTouching.Clear();
			mIgnored.Clear();
			mLayerIgnore = new uint[32];
		}

		/// <summary>
		/// One fixed step (core's frame loop calls it once per frame after FixedUpdate): integrates the bodies, keeps hulls
		/// on the water, resolves contacts and sends the collision and trigger messages.
		/// </summary>

		static internal void Simulate (float dt)
		{
			++mStep;
			Rigidbody[] bodies;

			lock (mLock)
			{
				mBodies.RemoveAll(b => b == null);
				int count = mCols.Count;
				mCols.RemoveAll(c => c == null);
				if (count != mCols.Count) mDirty = true;
				bodies = mBodies.ToArray();
			}

			if (mStep % 500 == 0) mIgnored.RemoveWhere(p => p.a == null || p.b == null);
			Collider[] cols = Snapshot();
			int hull = LayerMask.NameToLayer("Hull");
			List<Collider> live = new List<Collider>();
			List<Rigidbody> owners = new List<Rigidbody>();

			foreach (Rigidbody rb in bodies)
			{
				rb.mFloats = false;
				rb.mExtent = Vector3.zero;
			}

			// Live colliders, their bodies, whether a body has a hull, and its size for the inertia
			foreach (Collider c in cols)
			{
				if (!Live(c)) continue;
				Rigidbody rb = (c is TerrainCollider) ? null : c.attachedRigidbody;
				live.Add(c);
				owners.Add(rb);

				if (rb != null && !c.isTrigger)
				{
					if (c.gameObject.layer == hull) rb.mFloats = true;
					Vector3 cc, h;
					Quaternion q;
					c.GetBox(out cc, out q, out h);
					rb.mExtent = new Vector3(Mathf.Max(rb.mExtent.x, h.x * 2f), Mathf.Max(rb.mExtent.y, h.y * 2f), Mathf.Max(rb.mExtent.z, h.z * 2f));
				}
			}

			foreach (Rigidbody rb in bodies)
			{
				if (rb.mExtent.sqrMagnitude == 0f) rb.mExtent = Vector3.one;
				Integrate(rb, dt);
			}

			Contacts(live, owners, LayerMask.NameToLayer("Water"));
		}

		/// <summary>
		/// Moves one body by its forces, gravity and drag; hull bodies stay at y >= 0 (the water).
		/// </summary>

		static void Integrate (Rigidbody rb, float dt)
		{
			GameObject go = rb.gameObject;

			if (rb.isKinematic || go == null || !go.activeInHierarchy)
			{
				rb.mAccel = Vector3.zero;
				rb.mTorque = Vector3.zero;
				return;
			}

			Transform t = rb.transform;
			Vector3 v = rb.velocity, w = rb.angularVelocity;
			if (rb.useGravity) v += gravity * dt;
			v += rb.mAccel * dt;
			w += rb.AngularAccel(rb.mTorque) * dt;
			v *= 1f / (1f + rb.drag * dt);
			w *= 1f / (1f + rb.angularDrag * dt);
			v = Constrain(v, rb.constraints, 2);
			w = Constrain(w, rb.constraints, 16);

			float wm = w.magnitude;

			if (wm > rb.maxAngularVelocity)
			{
				w *= rb.maxAngularVelocity / wm;
				wm = rb.maxAngularVelocity;
			}

			Vector3 pos = t.position;
			Vector3 np = pos + v * dt;

			// The water plane
			if (rb.mFloats && np.y < 0f)
			{
				np.y = 0f;
				if (v.y < 0f) v.y = 0f;
			}

			rb.velocity = v;
			rb.angularVelocity = w;
			rb.mSweep = np - pos;
			rb.mSweepStep = mStep;
			rb.mAccel = Vector3.zero;
			rb.mTorque = Vector3.zero;
			t.position = np;

			if (wm > 1e-6f)
			{
				Quaternion r = Quaternion.AngleAxis(wm * dt * Mathf.Rad2Deg, w / wm) * t.rotation;
				float len = Mathf.Sqrt(r.x * r.x + r.y * r.y + r.z * r.z + r.w * r.w);
				t.rotation = new Quaternion(r.x / len, r.y / len, r.z / len, r.w / len);
			}
		}

		/// <summary>
		/// Finds touching pairs, pushes bodies apart and sends Enter/Exit messages. Colliders on the water layer take no part:
		/// the water is the plane at y = 0, which only raycasts see.
		/// </summary>

		static void Contacts (List<Collider> live, List<Rigidbody> owners, int water)
		{
			int count = live.Count;
			Vector3[] mins = new Vector3[count], maxs = new Vector3[count];

			for (int i = 0; i < count; ++i)
			{
				Bounds b = live[i].bounds;
				Vector3 mn = b.min, mx = b.max;
				Rigidbody rb = owners[i];

				if (rb != null && rb.mSweepStep == mStep && live[i].isRound)
				{
					Vector3 s = rb.mSweep;
					mn = new Vector3(Mathf.Min(mn.x, mn.x - s.x), Mathf.Min(mn.y, mn.y - s.y), Mathf.Min(mn.z, mn.z - s.z));
					mx = new Vector3(Mathf.Max(mx.x, mx.x - s.x), Mathf.Max(mx.y, mx.y - s.y), Mathf.Max(mx.z, mx.z - s.z));
				}
				mins[i] = mn;
				maxs[i] = mx;
			}

			HashSet<Pair> seen = new HashSet<Pair>(new PairComparer());

			for (int i = 0; i < count; ++i)
			{
				Collider a = live[i];
				Rigidbody ra = owners[i];

				for (int j = i + 1; j < count; ++j)
				{
					Rigidbody rb = owners[j];
					if (ra == null && rb == null) continue;
					if ((object)ra == (object)rb) continue;

					Collider b = live[j];
					bool trig = a.isTrigger || b.isTrigger;
					if (trig && (a is TerrainCollider || b is TerrainCollider)) continue;
					if (!trig && !Dynamic(ra) && !Dynamic(rb)) continue;

					Vector3 mna = mins[i], mxa = maxs[i], mnb = mins[j], mxb = maxs[j];
					if (mna.x > mxb.x || mnb.x > mxa.x || mna.y > mxb.y || mnb.y > mxa.y || mna.z > mxb.z || mnb.z > mxa.z) continue;
					if (!Live(a) || !Live(b)) continue;
					int la = a.gameObject.layer, lb = b.gameObject.layer;
					if (la == water || lb == water || GetIgnoreLayerCollision(la, lb)) continue;

					Pair p = new Pair(a, b);
					if (mIgnored.Contains(p)) continue;

					Vector3 point, normal;
					float depth;
					bool swept;
					if (!Touch(a, ra, b, rb, out point, out normal, out depth, out swept)) continue;

					seen.Add(p);
					Vector3 rel = Vel(ra) - Vel(rb);
					if (!trig) Resolve(ra, rb, normal, swept ? 0f : depth);
					if (mTouching.ContainsKey(p)) continue;
					mTouching[p] = trig;

					if (trig)
					{
						Send(a, ra, "OnTriggerEnter", b);
						Send(b, rb, "OnTriggerEnter", a);
					}
					else
					{
						Send(a, ra, "OnCollisionEnter", MakeCollision(a, b, rel, point, normal, true));
						Send(b, rb, "OnCollisionEnter", MakeCollision(b, a, -rel, point, -normal, true));
					}
				}
			}

			// Pairs no longer touching: Exit when both colliders still take part, dropped silently otherwise
			List<KeyValuePair<Pair, bool>> gone = null;

			foreach (KeyValuePair<Pair, bool> kv in mTouching)
			{
				if (seen.Contains(kv.Key)) continue;
				if (gone == null) gone = new List<KeyValuePair<Pair, bool>>();
				gone.Add(kv);
			}

			if (gone == null) return;
			foreach (KeyValuePair<Pair, bool> kv in gone) mTouching.Remove(kv.Key);

			foreach (KeyValuePair<Pair, bool> kv in gone)
			{
				Collider a = kv.Key.a, b = kv.Key.b;
				if (!Live(a) || !Live(b)) continue;
				Rigidbody ra = (a is TerrainCollider) ? null : a.attachedRigidbody;
				Rigidbody rb = (b is TerrainCollider) ? null : b.attachedRigidbody;

				if (kv.Value)
				{
					Send(a, ra, "OnTriggerExit", b);
					Send(b, rb, "OnTriggerExit", a);
				}
				else
				{
					Vector3 rel = Vel(ra) - Vel(rb);
					Send(a, ra, "OnCollisionExit", MakeCollision(a, b, rel, Vector3.zero, Vector3.zero, false));
					Send(b, rb, "OnCollisionExit", MakeCollision(b, a, -rel, Vector3.zero, Vector3.zero, false));
				}
			}
		}

		static Collision MakeCollision (Collider self, Collider other, Vector3 rel, Vector3 point, Vector3 normal, bool contact)
		{
			Collision col = new Collision();
			col.collider = other;
			col.relativeVelocity = rel;

			if (contact)
			{
				ContactPoint cp = new ContactPoint();
				cp.point = point;
				cp.normal = normal;
				cp.thisCollider = self;
				cp.otherCollider = other;
				col.contacts = new ContactPoint[] { cp };
			}
			return col;
		}

		/// <summary>
		/// Sends a message to the collider's object and to its rigidbody's object when that is another one.
		/// </summary>

		static void Send (Collider c, Rigidbody rb, string msg, object arg)
		{
			GameObject go = c.gameObject;
			go.SendMessage(msg, arg, SendMessageOptions.DontRequireReceiver);
			if (rb != null && rb.gameObject != go) rb.gameObject.SendMessage(msg, arg, SendMessageOptions.DontRequireReceiver);
		}

		/// <summary>
		/// Inelastic push along the normal (from b to a) and a partial separation of the overlap.
		/// </summary>

		static void Resolve (Rigidbody ra, Rigidbody rb, Vector3 normal, float depth)
		{
			float ia = Dynamic(ra) ? 1f / ra.mass : 0f;
			float ib = Dynamic(rb) ? 1f / rb.mass : 0f;
			if (ia + ib <= 0f) return;

			float vn = Vector3.Dot(Vel(ra) - Vel(rb), normal);

			if (vn < 0f)
			{
				float j = -vn / (ia + ib);
				if (ia > 0f) ra.velocity = Constrain(ra.velocity + normal * (j * ia), ra.constraints, 2);
				if (ib > 0f) rb.velocity = Constrain(rb.velocity - normal * (j * ib), rb.constraints, 2);
			}

			float corr = Mathf.Min(depth, 0.5f) * 0.8f / (ia + ib);

			if (corr > 0f)
			{
				if (ia > 0f) ra.transform.position += Constrain(normal * (corr * ia), ra.constraints, 2);
				if (ib > 0f) rb.transform.position -= Constrain(normal * (corr * ib), rb.constraints, 2);
			}
		}

		// ---------------------------------------------------------------- Shape tests

		/// <summary>
		/// Whether two shapes touch; the normal points from b toward a. Round colliders of moving bodies are swept over the last step.
		/// </summary>

		static bool Touch (Collider a, Rigidbody ra, Collider b, Rigidbody rb, out Vector3 point, out Vector3 normal, out float depth, out bool swept)
		{
			bool r;

			if (b is TerrainCollider)
				return TouchTerrain(a, ra, (TerrainCollider)b, out point, out normal, out depth, out swept);

			if (a is TerrainCollider)
			{
				r = TouchTerrain(b, rb, (TerrainCollider)a, out point, out normal, out depth, out swept);
				normal = -normal;
				return r;
			}

			if (a.isRound) return TouchRound(a, ra, b, rb, out point, out normal, out depth, out swept);

			if (b.isRound)
			{
				r = TouchRound(b, rb, a, ra, out point, out normal, out depth, out swept);
				normal = -normal;
				return r;
			}
			swept = false;
			return TouchBoxes(a, b, out point, out normal, out depth);
		}

		/// <summary>
		/// Segment and radius of a round collider, lengthened backward over the body's last step when it moved farther than its radius.
		/// </summary>

		static bool Segment (Collider c, Rigidbody rb, out Vector3 p0, out Vector3 p1, out float r)
		{
			c.GetSegment(out p0, out p1, out r);

			if (rb != null && rb.mSweepStep == mStep && rb.mSweep.sqrMagnitude > r * r)
			{
				p0 -= rb.mSweep;
				return true;
			}
			return false;
		}

		static bool TouchRound (Collider a, Rigidbody ra, Collider b, Rigidbody rb, out Vector3 point, out Vector3 normal, out float depth, out bool swept)
		{
			Vector3 p0, p1, p, q;
			float r;
			swept = Segment(a, ra, out p0, out p1, out r);
			float rOther = 0f;

			if (b.isRound)
			{
				Vector3 q0, q1;
				if (Segment(b, rb, out q0, out q1, out rOther)) swept = true;
				SegSeg(p0, p1, q0, q1, out p, out q);
			}
			else
			{
				p = (p0 + p1) * 0.5f;
				q = b.Closest(p);

				for (int k = 0; k < 4; ++k)
				{
					p = OnSegment(p0, p1, q);
					q = b.Closest(p);
				}
			}

			Vector3 d = p - q;
			float m = d.magnitude;
			float total = r + rOther;
			point = q;
			normal = Vector3.up;
			depth = 0f;
			if (m > total) return false;

			if (m > 1e-5f)
			{
				normal = d / m;
				depth = total - m;
				point = q + normal * rOther;
			}
			else
			{
				Vector3 c, h;
				Quaternion rot;
				b.GetBox(out c, out rot, out h);
				Vector3 away = p - c;
				normal = (away.sqrMagnitude > 1e-10f) ? away.normalized : Vector3.up;
				depth = total;
			}
			return true;
		}

		/// <summary>
		/// Separating-axis test of two oriented boxes; the normal is the axis of least overlap.
		/// </summary>

		static bool TouchBoxes (Collider a, Collider b, out Vector3 point, out Vector3 normal, out float depth)
		{
			Vector3 ca, ha, cb, hb;
			Quaternion qa, qb;
			a.GetBox(out ca, out qa, out ha);
			b.GetBox(out cb, out qb, out hb);
			Vector3[] ax = { qa * Vector3.right, qa * Vector3.up, qa * Vector3.forward };
			Vector3[] bx = { qb * Vector3.right, qb * Vector3.up, qb * Vector3.forward };
			Vector3 d = ca - cb;
			point = Vector3.zero;
			normal = Vector3.up;
			depth = float.MaxValue;

			for (int k = 0; k < 15; ++k)
			{
				Vector3 l = (k < 3) ? ax[k] : (k < 6) ? bx[k - 3] : Vector3.Cross(ax[(k - 6) / 3], bx[(k - 6) % 3]);
				float len = l.magnitude;
				if (len < 1e-4f) continue;
				l = l / len;
				float ra = Mathf.Abs(Vector3.Dot(ax[0], l)) * ha.x + Mathf.Abs(Vector3.Dot(ax[1], l)) * ha.y + Mathf.Abs(Vector3.Dot(ax[2], l)) * ha.z;
				float rb = Mathf.Abs(Vector3.Dot(bx[0], l)) * hb.x + Mathf.Abs(Vector3.Dot(bx[1], l)) * hb.y + Mathf.Abs(Vector3.Dot(bx[2], l)) * hb.z;
				float dist = Vector3.Dot(d, l);
				float overlap = ra + rb - Mathf.Abs(dist);
				if (overlap < 0f) return false;

				if (overlap < depth)
				{
					depth = overlap;
					normal = (dist < 0f) ? -l : l;
				}
			}
			point = (b.Closest(ca) + a.Closest(cb)) * 0.5f;
			return true;
		}

		/// <summary>
		/// Whether a shape dips below the terrain's surface: sampled at the box's corners or the round shape's ends.
		/// </summary>

		static bool TouchTerrain (Collider c, Rigidbody rb, TerrainCollider tc, out Vector3 point, out Vector3 normal, out float depth, out bool swept)
		{
			Vector3[] samples;

			if (c.isRound)
			{
				Vector3 p0, p1;
				float r;
				swept = Segment(c, rb, out p0, out p1, out r);
				Vector3 down = new Vector3(0f, r, 0f);
				samples = new Vector3[] { p0 - down, p1 - down, (p0 + p1) * 0.5f - down };
			}
			else
			{
				Vector3 cc, h;
				Quaternion q;
				c.GetBox(out cc, out q, out h);
				swept = false;
				samples = new Vector3[9];
				samples[8] = cc;
				for (int i = 0; i < 8; ++i)
					samples[i] = cc + q * new Vector3((i & 1) != 0 ? h.x : -h.x, (i & 2) != 0 ? h.y : -h.y, (i & 4) != 0 ? h.z : -h.z);
			}

			float pen = 0f, height;
			point = Vector3.zero;

			foreach (Vector3 s in samples)
			{
				if (tc.HeightAt(s, out height) && height - s.y > pen)
				{
					pen = height - s.y;
					point = new Vector3(s.x, height, s.z);
				}
			}

			normal = Vector3.up;
			depth = 0f;
			if (pen <= 0f) return false;
			normal = tc.Normal(point);
			depth = pen * normal.y;
			return true;
		}

		/// <summary>
		/// Closest points of two segments.
		/// </summary>

		static void SegSeg (Vector3 p1, Vector3 q1, Vector3 p2, Vector3 q2, out Vector3 c1, out Vector3 c2)
		{
			Vector3 d1 = q1 - p1, d2 = q2 - p2, r = p1 - p2;
			float a = Vector3.Dot(d1, d1), e = Vector3.Dot(d2, d2), f = Vector3.Dot(d2, r);
			float s = 0f, t = 0f;
			const float eps = 1e-10f;

			if (a <= eps && e <= eps) { }
			else if (a <= eps) t = Mathf.Clamp01(f / e);
			else
			{
				float c = Vector3.Dot(d1, r);

				if (e <= eps) s = Mathf.Clamp01(-c / a);
				else
				{
					float b = Vector3.Dot(d1, d2);
					float den = a * e - b * b;
					s = (den > eps) ? Mathf.Clamp01((b * f - c * e) / den) : 0f;
					t = (b * s + f) / e;

					if (t < 0f)
					{
						t = 0f;
						s = Mathf.Clamp01(-c / a);
					}
					else if (t > 1f)
					{
						t = 1f;
						s = Mathf.Clamp01((b - c) / a);
					}
				}
			}
			c1 = p1 + d1 * s;
			c2 = p2 + d2 * t;
		}
	}
}
