// Stand-in for Unity's Rigidbody, RigidbodyConstraints and ForceMode: a plain body integrated by Physics.Simulate.
namespace UnityEngine
{
	/// <summary>
	/// How a force given to AddForce is applied.
	/// </summary>

	public enum ForceMode
	{
		Force = 0,
		Acceleration = 5,
		Impulse = 1,
		VelocityChange = 2,
	}

	/// <summary>
	/// Axes a rigidbody may not move or turn along (world axes).
	/// </summary>

	[System.Flags]
	public enum RigidbodyConstraints
	{
		None = 0,
		FreezePositionX = 2,
		FreezePositionY = 4,
		FreezePositionZ = 8,
		FreezeRotationX = 16,
		FreezeRotationY = 32,
		FreezeRotationZ = 64,
		FreezePosition = 14,
		FreezeRotation = 112,
		FreezeAll = 126,
	}

	/// <summary>
	/// A body moved by forces, torques, drag and gravity on each fixed step (Physics.Simulate).
	/// </summary>

	public class Rigidbody : Component
	{
		/// <summary>Mass in kilograms.</summary>
		public float mass = 1f;
		/// <summary>Linear damping: each step velocity *= 1 / (1 + drag * dt).</summary>
		public float drag = 0f;
		/// <summary>Angular damping: each step angularVelocity *= 1 / (1 + angularDrag * dt).</summary>
		public float angularDrag = 0.05f;
		/// <summary>Whether Physics.gravity pulls on the body.</summary>
		public bool useGravity = true;
		/// <summary>Kinematic bodies are not moved by the simulation.</summary>
		public bool isKinematic = false;
		/// <summary>Frozen axes.</summary>
		public RigidbodyConstraints constraints = RigidbodyConstraints.None;
		/// <summary>Local center of mass: only the lever arm of AddForceAtPosition uses it.</summary>
		public Vector3 centerOfMass = Vector3.zero;
		/// <summary>Fastest allowed spin in radians per second.</summary>
		public float maxAngularVelocity = 7f;
		/// <summary>Linear velocity in world space.</summary>
		[System.NonSerialized] public Vector3 velocity = Vector3.zero;
		/// <summary>Angular velocity in world space, radians per second.</summary>
		[System.NonSerialized] public Vector3 angularVelocity = Vector3.zero;

		// Accumulated linear acceleration and world torque until the next step
		[System.NonSerialized] internal Vector3 mAccel = Vector3.zero;
		[System.NonSerialized] internal Vector3 mTorque = Vector3.zero;
		// Local size of the body's colliders, for the inertia (set by Physics.Simulate)
		[System.NonSerialized] internal Vector3 mExtent = Vector3.one;
		// Whether the body has an enabled hull collider and so rests on the water
		[System.NonSerialized] internal bool mFloats = false;
		// Motion of the last step and its number, for sweeping fast round colliders
		[System.NonSerialized] internal Vector3 mSweep;
		[System.NonSerialized] internal int mSweepStep = -1;

		/// <summary>
		/// Registers the body with the simulation.
		/// </summary>

		public Rigidbody () { Physics.Register(this); }

		/// <summary>
		/// World position of the body (its transform's).
		/// </summary>

		public Vector3 position { get { return transform.position; } set { transform.position = value; } }

		/// <summary>
		/// World rotation of the body (its transform's).
		/// </summary>

		public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }

		/// <summary>
		/// Moves the body to the given position.
		/// </summary>

		public void MovePosition (Vector3 pos) { transform.position = pos; }

		/// <summary>
		/// Turns the body to the given rotation.
		/// </summary>

		public void MoveRotation (Quaternion rot) { transform.rotation = rot; }

		/// <summary>
		/// Adds a world-space force.
		/// </summary>

		public void AddForce (Vector3 force, ForceMode mode = ForceMode.Force)
		{
			switch (mode)
			{
				case ForceMode.Force: mAccel += force / mass; break;
				case ForceMode.Acceleration: mAccel += force; break;
				case ForceMode.Impulse: velocity += force / mass; break;
				default: velocity += force; break;
			}
		}

		/// <summary>
		/// Adds a world-space force given by its components.
		/// </summary>

		public void AddForce (float x, float y, float z, ForceMode mode = ForceMode.Force) { AddForce(new Vector3(x, y, z), mode); }

		/// <summary>
		/// Adds a force given in the body's local space.
		/// </summary>

		public void AddRelativeForce (Vector3 force, ForceMode mode = ForceMode.Force) { AddForce(transform.rotation * force, mode); }

		/// <summary>
		/// Adds a world-space torque. The inertia comes from the mass and the size of the body's colliders.
		/// </summary>

		public void AddTorque (Vector3 torque, ForceMode mode = ForceMode.Force)
		{
			if (mode == ForceMode.Force || mode == ForceMode.Acceleration) mTorque += (mode == ForceMode.Force) ? torque : ScaleByInertia(torque);
			else angularVelocity += AngularAccel((mode == ForceMode.Impulse) ? torque : ScaleByInertia(torque));
		}

		/// <summary>
		/// Adds a world-space torque given by its components.
		/// </summary>

		public void AddTorque (float x, float y, float z, ForceMode mode = ForceMode.Force) { AddTorque(new Vector3(x, y, z), mode); }

		/// <summary>
		/// Adds a torque given in the body's local space.
		/// </summary>

		public void AddRelativeTorque (Vector3 torque, ForceMode mode = ForceMode.Force) { AddTorque(transform.rotation * torque, mode); }

		/// <summary>
		/// Adds a local-space torque given by its components.
		/// </summary>

		public void AddRelativeTorque (float x, float y, float z, ForceMode mode = ForceMode.Force) { AddRelativeTorque(new Vector3(x, y, z), mode); }

		/// <summary>
		/// Adds a force at a world position, which also turns the body about its center of mass.
		/// </summary>

		public void AddForceAtPosition (Vector3 force, Vector3 pos, ForceMode mode = ForceMode.Force)
		{
			AddForce(force, mode);
			Vector3 com = transform.position + transform.rotation * centerOfMass;
			AddTorque(Vector3.Cross(pos - com, force), mode);
		}

		/// <summary>
		/// Pushes the body away from an explosion, less with distance, none beyond the radius (0 radius: any distance).
		/// </summary>

		public void AddExplosionForce (float force, Vector3 center, float radius, float upwardsModifier = 0f, ForceMode mode = ForceMode.Force)
		{
			Vector3 pos = transform.position;
			center.y -= upwardsModifier;
			Vector3 dir = pos - center;
			float dist = dir.magnitude;
			if (radius > 0f && dist > radius) return;
			float f = (radius > 0f) ? force * (1f - dist / radius) : force;
			dir = (dist > 0.0001f) ? dir / dist : Vector3.up;
			AddForce(dir * f, mode);
		}

		/// <summary>
		/// Velocity of a world point moving with the body.
		/// </summary>

		public Vector3 GetPointVelocity (Vector3 worldPoint) { return velocity + Vector3.Cross(angularVelocity, worldPoint - transform.position); }

		/// <summary>
		/// Kept for callers; the stand-in never sleeps.
		/// </summary>

		public void WakeUp () { }

		/// <summary>
		/// Kept for callers; the stand-in never sleeps.
		/// </summary>

		public void Sleep () { }

		/// <summary>
		/// Multiplies a world-space angular acceleration by the inertia (to treat it as a torque).
		/// </summary>

		Vector3 ScaleByInertia (Vector3 acc)
		{
			Quaternion rot = transform.rotation;
			Vector3 l = Quaternion.Inverse(rot) * acc;
			Vector3 i = Inertia();
			return rot * new Vector3(l.x * i.x, l.y * i.y, l.z * i.z);
		}

		/// <summary>
		/// Angular acceleration caused by a world-space torque.
		/// </summary>

		internal Vector3 AngularAccel (Vector3 torque)
		{
			Quaternion rot = transform.rotation;
			Vector3 l = Quaternion.Inverse(rot) * torque;
			Vector3 i = Inertia();
			return rot * new Vector3(l.x / i.x, l.y / i.y, l.z / i.z);
		}

		/// <summary>
		/// Diagonal inertia of a solid box the size of the body's colliders.
		/// </summary>

		Vector3 Inertia ()
		{
			Vector3 s = mExtent;
			float k = mass / 12f;
			return new Vector3(Mathf.Max(k * (s.y * s.y + s.z * s.z), 0.01f * mass),
				Mathf.Max(k * (s.x * s.x + s.z * s.z), 0.01f * mass),
				Mathf.Max(k * (s.x * s.x + s.y * s.y), 0.01f * mass));
		}
	}
}
