// Stand-in for Unity's Collision, ContactPoint and RaycastHit: what collision messages and raycasts report.
namespace UnityEngine
{
	/// <summary>
	/// One point where two colliders touch.
	/// </summary>

	public struct ContactPoint
	{
		/// <summary>World position of the contact.</summary>
		public Vector3 point;
		/// <summary>Direction pushing the receiver away from the other collider.</summary>
		public Vector3 normal;
		/// <summary>The receiver's collider.</summary>
		public Collider thisCollider;
		/// <summary>The other collider.</summary>
		public Collider otherCollider;
	}

	/// <summary>
	/// What OnCollisionEnter/Exit receive: the other collider and how the two met.
	/// </summary>

	public class Collision
	{
		/// <summary>Receiver's velocity minus the other's.</summary>
		public Vector3 relativeVelocity;
		/// <summary>The other collider.</summary>
		public Collider collider;
		/// <summary>Contact points (one in the stand-in; none on exit).</summary>
		public ContactPoint[] contacts = new ContactPoint[0];

		/// <summary>The other collider's rigidbody (null for static colliders and the terrain).</summary>
		public Rigidbody rigidbody { get { return (collider != null) ? collider.attachedRigidbody : null; } }

		/// <summary>The other rigidbody's transform, or else the other collider's.</summary>
		public Transform transform { get { Rigidbody rb = rigidbody; return (rb != null) ? rb.transform : (collider != null ? collider.transform : null); } }

		/// <summary>The other rigidbody's object, or else the other collider's.</summary>
		public GameObject gameObject { get { Rigidbody rb = rigidbody; return (rb != null) ? rb.gameObject : (collider != null ? collider.gameObject : null); } }
	}

	/// <summary>
	/// Result of a raycast.
	/// </summary>

	public struct RaycastHit
	{
		/// <summary>World point hit.</summary>
		public Vector3 point;
		/// <summary>Surface normal at the point.</summary>
		public Vector3 normal;
		/// <summary>Distance from the ray's origin.</summary>
		public float distance;
		/// <summary>Collider hit (null for the water plane).</summary>
		public Collider collider;

		/// <summary>Rigidbody of the collider hit.</summary>
		public Rigidbody rigidbody { get { return (collider != null) ? collider.attachedRigidbody : null; } }

		/// <summary>The hit rigidbody's transform, or else the collider's.</summary>
		public Transform transform { get { Rigidbody rb = rigidbody; return (rb != null) ? rb.transform : (collider != null ? collider.transform : null); } }
	}
}
