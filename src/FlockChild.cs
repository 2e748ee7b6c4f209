/*
 * One member of a Flock, moved only through Flock calling FrameUpdate. Each child heads for a
 * waypoint chosen within _spawnSphere of the flock's targetPos. It turns toward the waypoint at a
 * random damping rate and moves forward at a speed eased toward a random target. Wander, called on
 * waypoint arrival, at start or by Flock through Invoke, picks a new waypoint, damping, speed
 * target and animation speeds. Activate and Deactivate toggle only rendering and animation.
 */
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// The flock child boid - A single fish and its own properties / animations.
/// </summary>
public class FlockChild : MonoBehaviour
{
	[HideInInspector] public Flock flock;
	[HideInInspector] public float speed = 10f;

	public new Animation animation;
	public string[] clips;
	public new Renderer renderer;
	public Transform rollTransform;

	[System.NonSerialized] Transform cachedTransform;
	[System.NonSerialized] Vector3 mWaypoint;
	/// <summary>
	/// Grows by deltaTime while the waypoint is unreached and widens the arrival radius, so a child
	/// that keeps circling eventually accepts its waypoint.
	/// </summary>
	[System.NonSerialized] float mStuckTimer = 0;
	[System.NonSerialized] float mDamping;
	[System.NonSerialized] float mSpeedTarget;
	[System.NonSerialized] float mFactor;
	[System.NonSerialized] float mClipChange;
	[System.NonSerialized] int mCurrentClip;

	Vector3 randomPosition
	{
		get
		{
			Vector2 rand = Random.insideUnitCircle * flock._spawnSphere;
			Vector3 v = flock.targetPos;
			v.x += rand.x;
			v.z += rand.y;
			v.y += Random.Range(-flock._spawnSphereHeight, flock._spawnSphereHeight);
			return v;
		}
	}

	/// <summary>
	/// Cache references.
	/// </summary>

	void Awake ()
	{
		cachedTransform = transform;
	}

	/// <summary>
	/// Random start speed and rotation.
	/// We add a random start animation time instead of starting it at the exact same time.
	/// </summary>

	void Start ()
	{
		float scale = Random.Range(flock._minScale, flock._maxScale);
		cachedTransform.localScale = new Vector3(scale, scale, scale);
		cachedTransform.position = randomPosition;

		foreach (AnimationState state in animation)
		{
			// Random phase per animation state, so neighbouring children don't flap or swim in
			// step.
			state.time = Random.value * state.length;
		}

		speed = Random.Range(flock._minSpeed, flock._maxSpeed);
		Wander();

		Vector3 angles = cachedTransform.rotation.eulerAngles;
		// Random roll of up to ±25 degrees on the starting rotation.
		angles.z = Random.Range(-25f, 25f);
		transform.rotation = Quaternion.Euler(angles);

		if (clips != null && clips.Length > 0)
		{
			mCurrentClip = Random.Range(0, clips.Length);
			animation.Play(clips[mCurrentClip]);
			mClipChange = Time.time + Random.Range(4f, 6f);
		}
	}

	/// <summary>
	/// Activate the child.
	/// </summary>

	public void Activate ()
	{
		renderer.enabled = true;
		animation.enabled = true;
	}

	/// <summary>
	/// Deactivate the child.
	/// </summary>

	public void Deactivate ()
	{
		renderer.enabled = false;
		animation.enabled = false;
	}

	/// <summary>
	/// Frame-based logic for child's AI.
	/// </summary>

	public void FrameUpdate ()
	{
		float factor = Time.deltaTime;
		Vector3 pos = cachedTransform.position;

		if (clips != null && clips.Length > 1 && mClipChange < Time.time)
		{
			// Steps to a neighbouring clip index, wrapping at both ends, and cross-fades over one
			// second every 4 to 6 seconds.
			mCurrentClip += (Random.value < 0.5f) ? -1 : 1;

			if (mCurrentClip < 0) mCurrentClip = clips.Length - 1;
			else if (mCurrentClip >= clips.Length) mCurrentClip = 0;

			animation.CrossFade(clips[mCurrentClip], 1f);
			mClipChange = Time.time + Random.Range(4f, 6f);
		}

		//-- Check if close enough then change waypoint:
		if ((pos - mWaypoint).magnitude < flock._waypointDistance + mStuckTimer)
		{
			// Arrival radius is _waypointDistance plus mStuckTimer: after 2 seconds without
			// arriving, a radius of 1 becomes 3.
			Wander();
			mStuckTimer = 0; // this fish is probably "free"/not stuck at the waypoint.
		}
		else
			mStuckTimer += factor;

		//-- Random swimming to each waypoint using Slerp, which is a sphere interpolation:
		Vector3 newDir = mWaypoint - pos;
		Quaternion targetRot = Quaternion.LookRotation(newDir);
		// Turn rate scales with deltaTime and the per-waypoint damping, so a higher damping turns
		// faster.
		cachedTransform.rotation = Quaternion.Slerp(cachedTransform.rotation, targetRot, factor * mDamping);

		if (rollTransform)
		{
			float angle = Vector3.Angle(cachedTransform.forward, newDir);
			angle *= 0.5f;
			if (angle > 45f) angle = 45f;

			// Bank angle is half the heading error, capped at 45 degrees, with its sign taken from
			// which side the waypoint lies on.
			if (Vector3.Dot(cachedTransform.right, newDir) > 0f)
				angle = -angle;

			rollTransform.localRotation = Quaternion.Slerp(rollTransform.localRotation, Quaternion.Euler(0f, 0f, angle), factor * mDamping);
		}

		//-- Check if the fish achieve the position that the flock is headed towards - if so then:
		if (flock._childTriggerPos)
		{
			if ((pos - flock.targetPos).sqrMagnitude < 1f)
			{
				// Coming within 1 unit of the flock target makes the whole flock choose a new
				// target and re-target its children.
				flock.RandomWander(true);
			}
		}

		Vector3 forward = cachedTransform.forward;

		if (flock.type == Flock.Type.Bird)
		{
			Vector3 wind;
			float windSpeed;
			GameWind.GetAt(cachedTransform.position, out wind, out windSpeed, true);

			// dot: 1 = facing with the wind, 0 = sideways, -1 = against the wind
			float dot = Vector3.Dot(forward, wind);
			// Wind alignment is mapped from [-1, 1] to [0.75, 1.25], then blended toward 1 by
			// windSpeed; facing the wind at windSpeed 0.5 gives a factor of 1.125.
			dot = Mathf.Lerp(0.75f, 1.25f, dot * 0.5f + 0.5f);
			dot = Mathf.Lerp(1f, dot, windSpeed);
			cachedTransform.position += forward * (speed * factor) * dot;
		}
		else
		{
			cachedTransform.position += forward * (speed * factor);
		}

		if (mFactor < 1f)
		{
			// The ease rate is _acceleration while above the target speed and _brake while below
			// it; mFactor keeps growing, so speed reaches the target once mFactor hits 1.
			if (speed > mSpeedTarget)
			{
				mFactor += factor * flock._acceleration;
			}
			else
			{
				mFactor += factor * flock._brake;
			}
			speed = Mathf.Lerp(speed, mSpeedTarget, mFactor);
		}
	}

	/// <summary>
	/// Ask the child to head towards a new waypoint.
	/// </summary>

	void Wander ()
	{
		// Resetting mFactor restarts the speed easing toward the new mSpeedTarget.
		mFactor = 0f;
		mDamping = Random.Range(flock._minDamping, flock._maxDamping);
		mSpeedTarget = Random.Range(flock._minSpeed * flock._schoolSpeed, flock._maxSpeed * flock._schoolSpeed);
		mWaypoint = randomPosition;

		for (int i = 0, imax = (clips != null) ? clips.Length : 0; i < imax; ++i)
		{
			AnimationState state = animation[clips[i]];
			// Animation speed is multiplied by the school speed and the child's current speed, so
			// faster children animate faster.
			if (state != null) state.speed = Random.Range(flock._minAnimationSpeed, flock._maxAnimationSpeed) * flock._schoolSpeed * speed;
		}
	}
}
