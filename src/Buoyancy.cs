/*
 * Pushes a rigidbody upward at each sample point that sits below waterLevel, with a force that
 * grows with depth, and adds a wind push. On the step where the object starts or stops floating,
 * it swaps in heavy drag and toggles the ripple and splash effects. It runs every physics step,
 * but the effects change only on those transitions.
 */
using UnityEngine;
using TNet;

/// <summary>
/// Give this script to any object that you want to float on water, and with some luck, want to actually
/// happen. The points variable is a list of points the vertical position of which determines whether the object is
/// underwater or not. If you leave the points variable empty, the script will automatically consider only
/// the gameObject's position.
/// </summary>

public class Buoyancy : MonoBehaviour
{
	public Transform[] points;

	public float waterLevel = 0f;

	public float forceAmount = 1f;

	[Range(0.0f, 0.5f)]
	public float forceFluctuation = 0;

	public bool dragPenalty = true;
	public bool accountForWind = true;
	public bool randomCenterOfMass = false;
	public Transform particleRoot;
	public ParticleSystem ripples;
	public ParticleSystem splash;

	Transform mTrans;
	Rigidbody mRb;
	GameObject mChild;
	bool mFloating = false;
	float mDrag = 0f;
	float mAngDrag = 0f;

	/// <summary>
	/// Whether the object is currently floating or not.
	/// </summary>

	public bool isFloating { get { return mFloating; } }

	/// <summary>
	/// Cache the component references.
	/// </summary>

	void Start ()
	{
		mTrans = transform;
		// The rigidbody may live on a parent, so all forces go to that body rather than to this
		// object.
		mRb = NGUITools.FindInParents<Rigidbody>(gameObject);
		if (ripples != null) ripples.enableEmission = false;
		if (splash != null) splash.enableEmission = false;

		if (particleRoot != null)
		{
			particleRoot.rotation = Quaternion.identity;
		}

		if (randomCenterOfMass)
		{
			float range = 0.1f;
			TNObject tno = GetComponent<TNObject>();
			// Seeding from the network object's uid gives every client the same offset, up to ±0.1
			// on each axis.
			uint seed = (tno != null) ? tno.uid : (uint)Random.Range(0, 100000);
			RandomGenerator rand = new RandomGenerator(seed);
			mRb.centerOfMass += new Vector3(rand.Range(-range, range), rand.Range(-range, range), rand.Range(-range, range));
		}
	}

	void OnDestroy ()
	{
		if (mChild != null)
		{
			ParticleEmitter[] emitters = mChild.GetComponentsInChildren<ParticleEmitter>();
			for (int i = 0, imax = emitters.Length; i < imax; ++i) emitters[i].emit = false;
			// Delaying destruction lets particles already emitted finish after emission stops.
			Destroy(mChild, 2f);
		}
	}

	void OnDisable ()
	{
		if (mChild != null)
		{
			FollowTarget ft = mChild.GetComponent<FollowTarget>();

			if (ft != null)
			{
				ft.target = null;
				ParticleEmitter[] emitters = ft.GetComponentsInChildren<ParticleEmitter>();
				for (int i = 0, imax = emitters.Length; i < imax; ++i) emitters[i].emit = false;
				Destroy(mChild, 2f);
			}
			else Destroy(mChild);
			mChild = null;
		}
	}

	/// <summary>
	/// See if the ship should float.
	/// </summary>

	void FixedUpdate ()
	{
		if (particleRoot != null)
		{
			// Kept at world identity so the particle effects stay upright while the hull rolls.
			particleRoot.rotation = Quaternion.identity;
		}

		bool wasFloating = mFloating;
		mFloating = false;

		if (mRb != null)
		{
			if (points == null || points.Length == 0)
			{
				Vector3 pos = mTrans.position;

				if (pos.y < waterLevel)
				{
					mFloating = true;

					// Varies the force with position: the two sines add up to between -2 and 2, so
					// a forceFluctuation of 0.25 scales the force between 0.5 and 1.5.
					float fluctuatingForceAmount = forceFluctuation == 0 ? 1f : 1f + forceFluctuation * (Mathf.Sin(pos.x * 5.5836f) + Mathf.Sin(pos.z * 3.2654f));
					float force = forceAmount * fluctuatingForceAmount;
					float forceFactor = waterLevel - pos.y;
					mRb.AddForceAtPosition(Vector3.up * forceFactor * force, pos);
				}
			}
			else
			{
				for (int i = 0, imax = points.Length; i < imax; ++i)
				{
					Vector3 pos = points[i].position;

					if (pos.y < waterLevel)
					{
						mFloating = true;

						float fluctuatingForceAmount = forceFluctuation == 0 ? 1f : 1f + forceFluctuation * (Mathf.Sin(pos.x * 5.5836f) + Mathf.Sin(pos.z * 3.2654f));
						// The total force is split across the points: forceAmount 10 with 4 points
						// and a point 0.5 below water gives 10 / 4 × 0.5 = 1.25 upward at that
						// point.
						float force = forceAmount / points.Length * fluctuatingForceAmount;
						float forceFactor = waterLevel - pos.y;
						mRb.AddForceAtPosition(Vector3.up * forceFactor * force, pos);
					}
				}
			}

			// Air resistance / wind influence. Only works if there are buoyancy points, as it's not stable when gravity is turned on.
			if (accountForWind && points != null)
			{
				Vector3 dir;
				float spd;

				GameWind.GetAt(mTrans.position, out dir, out spd, false);
				// Scaled by point count and forceAmount: wind speed 10, 4 points and forceAmount
				// 10 give a force of 4 along the wind direction.
				Vector3 force = dir * (spd * 0.01f * points.Length * forceAmount);
				mRb.AddForce(force);
			}
		}

		if (mFloating != wasFloating)
		{
			if (ripples != null) ripples.enableEmission = mFloating;

			if (mFloating)
			{
				if (ripples != null)
				{
					ripples.enableEmission = true;
					ripples.Emit(1);
					ripples.Play();
				}

				if (splash != null)
				{
					splash.enableEmission = true;
					splash.Stop();
					splash.Play();
				}

				if (mRb != null)
				{
					// The drag in place before entering water is saved even without dragPenalty,
					// but it is restored on leaving only when dragPenalty is set.
					mDrag = mRb.drag;
					mAngDrag = mRb.angularDrag;

					if (dragPenalty)
					{
						mRb.drag = 5f;
						mRb.angularDrag = 5f;
					}
				}
			}
			else
			{
				if (dragPenalty && mRb != null)
				{
					mRb.drag = mDrag;
					mRb.angularDrag = mAngDrag;
				}
			}
		}
	}
}
