/*
 * Spawns a flock of fish or birds as children of this object and drives them. Start waits for the
 * zone and main camera, picks a target point, instantiates _childAmount FlockChild prefabs and
 * starts two timers. The first is UpdateVisibility every 0.2 seconds, which sets how many children
 * are active from graphics quality and hides all of them when the camera looks too far away. The
 * second is the RandomPosition/RandomWander chain, which moves targetPos and tells children to
 * pick new waypoints. Update advances only the active children, and children read the public
 * tuning fields and targetPos every time they choose a waypoint.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Flock Manager class which is responsible for instantiating childs inside of the current gameobject coordinate system.
/// The childs are instantiated with their local position which is relative to the flock parent position.
/// </summary>
public class Flock : MonoBehaviour
{
	public enum Type { Fish, Bird };

	/// <summary>
	/// Graphics quality range over which the number of visible children grows from a quarter of the flock to all of it.
	/// Below the first value no children are shown.
	/// </summary>
	public Vector2 desktopRange = new Vector2(0.24f, 0.74f);
	/// <summary>
	/// Only mobileRange is read in UpdateVisibility; with (0.24, 0.74), quality 0.49 gives 0.625 of
	/// the flock, or 156 of 250 children.
	/// </summary>
	public Vector2 mobileRange = new Vector2(0.24f, 0.74f);

	public Type type;

	/// <summary>
	/// Prefab instantiated for each child, and the number of children in the flock.
	/// </summary>
	public GameObject _childPrefab;
	public int _childAmount = 250;

	/// <summary>
	/// Horizontal radius and vertical range around the flock's target position
	/// within which children spawn and pick their waypoints.
	/// </summary>
	public float _spawnSphere = 3;
	public float _spawnSphereHeight = 1.5f;

	/// <summary>
	/// Upper bound of the random speed multiplier that is applied to the entire flock,
	/// so the whole flock doesn't move with the same speed.
	/// </summary>
	public float _childSpeedMultipler = 2;

	/// <summary>
	/// The speed property is completly randomized between the _minSpeed and _maxSpeed.
	/// </summary>
	public float _minSpeed = 6;
	public float _maxSpeed = 10;

	/// <summary>
	/// The scale is the scale modulation for each fish. It's completly randomized between _minScale and _maxScale.
	/// 1 is the normal scale and is default.
	/// </summary>
	public float _minScale = .7f;
	public float _maxScale = 1f;

	/// <summary>
	/// Controls how soft the fishes will turn to face another direction.
	/// Each new waypoint picks a new random damping.
	/// </summary>
	public float _minDamping = 1f;
	public float _maxDamping = 2;

	/// <summary>
	/// The distance at which the fish considers its waypoint reached.
	/// 1 is default and fine tuned.
	/// </summary>
	public float _waypointDistance = 1;

	/// <summary>
	/// Animation speed will change the speed of the actual swim animation.
	/// Animation will update its speed relative to the flocks current speed.
	/// </summary>
	public float _minAnimationSpeed = 2;
	public float _maxAnimationSpeed = 4;

	/// <summary>
	/// Used to create a bound for the fishes. So they swim in a more restricted "aquarium".
	/// This is the main target position which all fishes will take into consideration and swim relative too.
	/// If child trigger pos is used, then this variable is important because the trigger zone uses this position
	/// to calculate new position.
	/// </summary>
	[System.NonSerialized] public Vector3 targetPos;

	/// <summary>
	/// Random flock position. Set this if you want the flock to set a new TargetPos(the center variable).
	/// </summary>
	public bool _autoRandomPosition;

	/// <summary>
	/// This is the time between the randomizing of the new flock position.
	/// We choose a new time between the smallest and the longest time.
	/// </summary>
	public float _randomPositionTimerMax = 10;
	public float _randomPositionTimerMin = 4;
	
	/// <summary>
	/// When a child (fish) comes close to the target position, the fish will trigger a new position change. 
	/// This will control how quick the flock change the targetpos(center variable).
	/// </summary>
	public bool _childTriggerPos;

	/// <summary>
	/// True to force waypoints on all child.
	/// </summary>
	public bool _forceChildWaypoints;

	/// <summary>
	/// Used to "accelerate" the speed of the flock up to its target speed.
	/// We do this because if a flock gets too close to _targetPos, the fish will instantly change the speed from
	/// fast too slow. To make it look more nature, we accelerate back up to its target speed over a curve.
	/// The curve is a fake curve, linear speed but we choose how fast to reach it. (_acceleration is the timing)
	/// </summary>
	public float _acceleration = 0.025f;
	public float _brake = 0.01f;

	/// <summary>
	/// Horizontal radius and vertical range around the flock object within which a new targetPos is
	/// chosen; children then scatter within _spawnSphere of that point.
	/// </summary>
	public int _positionSphere = 25;
	public int _positionSphereHeight = 5;

	/// <summary>
	/// Current speed multiplier of the whole flock.
	/// </summary>
	public float _schoolSpeed;
	
	[System.NonSerialized] Transform mTrans;
	[System.NonSerialized] List<FlockChild> mChildren = new List<FlockChild>();
	[System.NonSerialized] Transform mCamTrans;
	[System.NonSerialized] Plane mPlane;
	/// <summary>
	/// Number of children currently shown; children [0, mLast) are active and updated, the rest are
	/// hidden.
	/// </summary>
	[System.NonSerialized] int mLast = 0;
	/// <summary>
	/// Starting at -1 forces the first UpdateVisibility call to compute mLast, because
	/// GraphicsQuality.level can't match it.
	/// </summary>
	[System.NonSerialized] float mLastGraphics = -1f;
	[System.NonSerialized] bool mCulled = false;
	[System.NonSerialized] bool mUltra = false;
	public float _forcedRandomDelay = 1.5f;

	/// <summary>
	/// Cached once for all flocks; -1 means the layer name has not been looked up yet.
	/// </summary>
	static int mBirdLayer = -1;

	/// <summary>
	/// Random destination around the flock, snapped to a valid node for fish and kept at a low altitude for birds.
	/// </summary>

	Vector3 randomPosition
	{
		get
		{
			// Example for birds: terrain height 6 gives 6 + 4 = 10, capped to 8; over water the
			// height is floored to 0, giving 4.
			Vector2 rand = Random.insideUnitCircle * _positionSphere;
			Vector3 pos = mTrans.position;
			pos.x += rand.x;
			pos.z += rand.y;
			pos.y += Random.Range(-_positionSphereHeight, _positionSphereHeight);

			if (type == Type.Fish)
			{
				if (Pathfinding.instance != null)
				{
					// For fish only x and z are snapped to the closest valid node; the random y is
					// kept.
					PFNode node = Pathfinding.instance.FindClosestValidNode(pos, float.MinValue, -1f, true, false, true);

					if (node != null)
					{
						pos.x = node.pos.x;
						pos.z = node.pos.z;
					}
				}
			}
			else if (type == Type.Bird)
			{
				pos.y = GameTools.SampleHeight(pos);
				if (pos.y < 0f) pos.y = 0f;
				pos.y += 4f;

				if (pos.y > 8f)
					pos.y = 8f;
			}
			return pos;
		}
	}

	/// <summary>
	/// We instantiate the Childs.
	/// </summary>

	System.Collections.IEnumerator Start ()
	{
		while (!GameZone.isReady) yield return null;

		// The transform is cached only after the zone is ready, so no other method that uses
		// mTrans may run before this point.
		mTrans = transform;
		mPlane = new Plane(Vector3.up, 0f);

		if (mBirdLayer == -1) mBirdLayer = LayerMask.NameToLayer("Bird");
		while (Camera.main == null) yield return null;
		mCamTrans = Camera.main.transform;

		// targetPos must be set before children are created, because each child's Start places it
		// around targetPos.
		targetPos = randomPosition;
		_schoolSpeed = Random.Range(1f, _childSpeedMultipler);

		for (int i = 0; i < _childAmount; i++)
		{
			GameObject go = Instantiate(_childPrefab) as GameObject;
			go.transform.parent = mTrans;
			FlockChild child = go.GetComponent<FlockChild>();
			child.flock = this;
			mChildren.Add(child);
		}
		// With force false this only schedules the first RandomPosition; children choose their own
		// first waypoint in their Start.
		RandomWander(false);
		UpdateVisibility();
		InvokeRepeating("UpdateVisibility", 0.2f, 0.2f);
	}

	/// <summary>
	/// Update the render settings based on whether the camera can see this flock.
	/// </summary>

	void UpdateVisibility()
	{
		bool change = false;
		float val = GraphicsQuality.level;

		if (mLastGraphics != val)
		{
			float visibility = 0f;

			mLastGraphics = val;

			if (val > 0f)
			{
				if (val >= mobileRange.x)
				{
					float width = mobileRange.y - mobileRange.x;

					if (width > 0f)
					{
						visibility = Mathf.Lerp(0.25f, 1f, (val - mobileRange.x) / width);
					}
					else
					{
						visibility = 1f;
					}
				}
			}
			change = true;
			// Below mobileRange.x, or at quality 0, visibility stays 0 and the whole flock is
			// hidden.
			mLast = Mathf.RoundToInt(mChildren.Count * visibility);
		}

		if (mLast == 0)
		{
			if (!mCulled)
			{
				// mCulled is set here so the later comparison with wasCulled re-activates children
				// once quality rises again.
				mCulled = true;

				for (int i = 0, imax = mChildren.Count; i < imax; ++i)
				{
					mChildren[i].Deactivate();
				}
			}
			return;
		}

		if (type == Type.Bird)
		{
			if (val > 0.8f)
			{
				// Above quality 0.8 bird renderers move to layer 0; otherwise they use the "Bird"
				// layer.
				if (!mUltra)
				{
					mUltra = true;

					for (int i = 0, imax = mChildren.Count; i < imax; ++i)
					{
						mChildren[i].renderer.gameObject.layer = 0;
					}
				}
			}
			else if (mUltra)
			{
				mUltra = false;

				for (int i = 0, imax = mChildren.Count; i < imax; ++i)
				{
					mChildren[i].renderer.gameObject.layer = mBirdLayer;
				}
			}
		}

		// The camera's view ray is intersected with the y = 0 plane, and the flock is culled when
		// it lies too far from that point.
		Ray ray = new Ray(mCamTrans.position, mCamTrans.forward);
		float dist;
		bool wasCulled = false;

		if (mPlane.Raycast(ray, out dist))
		{
			Vector3 pt = ray.GetPoint(dist);
			float rdist = Vector3.SqrMagnitude(mTrans.position - pt);
			// Scaled by 1.35 for screens wider than 1.8:1 and again for a boss tier above 3 or the
			// Telescope buff; both together give about 72.9 units.
			float range = 40f;

			if ((float)Screen.width / Screen.height > 1.8f) range *= 1.35f;

			if (ShipCameraTarget.target != null)
			{
				if (ShipCameraTarget.target.bossTier > 3 || ShipCameraTarget.target.HasBuff<Telescope>())
					range *= 1.35f;
			}

			if (rdist > range * range && mLast != 0)
			{
				change = true;
				wasCulled = true;
			}
			else
			{
				// If the ray misses the plane (camera level or looking up), wasCulled stays false
				// and the flock counts as visible.
				wasCulled = false;
			}
		}

		if (mCulled != wasCulled)
		{
			mCulled = wasCulled;
			if (mLast != 0) change = true;
		}

		if (change)
		{
			if (wasCulled || mLast == 0)
			{
				for (int i = 0, imax = mChildren.Count; i < imax; ++i)
				{
					mChildren[i].Deactivate();
				}
			}
			else
			{
				for (int i = 0; i < mLast; ++i)
				{
					mChildren[i].Activate();
				}

				for (int i = mLast, imax = mChildren.Count; i < imax; ++i)
				{
					mChildren[i].Deactivate();
				}
			}
		}
	}

	/// <summary>
	/// Update all children.
	/// </summary>

	void Update ()
	{
		if (!mCulled)
		{
			for (int i = 0; i < mLast; ++i)
			{
				// Only the first mLast children are moved, so hidden children keep their last
				// position until shown again.
				mChildren[i].FrameUpdate();
			}
		}
	}

	/// <summary>
	/// Randomize the target position and schedule the next randomization.
	/// </summary>

	public void RandomWander (bool force)
	{
		// Both pending timers are cleared first, so repeated calls, such as children reaching
		// targetPos, reschedule rather than pile up invokes.
		CancelInvoke("Wander");
		CancelInvoke("RandomPosition");

		float time = Random.Range(_randomPositionTimerMin, _randomPositionTimerMax);
		Invoke("RandomPosition", time);

		// A forced wander is skipped while the flock is hidden or culled; only the timer is reset.
		if (mLast != 0 && !mCulled && force) Wander();
	}

	/// <summary>
	/// Force all children to wander.
	/// </summary>

	void Wander ()
	{
		_schoolSpeed = Random.Range(1f, _childSpeedMultipler);
		targetPos = randomPosition;

		for (int i = 0, imax = mChildren.Count; i < imax; ++i)
		{
			// Each child re-targets after a random delay of up to _forcedRandomDelay seconds, so
			// the flock doesn't turn in unison.
			mChildren[i].Invoke("Wander", Random.value * _forcedRandomDelay);
		}
	}

	/// <summary>
	/// Select a random position and make all children head towards it.
	/// </summary>

	void RandomPosition ()
	{
		if (_autoRandomPosition)
		{
			// With _autoRandomPosition off, nothing is rescheduled, so the timer chain stops until
			// something calls RandomWander again.
			if (mLast != 0 && !mCulled) Wander();
			RandomWander(false);
		}
	}
}
