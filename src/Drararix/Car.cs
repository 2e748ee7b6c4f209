using UnityEngine;
using TNet;

namespace Drararix
{
	/// <summary>
	/// Vehicle driven by an engine, steering and a brake. The driving physics lives in OnFixedUpdate.
	/// </summary>

	public abstract class Car : Vehicle
	{
		/// <summary>
		/// Forward acceleration at full throttle, in units per second squared.
		/// </summary>

		public float engineTorque = 4f;

		/// <summary>
		/// Deceleration when braking, in units per second squared.
		/// </summary>

		public float brakeTorque = 4f;

		/// <summary>
		/// Center of mass. Created at the root when not set.
		/// </summary>

		public Transform centerOfMass;

		/// <summary>
		/// Drag evaluated at 0.5 when standing, toward 0 at full speed forward and 1 at full speed in reverse.
		/// </summary>

		public AnimationCurve velocityDragCurve = new AnimationCurve(new Keyframe(0f, 0.3f), new Keyframe(0.5f, 0.2f), new Keyframe(1f, 0.3f));

		/// <summary>
		/// Extra drag once destroyed.
		/// </summary>

		public float destroyedVelDrag = 2f;
		public float destroyedAngDrag = 2f;

		/// <summary>
		/// Wake or dust emitters that follow the speed.
		/// </summary>

		public ParticleSystem[] dustEmitters;

		/// <summary>
		/// Other emitters, stopped when the vehicle explodes.
		/// </summary>

		public ParticleSystem[] variousEmitters;

		/// <summary>
		/// Objects disabled when the vehicle explodes.
		/// </summary>

		public GameObject[] disableOnExplosion;

		[System.NonSerialized] protected Color[] mEmitterColors;
		[System.NonSerialized] protected float mAlpha = 0f;
		[System.NonSerialized] protected bool mIsGrounded = false;
		[System.NonSerialized] protected Wheel[] mWheels;

		/// <summary>
		/// Acceleration the engine gives.
		/// </summary>

		protected virtual float effectiveEngineTorque { get { return engineTorque; } }

		/// <summary>
		/// Deceleration the brake gives.
		/// </summary>

		protected virtual float effectiveBrakeTorque { get { return brakeTorque; } }

		/// <summary>
		/// Steering angle at full lock, in degrees.
		/// </summary>

		public virtual float steeringWheelAngle { get { return 30f; } }

		/// <summary>
		/// Turning speed at a standstill, in radians per second.
		/// </summary>

		public virtual float stationaryTurning { get { return 1f; } }

		/// <summary>
		/// How close the vehicle is to its top speed: (speed / top speed) cubed. The engine's thrust fades as it nears 1.
		/// </summary>

		protected virtual float relativeTorque
		{
			get
			{
				float max = maximumSpeed;
				float val = (max != 0f) ? currentSpeed / max : 0f;
				return val * val * val;
			}
		}

		/// <summary>
		/// Whether the wheels stop turning in reverse.
		/// </summary>

		protected virtual bool freezeWheelRotationInReverse { get { return false; } }

		/// <summary>
		/// Whether steering flips in reverse, as with cars on roads.
		/// </summary>

		protected virtual bool flipTurningInReverse { get { return false; } }

		protected override void Awake ()
		{
			base.Awake();

			if (centerOfMass == null)
			{
				GameObject go = new GameObject("Center of Mass");
				centerOfMass = go.transform;
				centerOfMass.parent = mTrans;
				centerOfMass.localPosition = Vector3.zero;
				centerOfMass.localRotation = Quaternion.identity;
			}

			mWheels = GetComponentsInChildren<Wheel>();
		}

		/// <summary>
		/// Wait until the channel has been joined before starting.
		/// </summary>

		System.Collections.IEnumerator Start ()
		{
			while (TNManager.isJoiningChannel) yield return null;
			OnStart();
		}

		/// <summary>
		/// Called once after the channel has been joined.
		/// </summary>

		protected virtual void OnStart () { mRb.centerOfMass = centerOfMass.localPosition; }

		/// <summary>
		/// The owner reads its input, then the effects get updated.
		/// </summary>

		protected override void Update ()
		{
			base.Update();
			if (isMine) UpdateMoveAxes();
			OnUpdate();
		}

		/// <summary>
		/// Per-frame update of the effects.
		/// </summary>

		protected virtual void OnUpdate ()
		{
			UpdateWheelEmitters();
			UpdateEngineSound();
		}

		/// <summary>
		/// Read the driver's input into the movement axes.
		/// </summary>

		protected virtual void UpdateMoveAxes () { }

		/// <summary>
		/// Fade the emitters with the speed.
		/// </summary>

		protected virtual void UpdateWheelEmitters ()
		{
			float speed = Mathf.Clamp01(Mathf.Abs(relativeMovementSpeed));
			mAlpha = Mathf.Lerp(mAlpha, isActive ? speed : 0f, Time.deltaTime * 3f);
			UpdateEmitters(isActive, mAlpha);

			if (mWheels != null)
				for (int i = 0; i < mWheels.Length; ++i)
					mWheels[i].UpdateEmitter(mAlpha, isActive && mIsGrounded);
		}

		/// <summary>
		/// Turn the dust emitters on or off.
		/// </summary>

		protected virtual void UpdateEmitters (bool enable, float alpha)
		{
			if (dustEmitters != null)
				for (int i = 0; i < dustEmitters.Length; ++i)
					dustEmitters[i].enableEmission = enable && alpha > 0.01f;
		}

		/// <summary>
		/// Drive, then send the motion to others.
		/// </summary>

		protected virtual void FixedUpdate ()
		{
			if (!mRb.isKinematic) OnFixedUpdate();
			if (isActive && mNextSync < Time.time) Sync();
		}

		/// <summary>
		/// The driving physics: engine thrust that fades near the top speed, steering, turning in place and braking.
		/// </summary>

		protected virtual void OnFixedUpdate ()
		{
			if (!isActive) return;

			float speed = currentSpeed;
			Vector3 dir = flatForward;

			// Engine: thrust along the heading that fades as the speed nears its limit in that direction
			float power = effectiveEnginePower;

			if (power != 0f)
			{
				float rel = relativeTorque * Mathf.Sign(power);
				float thrust = power * effectiveEngineTorque * (1f - Mathf.Clamp01(rel));
				mRb.AddForce(dir * thrust, ForceMode.Acceleration);
			}

			// Steering: the yaw rate follows the wheel, growing with speed up to 2 units per second
			float steer = effectiveSteerPower;
			if (flipTurningInReverse && speed < 0f) steer = -steer;

			float yaw = mRb.angularVelocity.y;
			float targetYaw = steer * steeringWheelAngle * Mathf.Deg2Rad * Mathf.Clamp01(Mathf.Abs(speed) * 0.5f);

			// Steering never holds back a turn made in the steered direction (turning in place may be faster)
			if (steer == 0f || Mathf.Sign(yaw) != Mathf.Sign(steer) || Mathf.Abs(yaw) < Mathf.Abs(targetYaw))
				mRb.AddRelativeTorque(0f, (targetYaw - yaw) * 4f, 0f, ForceMode.Acceleration);

			// The hull grips the water sideways, so the motion follows the heading
			Vector3 side = mRb.velocity - dir * Vector3.Dot(mRb.velocity, dir);
			side.y = 0f;
			mRb.AddForce(side * -Mathf.Min(4f, 1f / Time.deltaTime), ForceMode.Acceleration);

			// Turning in place when slow
			if (steer != 0f && Mathf.Abs(relativeSpeed) < 1f) TurnInPlace(steer);

			// Brake: decelerate against the horizontal motion. Coasting without throttle also slows down
			// (GameShip gives a weaker brake torque when the brake is not held).
			if (brake || mBrakeRelease > Time.time || power == 0f)
			{
				Vector3 vel = mRb.velocity;
				vel.y = 0f;
				float mag = vel.magnitude;

				if (mag > 0.001f)
				{
					float decel = Mathf.Min(effectiveBrakeTorque, mag / Time.deltaTime);
					mRb.AddForce(vel * (-decel / mag), ForceMode.Acceleration);
				}
			}
		}

		/// <summary>
		/// Rotate toward the steered side without moving, up to the stationary turning speed.
		/// </summary>

		protected virtual void TurnInPlace (float turn)
		{
			float max = stationaryTurning;
			float yaw = mRb.angularVelocity.y;
			if (Mathf.Abs(yaw) < max) mRb.AddRelativeTorque(0f, turn * (1f - Mathf.Abs(relativeSpeed)) * max * 4f, 0f, ForceMode.Acceleration);
		}
	}
}
