using UnityEngine;
using TNet;

namespace Drararix
{
	/// <summary>
	/// A unit that moves with a rigidbody: it has movement axes, a brake, explodes when destroyed and syncs its motion.
	/// </summary>

	[RequireComponent(typeof(Rigidbody))]
	public abstract class Vehicle : GameUnit
	{
		// How often the owner sends the vehicle's motion to others.
		const float syncInterval = 0.5f;

		/// <summary>
		/// Explosion created when the vehicle gets destroyed. May be null.
		/// </summary>

		public GameObject explosionPrefab;

		/// <summary>
		/// Engine sound, its volume following the speed.
		/// </summary>

		public AudioSource engineSound;

		[System.NonSerialized] protected Rigidbody mRb;
		[System.NonSerialized] protected Vector2 mMove;
		[System.NonSerialized] protected float mBrakeRelease = 0f;
		[System.NonSerialized] protected float mNextSync = 0f;
		[System.NonSerialized] protected float mMaxVolume = 1f;

		/// <summary>
		/// Movement axes: X is steering, Y is the throttle.
		/// </summary>

		public Vector2 moveAxis { get { return mMove; } set { mMove = value; } }

		/// <summary>
		/// Throttle, -1 to 1.
		/// </summary>

		public float baseEnginePower { get { return mMove.y; } set { mMove.y = value; } }

		/// <summary>
		/// Steering, -1 (left) to 1 (right).
		/// </summary>

		public float baseSteerPower { get { return mMove.x; } set { mMove.x = value; } }

		/// <summary>
		/// Throttle actually applied.
		/// </summary>

		public virtual float effectiveEnginePower { get { return mMove.y; } }

		/// <summary>
		/// Steering actually applied.
		/// </summary>

		public virtual float effectiveSteerPower { get { return mMove.x; } }

		/// <summary>
		/// Whether the brake is held.
		/// </summary>

		public bool brake { get; set; }

		/// <summary>
		/// Cut the throttle and hold the brake for a moment.
		/// </summary>

		public virtual void ForceBrake ()
		{
			mMove.y = 0f;
			mBrakeRelease = Time.time + 1f;
		}

		/// <summary>
		/// Whether the vehicle is driven by a player.
		/// </summary>

		public virtual bool playerControlled { get { return player != null; } }

		/// <summary>
		/// Top speed (5 units per second).
		/// </summary>

		public virtual float maximumSpeed { get { return 5f; } }

		/// <summary>
		/// Speed relative to the top speed, -1 to 1.
		/// </summary>

		protected virtual float relativeSpeed
		{
			get
			{
				float max = maximumSpeed;
				return (max != 0f) ? Mathf.Clamp(currentSpeed / max, -1f, 1f) : 0f;
			}
		}

		/// <summary>
		/// Signed speed relative to the top speed, -1 to 1.
		/// </summary>

		public float relativeMovementSpeed { get { return relativeSpeed; } }

		/// <summary>
		/// Signed forward speed in units per second.
		/// </summary>

		public float currentSpeed { get { return (mRb != null) ? Vector3.Dot(mRb.velocity, flatForward) : 0f; } }

		/// <summary>
		/// Current velocity.
		/// </summary>

		public Vector3 movementVelocity { get { return (mRb != null) ? mRb.velocity : Vector3.zero; } }

		/// <summary>
		/// Direction the vehicle is facing.
		/// </summary>

		public Vector3 forward { get { return mTrans.forward; } }

		/// <summary>
		/// Direction the vehicle is facing, flattened onto the horizontal plane.
		/// </summary>

		public Vector3 flatForward
		{
			get
			{
				Vector3 dir = mTrans.forward;
				dir.y = 0f;
				return (dir.sqrMagnitude > 0.0001f) ? dir.normalized : Vector3.forward;
			}
		}

		/// <summary>
		/// Setting it to 'false' destroys the vehicle.
		/// </summary>

		public override bool isActive
		{
			get
			{
				return base.isActive;
			}
			set
			{
				if (value) base.isActive = true;
				else if (isActive) Explode();
			}
		}

		/// <summary>
		/// Find a random spot in open water to spawn a vehicle, facing the center of the zone. By default it lies near the zone's
		/// edge, otherwise anywhere; it can be kept away from players' ships.
		/// </summary>

		static public bool GetRandomSpawnPosition (out Vector3 pos, out float angle, bool awayFromPlayers = false, bool atEdge = true)
		{
			float half = ZoneCreator.terrainSize * 0.5f;

			for (int attempt = 0; attempt < 20; ++attempt)
			{
				if (atEdge)
				{
					float a = Random.Range(0f, Mathf.PI * 2f);
					pos = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * (half - 8f);
				}
				else pos = new Vector3(Random.Range(-half, half), 0f, Random.Range(-half, half)) * 0.8f;

				// Open water only
				if (GameTools.SampleHeight(pos) > -1f) continue;

				if (awayFromPlayers)
				{
					bool close = false;

					for (int i = 0; i < GameShip.list.size; ++i)
					{
						GameShip s = GameShip.list.buffer[i];

						if (s.player != null && (s.position - pos).sqrMagnitude < 30f * 30f)
						{
							close = true;
							break;
						}
					}
					if (close) continue;
				}

				angle = Quaternion.LookRotation(-pos).eulerAngles.y;
				return true;
			}

			pos = Vector3.zero;
			angle = 0f;
			return false;
		}

		protected override void Awake ()
		{
			base.Awake();
			mRb = GetComponent<Rigidbody>();
			if (engineSound != null) mMaxVolume = engineSound.volume;
		}

		/// <summary>
		/// Push the vehicle away from the explosion.
		/// </summary>

		public virtual void AddExplosionForce (float force, Vector3 pos, float forceRadius)
		{
			if (isActive) mRb.AddExplosionForce(force, pos, forceRadius);
		}

		/// <summary>
		/// Destroy the vehicle on all clients.
		/// </summary>

		public void Explode () { tno.Send("OnExplode", Target.All); }

		[RFC] protected void OnExplode ()
		{
			if (!base.isActive) return;
			base.isActive = false;
			OnCreateExplosion();
			OnDeath(this);
		}

		/// <summary>
		/// Create the explosion effect.
		/// </summary>

		protected virtual void OnCreateExplosion ()
		{
			if (explosionPrefab != null)
			{
				GameObject go = DynamicRoot.Create(explosionPrefab, mTrans.position, mTrans.rotation, false);
				Destroy(go, 4f);
			}
		}

		/// <summary>
		/// Notification of the vehicle's death.
		/// </summary>

		protected virtual void OnDeath (Vehicle v)
		{
			health = 0f;
			if (onKill != null) onKill(this);
		}

		/// <summary>
		/// Notification of the vehicle coming back after death.
		/// </summary>

		protected virtual void OnRespawn (Vehicle v) { base.isActive = true; }

		/// <summary>
		/// Send the motion to the other clients, if the vehicle is ours, and schedule the next sync.
		/// </summary>

		protected void Sync ()
		{
			if (isMine) SyncNow();
			mNextSync = Time.time + syncInterval;
		}

		/// <summary>
		/// Send the motion to the other clients right away.
		/// </summary>

		protected virtual void SyncNow () { }

		/// <summary>
		/// Apply the motion sent by the vehicle's owner.
		/// </summary>

		protected void MoveLocal (Vector3 pos, Quaternion rot, Vector3 vel)
		{
			mTrans.position = pos;
			mTrans.rotation = rot;
			mRb.position = pos;
			mRb.rotation = rot;
			mRb.velocity = vel;
		}

		/// <summary>
		/// The engine gets louder with speed.
		/// </summary>

		protected virtual void UpdateEngineSound ()
		{
			if (engineSound != null)
				engineSound.volume = Mathf.Lerp(engineSound.volume, isActive ? Mathf.Abs(relativeMovementSpeed) * mMaxVolume : 0f, Time.deltaTime * 3f);
		}
	}
}
