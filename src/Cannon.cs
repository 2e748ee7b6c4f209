/*
 * Ballistics helpers plus aim and reload timing for one cannon. The static methods turn speed,
 * angle and target offset into ranges, pitches or launch velocities under Physics.gravity. An
 * instance tracks when it may aim and fire, and Fire returns a wind-adjusted launch velocity with
 * random spread. The expected order is to call Aim, wait for canFire, then call Fire.
 */
using UnityEngine;

/// <summary>
/// Utility class containing functionality common to both Battleships and Fortress Towers.
/// </summary>

public class Cannon
{
	public GameUnit unit;
	public Transform trans;
	public float maxYaw = 25f;

	float mFireTime = 0f;
	float mRechargeTime = 0f;

	public bool canAim { get { return mRechargeTime < Time.time; } }
	/// <summary>
	/// A fire time of zero means Aim has not been called since the last shot or Reset.
	/// </summary>
	public bool canFire { get { return mFireTime != 0f && mFireTime < Time.time; } }

	/// <summary>
	/// Calculate the maximum range of the projectile with the specified velocity and rotation.
	/// </summary>

	static public float CalculateMaxRange (float velocity, float pitch)
	{
		// Flat-ground range is v²·sin(2θ)/g: velocity 20 at 45 degrees with gravity -9.81 reaches
		// about 40.8.
		return velocity * velocity * Mathf.Sin(2f * pitch * Mathf.Deg2Rad) / -Physics.gravity.y;
	}

	/// <summary>
	/// Calculate the maximum range of the projectile with the specified velocity, rotation, and target height.
	/// </summary>

	static public float CalculateMaxRange (float velocity, float pitch, float height)
	{
		pitch *= Mathf.Deg2Rad;
		float g = -Physics.gravity.y;
		float range = (velocity * Mathf.Cos(pitch)) / g;
		float vy = velocity * Mathf.Sin(pitch);
		// Gives the range for landing at the given height; when the target is too high to reach,
		// the square root is clamped to zero and the result is the distance to the apex.
		range *= (vy + Mathf.Sqrt(Mathf.Max(0f, vy * vy - 2f * g * height)));
		return range;
	}

	/// <summary>
	/// Calculate the velocity vector needed to hit the specified target by tweaking the pitch.
	/// </summary>

	static public Vector3 CalculateMortarVelocity (Vector3 muzzlePos, Vector3 targetPos, float time = 2f)
	{
		Vector3 dir = targetPos - muzzlePos;
		float dy = dir.y;
		dir.y = 0f;
		float dist = dir.magnitude;
		dir *= 1f / dist;

		float vx = dist / time;
		float gravity = Physics.gravity.y;
		// Gravity is negative, so the half-g term adds lift: dist 20, dy 0 and time 2 give vx 10
		// and vy 9.81.
		float vy = dy / time - 0.5f * gravity * time;
		return Quaternion.LookRotation(dir) * new Vector3(0f, vy, vx);
	}

	/// <summary>
	/// Calculate the velocity vector needed to hit the specified target by tweaking the horizontal velocity.
	/// </summary>

	static public Vector3 CalculateBulletVelocity (Vector3 muzzlePos, Vector3 targetPos, float horizontalVelocity)
	{
		Vector3 dir = targetPos - muzzlePos;
		float dy = dir.y;
		dir.y = 0f;
		float dist = dir.magnitude;
		dir *= 1f / dist;

		// Flight time comes from the fixed horizontal speed instead of being passed in.
		float time = dist / horizontalVelocity;
		float gravity = Physics.gravity.y;
		float vy = dy / time - 0.5f * gravity * time;
		return Quaternion.LookRotation(dir) * new Vector3(0f, vy, horizontalVelocity);
	}

	/// <summary>
	/// Calculate the pitch necessary to hit the target at the specified coordinates (relative to the cannon).
	/// </summary>

	static public float CalculatePitch (float velocity, float dx, float dy)
	{
		float time = dx / velocity;
		float gravity = Physics.gravity.y;
		float velocityY = dy / time - 0.5f * gravity * time;
		// The needed vertical speed over velocity, taken as horizontal speed, gives the elevation;
		// 57.29578 converts radians to degrees.
		return 57.29578f * Mathf.Atan(velocityY / velocity);
	}

	/// <summary>
	/// Reset the timers.
	/// </summary>

	public void Reset ()
	{
		mFireTime = 0f;
		mRechargeTime = 0f;
	}

	/// <summary>
	/// Start aiming.
	/// </summary>

	public void Aim (float delay) { mFireTime = Time.time + delay; }

	/// <summary>
	/// See if the specified target position can be shot.
	/// </summary>

	public bool CanFireAt (Vector3 targetPos)
	{
		Vector3 dir = targetPos - trans.position;
		dir.y = 0f;
		float dist = dir.magnitude;
		// Targets less than 1 unit away horizontally are rejected; for the rest, the flat angle
		// from the barrel's forward must be under maxYaw.
		if (dist < 1f) return false;
		dir *= 1f / dist;
 
		Vector3 fwd = trans.rotation * Vector3.forward;
		fwd.y = 0f;
		fwd.Normalize();
		return Vector3.Angle(dir, fwd) < maxYaw;
	}

	/// <summary>
	/// Direction the cannon should fire in, as well as how long it should "recharge" until it can fire again.
	/// </summary>

	public Vector3 Fire (Vector3 targetPos, float baseVelocity, float baseDeviation, float baseRecharge, bool resetCooldown)
	{
		Vector3 dir = targetPos - trans.position;
		float dy = dir.y;
		dir.y = 0f;
		float dist = dir.magnitude;
		dir *= 1f / dist;

		// Wind should affect the velocity
		Vector3 windDir;
		float windSpeed;
		GameWind.GetAt(unit.position, out windDir, out windSpeed, false);
		// Velocity grows or shrinks by 10% per unit of wind speed, weighted by the dot product
		// with the firing direction.
		baseVelocity *= (1f + 0.1f * Vector3.Dot(dir, windDir) * windSpeed);

		// Calculate the pitch
		float pitch = CalculatePitch(baseVelocity, dist, dy);

		if (resetCooldown)
		{
			float t = Time.time;
			TNet.List<GameUnit> units = unit.weaponsRangeList;

			// Against a TargetDummy first in range the recharge is exact; otherwise it is jittered
			// by ±15%.
			if (units.size != 0 && units[0] is TargetDummy)
			{
				mRechargeTime = t + baseRecharge;
			}
			else
			{
				mRechargeTime = t + baseRecharge * Random.Range(0.85f, 1.15f);
			}

			// Clearing the fire time forces a new Aim before the next shot.
			mFireTime = 0f;
		}

		float devPitch = 0f, devYaw = 0f;

		if (baseDeviation > 0f)
		{
			devPitch = Random.Range(-baseDeviation * 0.4f, 0f);
			devYaw = Random.Range(-baseDeviation, baseDeviation);
		}

		// The elevation gets an extra 0 to 40% of baseDeviation upward, and the heading spreads by
		// up to ±baseDeviation degrees.
		return Quaternion.LookRotation(dir) * Quaternion.Euler(-pitch + devPitch, devYaw, 0f) * (Vector3.forward * baseVelocity);
	}
}
