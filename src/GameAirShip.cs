/*
 * Extends the ship with a hover mode, in which a networked flying flag drives a height blend from
 * 0 to 1. The blend scales clearance, sight range, top speed, brake torque, lift, wind push and
 * the hull offset. FixedUpdate hands control to the base ship physics once the blend is near zero
 * and the ship is not flying; otherwise it applies its own torque, tilt, lift and thrust, and
 * calls Sync when due. SyncNow and OnSyncShip carry position, heading, velocity and brake between
 * peers. Deaths and crashes above the water get a spin, a delayed self-destroy and a one-time
 * extra explosion.
 */
using UnityEngine;
using TNet;

/// <summary>
/// Game-specific ship logic. Only the server runs this part, unless the object is being controlled locally.
/// </summary>

public class GameAirShip : GameShip
{
	public Transform offset;
	public bool alwaysFlying;

	[System.NonSerialized] bool mFlying = false;
	/// <summary>
	/// mFlying is the target state, and mHeight eases toward 1 or 0 at 0.35 per second, so a full
	/// takeoff takes about 2.9 seconds.
	/// </summary>
	[System.NonSerialized] float mHeight = 0f;

	public string extraExplosionPrefab = "Prefabs/Explosion - Medium Ship";
	public float forwardForce = 3f;
	public float turnRate = 1f;
	public float forwardTilt = 1f;
	public float sidewaysTilt = 1f;
	public float strafePower = 0f;

	[Range(0f, 1f)] public float reverseSpeed = 0.65f;

	[System.NonSerialized] Vector2 mBodyTilt = Vector2.zero;
	[System.NonSerialized] float mTurn = 0f;
	/// <summary>
	/// Both flags are one-shot: they are cleared after the sunk splash and after the extra
	/// explosion.
	/// </summary>
	[System.NonSerialized] bool mNeedsSplash = true;
	/// <summary>
	/// Eases to 0 while braking and to 1 otherwise, scaling how much wind pushes the hovering ship.
	/// </summary>
	float mWindFactor = 1f;
	[System.NonSerialized] bool mExtraExplosion = true;

	/// <summary>
	/// Whether this airship is currently flying into the air.
	/// </summary>

	public bool isFlying
	{
		get
		{
			return mFlying;
		}
		set
		{
			// Only the owner can change the state. Target.OthersSaved also stores the call, so
			// players who join later receive it.
			if (mFlying != value && isMine)
			{
				mFlying = value;
				if (!value) StartCoroutine(LandingCheck());
				tno.Send("SetFlying", Target.OthersSaved, value);
			}
		}
	}

	/// <summary>
	/// All checks have passed, it's possible to land.
	/// </summary>

	public bool canLand { get { return (alwaysFlying || GameTools.SampleHeight(position) < -0.5f) && FindClosest(4f) == null; } }

	/// <summary>
	/// Polls every 0.15 s while descending. If landing becomes impossible, the ship returns to
	/// flight; otherwise it stops once the height drops below 0.1.
	/// </summary>
	System.Collections.IEnumerator LandingCheck ()
	{
		for (;;)
		{
			yield return new WaitForSeconds(0.15f);

			if (!canLand)
			{
				isFlying = true;
				break;
			}

			if (mHeight < 0.1f) break;
		}
	}

	[RFC]
	protected void SetFlying (bool val)
	{
		mFlying = val;
		// While joining a channel, the height snaps to its final value, so a saved state does not
		// replay the takeoff or landing.
		if (TNManager.isJoiningChannel) mHeight = val ? 1f : 0f;
	}

	/// <summary>
	/// At full height the clearance grows by 7.
	/// </summary>
	public override float effectiveClearance { get { return clearance + mHeight * 7f; } }
	public float hoveringHeight { get { return mHeight; } }
	/// <summary>
	/// At full height the sight range is at least 22.
	/// </summary>
	public override float sightRange { get { return Mathf.Max(base.sightRange, 18f + 4f * mHeight); } }

	public override float maximumSpeed
	{
		get
		{
			float val = base.maximumSpeed;
			// The speed ranges from half the base on water to 1.5 times the base at full height; a
			// height of 0.5 gives exactly the base.
			return Mathf.Lerp(val * 0.5f, val *1.5f, mHeight);
		}
	}

	protected override float GetMovementSpeed (float windStrength)
	{
		float s = GameConfig.maxSpeed;
		// The ship moves at 70% of the configured maximum in calm air and at full speed in wind
		// strength 1.
		return Mathf.Lerp(s * 0.7f, s, windStrength);
	}

	/// <summary>
	/// Brake torque determines how the ship decelerates.
	/// </summary>

	protected override float effectiveBrakeTorque
	{
		get
		{
			float val = base.effectiveBrakeTorque;
			if (player != null)
			{
				// Braking weakens only with a player aboard and above y 0.2, down to a quarter at
				// full height.
				if (position.y > 0.2f) val *= Mathf.Lerp(1f, 0.25f, mHeight);
			}
			return val;
		}
	}

	/// <summary>
	/// Update the engine sound effects.
	/// </summary>

	protected override void UpdateEngineSound ()
	{
		if (engineSound != null)
		{
			// An always-flying ship keeps at least 0.8 of its engine volume, even when still.
			float rel = alwaysFlying ? 0.8f + 0.2f * Mathf.Abs(relativeMovementSpeed) : Mathf.Abs(relativeMovementSpeed);
			float pitch = Time.deltaTime * 3f;
			float vol = isActive ? rel * NGUITools.soundVolume * mMaxVolume : 0f;
			// The volume eases toward the target at 3 per second. Below 0.01 it is set to zero,
			// and playback keeps running.
			rel = Mathf.Lerp(engineSound.volume, vol, pitch);

			if (rel > 0.01f)
			{
				engineSound.volume = rel;

				if (!engineSound.isPlaying)
				{
					engineSound.enabled = true;
					engineSound.loop = true;
					engineSound.Play();
				}
			}
			else engineSound.volume = 0f;
		}
	}

	/// <summary>
	/// Turn the ship in-place.
	/// </summary>

	protected override void TurnInPlace (float turn)
	{
		if (!isFlying)
		{
			base.TurnInPlace(turn);
			return;
		}

		float stationary = stationaryTurning;
		if (dockedTown != null && !isInCombat) stationary *= 4f; // Quick turning when docked in port
		// Damage slows turning: at secondaryHealth 0 the rate drops to between 0.75 and 0.25 of
		// itself, depending on challengeScale. It is then capped at max(1.5, 1.2 * scaleMobility).
		stationary = Mathf.Lerp(stationary * Mathf.Lerp(0.75f, 0.25f, GameConfig.challengeScale), stationary, secondaryHealth);
		float maxTurn = Mathf.Max(1.5f, 1.2f * scaleMobility);
		if (stationary > maxTurn) stationary = maxTurn;

		// The torque fades linearly as the spin approaches the cap: mag 0 gives 20 * mass * turn,
		// and mag 1 or more gives nothing. Forward speed reduces it further.
		float mag = Mathf.Abs(mRb.angularVelocity.y / stationary);
		mRb.AddRelativeTorque(0f, turn * (1f - Mathf.Abs(relativeSpeed)) * Mathf.Lerp(20f, 0f, mag) * mRb.mass, 0f);
	}

	protected override void FixedUpdate ()
	{
		float lastHeight = mHeight;
		mHeight = Mathf.MoveTowards(mHeight, mFlying ? 1f : 0f, Time.deltaTime * 0.35f);

		if (!alwaysFlying && GameAudio.instance != null)
		{
			// Each crossing of 0.1 between frames fires its effect once; the landing effect fires
			// going down, the liftoff effect going up.
			if (GameAudio.instance.landInWater != null &&
				mHeight < 0.1f && lastHeight >= 0.1f)
			{
				GameTools.PlaySound(GameAudio.instance.landInWater, 1f, Random.Range(0.75f, 0.85f), mTrans.position, false, 128);

				Vector3 pos = position;
				pos.y = 0f;
				GameObject go = Drararix.DynamicRoot.Create("Prefabs/Landing Effect", pos, Quaternion.LookRotation(flatForward));

				if (go != null)
				{
					FollowTarget ft = go.GetComponent<FollowTarget>();
					// The effect follows the offset transform, so it stays under the lowered hull.
					ft.target = offset;
					Drararix.DynamicRoot.Destroy(go, 4f);
				}
			}

			if (GameAudio.instance.liftoffFromWater != null &&
				mHeight > 0.1f && lastHeight <= 0.1f)
			{
				GameTools.PlaySound(GameAudio.instance.liftoffFromWater, 1f, Random.Range(0.75f, 0.85f), mTrans.position, false, 128);

				Vector3 pos = position;
				pos.y = 0f;
				GameObject go = Drararix.DynamicRoot.Create("Prefabs/Takeoff Effect", pos, Quaternion.LookRotation(flatForward));

				if (go != null)
				{
					FollowTarget ft = go.GetComponent<FollowTarget>();
					ft.target = offset;
					Drararix.DynamicRoot.Destroy(go, 4f);
				}
			}
		}

		// Automatically adjust the offset in accordance to hovering height
		if (offset != null)
		{
			Vector3 off = offset.localPosition;
			// The visual offset drops up to 2 units as the ship rises.
			off.y = Mathf.Lerp(0f, -2f, mHeight);
			offset.localPosition = off;
		}

		// A landed ship uses plain water physics and blocks navigation again.
		if (!mFlying && !alwaysFlying && mHeight < 0.15f)
		{
			if (obstacle != null) obstacle.isActive = true;
			base.FixedUpdate();
			return;
		}

		if (obstacle != null) obstacle.isActive = !mFlying;

		mIsGrounded = false;
		bool active = isActive;
		Vector3 pos2 = mTrans.position;

		Vector3 dir;
		float windStrength;
		GameWind.GetAt(position, out dir, out windStrength, true);

		Vector3 angle = mRb.rotation.eulerAngles;
		Quaternion rot = Quaternion.Euler(0f, angle.y, 0f);

		// Ship is inactive -- stay level on the water
		if (!active)
		{
			// An inactive ship levels its pitch and roll, faster the higher it hovers.
			rot = Quaternion.Slerp(mRb.rotation, rot, Time.deltaTime * (alwaysFlying ? 4f : mHeight * 4f));
			mRb.MoveRotation(rot);

			// Ship is sunk -- kill all horizontal motion
			if (obstacle != null) obstacle.isActive = true;

			// The ship is treated as sunk once it falls below 0.15: it explodes and splashes once,
			// and drag of 30 smothers any motion.
			if (mTrans.position.y < 0.15f)
			{
				if (mExtraExplosion) ExtraExplosion();

				if (mNeedsSplash)
				{
					mNeedsSplash = false;
					Vector3 p = position;
					p.y = 0f;
					GameObject splash = Drararix.DynamicRoot.Create("Prefabs/Splash - Huge", p, Quaternion.LookRotation(flatForward));
					if (splash != null) Drararix.DynamicRoot.Destroy(splash, 7f);
					if (!mRb.isKinematic) mRb.velocity = Vector3.zero;
				}
				mRb.drag = 30f;
				mRb.angularDrag = 3f;
			}
			return;
		}

		mRb.drag = 1f;
		mRb.angularDrag = 3f;

		if (offset != null)
		{
			Vector3 com = centerOfMass.position;
			Vector3 height = com;
			height.y += Mathf.Lerp(0f, -2f, mHeight);
			// The centre of mass is lowered by up to 2 units with height, converted to local space
			// as the rigidbody expects.
			mRb.centerOfMass = mTrans.InverseTransformPoint(Vector3.Lerp(com, height, mHeight));
		}

		float delta = Time.deltaTime;
		float fwd = relativeMovementSpeed;
		float fwdAbs = Mathf.Abs(fwd);
		float steer = Mathf.Clamp(effectiveSteerPower, -1f, 1f);
		bool shiftOn = isShiftHeld;
		// Strafing needs flight, a nonzero strafePower, Shift held and sideways input; it cancels
		// steering.
		bool strafe = isFlying && strafePower != 0f && shiftOn && Mathf.Abs(mMove.x) > 0.1f;
		if (strafe) steer = 0f;

		// The roll comes from strafe input, fading with speed, or from steering, growing with
		// speed. For example, steer 1 at full speed gives 40 * sidewaysTilt degrees.
		float bodyDelta = strafe ? 20f * sidewaysTilt * mMove.x * (1f - fwdAbs) : steer * 40f * sidewaysTilt * fwdAbs;
		mBodyTilt.x = Mathf.Lerp(mBodyTilt.x, bodyDelta, delta);

		// Turn in place
		float targetTurn = turnRate * stationaryTurningMultiplier * stationaryTurning * Mathf.Lerp(steer * 0.75f, steer, Mathf.Max(0f, fwdAbs));
		// The turn target is clamped to ±2 and then smoothed at 4 per second.
		if (targetTurn < -2f) targetTurn = -2f;
		else if (targetTurn > 2f) targetTurn = 2f;
		mTurn = Mathf.Lerp(mTurn, targetTurn, delta * 4f);
		mRb.AddRelativeTorque(0f, mTurn * mRb.mass * 10f, 0f, ForceMode.Force);

		// Forward motion
		Vector3 dir2 = flatForward;


		// Forward tilt
		float behind = SampleHeight(pos2 - dir2 * 2.25f);
		// Terrain heights 2.25 units behind and ahead give the slope. The drop is scaled by -0.1,
		// so rising ground ahead pitches the nose.
		float middle = SampleHeight(pos2);
		float ahead = SampleHeight(pos2 + dir2 * 2.25f);
		float tilt = ahead - behind;
		float targetTilt = -tilt * 0.1f;

		if (Mathf.Abs(targetTilt) > 0.001f)
		{
			targetTilt = Mathf.Clamp(targetTilt, -1f, 1f);
			// 57.29578 converts radians to degrees. The pitch grows with speed and forwardTilt.
			mBodyTilt.y = Mathf.Lerp(mBodyTilt.y, 57.29578f * Mathf.Asin(targetTilt) * fwdAbs * 1.5f * forwardTilt, delta);
		}
		else mBodyTilt.y = Mathf.Lerp(mBodyTilt.y, 0f, delta);

		rot = Quaternion.Euler(mBodyTilt.y, angle.y, -mBodyTilt.x);
		rot = Quaternion.Slerp(mRb.rotation, rot, Time.deltaTime * (alwaysFlying ? 4f : mHeight * 4f));
		mRb.MoveRotation(rot);

		// NOTE: This code will not work if we allow free movement in Y
		float predicted = (fwd < 0f) ? Mathf.Lerp(middle, behind, -fwd) : Mathf.Lerp(middle, ahead, fwd);
		predicted = pos2.y - predicted;

		// Accurately track the height
		float approxOffset = Mathf.Clamp01(( Mathf.Lerp(pos2.y, predicted, 0.5f) * 0.825f + 1f) / (2f + mHeight * 6f));

		// Apply a force to move the ship up
		float force = 1f - approxOffset;

		Quaternion dir3 = Quaternion.LookRotation(dir2);

		if (force > 0.001f)
		{
			force *= force;
			force = Mathf.Lerp(10f, 80f, force);

			// The ship should weigh very little
			force *= mRb.mass;
			mRb.AddForce(dir3 * (Vector3.up * force));
		}

		if (strafe)
		{
			// Strafe thrust weakens as forward or backward input grows.
			float strafeForce = strafePower * mRb.mass * mMove.x * (1f - Mathf.Abs(mMove.y));
			mRb.AddForce(dir3 * (Vector3.right * strafeForce));
		}

		// fwd becomes the fourth power of relative speed, so thrust fades near top speed. At 0.9,
		// 0.656 of the thrust is removed.
		fwd *= fwd;
		fwd *= fwd;

		// Health scales the thrust between 0.65 and 1, and height scales it between 0.2 and 1.
		float speedFactor = mMove.y * (0.65f + health * 0.35f);
		speedFactor *= 0.2f + 0.8f * mHeight;

		if (mMove.y < 0f) speedFactor *= reverseSpeed;

		// Only much lower winds have any effect on airships
		if (pos2.y > 2f) windStrength = Mathf.Lerp(windStrength, 0f, Mathf.Clamp01(0.2f * (pos2.y - 2f)));

		// Final forward force
		Vector3 desired = (dir2 * speedFactor * forwardForce * mRb.mass) * (1f - fwd);

		mWindFactor = Mathf.MoveTowards(mWindFactor, brake ? 0f : 1f, Time.deltaTime * 2f);
		// The wind push grows with the square of height and vanishes while braking.
		desired += dir * (mRb.mass * windStrength * mHeight * mHeight * 1.5f * mWindFactor);
		mRb.AddForce(desired);

		if (isMine)
		{
			TravelCheck();
		}
		if (mNextSync < Time.time) Sync();
	}

	static float SampleHeight (Vector3 pos, float min = 0f)
	{
		float h = GameTools.SampleHeight(pos);
		return (h < min) ? min : h;
	}

	protected override void OnUpdate ()
	{
		// Above 0.15 the emitters are turned off, which skips the water effects.
		if (mHeight > 0.15f) UpdateEmitters(false, 0f);
		else base.OnUpdate();
	}

	protected override void OnCreateExplosion ()
	{
		if (!explodesOnDeath)
		{
			DisableObjectsOnExplosion();
			return;
		}

		// A ship that dies low uses the normal explosion and gives up the extra one.
		if (position.y < 0.2f)
		{
			mExtraExplosion = false;
			base.OnCreateExplosion();
			return;
		}

		DamageNearbyShips(offset.position);
		DisableObjectsOnExplosion();

		if (explosionPrefab != null)
		{
			GameObject go = Drararix.DynamicRoot.Create(explosionPrefab, offset.position, Quaternion.LookRotation(mTrans.forward), false);
			Destroy(go, 4f);
		}
	}

	protected override void PlayDeathAnimation (bool eligibleForItems)
	{
		if (mTrans.position.y < 0.2f)
		{
			base.PlayDeathAnimation(eligibleForItems);
			return;
		}

		// A ship that dies in the air spins at random, loses its colliders and falls. The owner
		// destroys it after 12 s.
		if (!mRb.isKinematic) mRb.angularVelocity = new Vector3(Random.Range(-2f, 2f), Random.Range(-2f, 2f), Random.Range(-2f, 2f));
		Collider[] cols = GetComponentsInChildren<Collider>();
		foreach (Collider col in cols) col.enabled = false;
		if (discoveredByPlayer) StartCoroutine(DelayedLoot(eligibleForItems));
		StartCoroutine(DestroyAirShip());
	}

	System.Collections.IEnumerator DestroyAirShip ()
	{
		yield return new WaitForSeconds(12f);
		if (tno.isMine) DestroySelf();
	}

	protected override void OnCollisionEnter (Collision col)
	{
		if (isActive)
		{
			// An active ship ignores hits against the water collider.
			if (col.gameObject.name == "Water Collider") return;
			base.OnCollisionEnter(col);
		}
		else if (col.gameObject.GetComponent<Projectile>() == null)
		{
			ExtraExplosion();
		}
	}

	protected void ExtraExplosion ()
	{
		// The explosion runs once: it hides the ship, explodes at the offset and freezes the
		// rigidbody.
		if (explodesOnDeath && mExtraExplosion)
		{
			mExtraExplosion = false;
			Renderer[] rends = GetComponentsInChildren<Renderer>();
			foreach (Renderer r in rends) r.enabled = false;
			Collider[] cols = GetComponentsInChildren<Collider>();
			foreach (Collider c in cols) c.enabled = false;

			if (!string.IsNullOrEmpty(extraExplosionPrefab))
			{
				DamageNearbyShips(offset.position);
				GameObject go = Drararix.DynamicRoot.Create(extraExplosionPrefab, offset.position, Quaternion.LookRotation(mTrans.forward));
				Destroy(go, 4f);
			}
			mRb.isKinematic = true;
		}
	}

	/// <summary>
	/// Force-sync the ship's physical properties.
	/// </summary>

	protected override void SyncNow ()
	{
		if (isActive)
		{
			Vector3 pos = mTrans.position;
			Vector3 vel = mRb.velocity;
			float angle = mTrans.rotation.eulerAngles.y;
			// RFC 26 is received by OnSyncShip.
			tno.Send(26, Target.OthersSaved, pos, angle, vel, brake);
		}
	}

	[RFC(26)]
	protected void OnSyncShip (Vector3 pos, float angle, Vector3 vel, bool br)
	{
		// Pitch and roll stay local, and only the yaw comes from the sender.
		Vector3 rot = mTrans.rotation.eulerAngles;
		rot.y = angle;
		brake = br;
		MoveLocal(pos, Quaternion.Euler(rot), vel);
	}

	public override bool CanBeRepairedBy (GameUnit unit)
	{
		// A flying ship can be repaired only where it could land.
		return base.CanBeRepairedBy(unit) && (!isFlying || canLand);
	}
}
