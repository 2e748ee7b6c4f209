using UnityEngine;

/// <summary>
/// Attach this script to any object you want to be constantly slerping towards the specified target's position and rotation.
/// </summary>

public class FollowTarget : MonoBehaviour
{
	/// <summary>
	/// Transform that will be followed.
	/// </summary>

	public Transform target;

	/// <summary>
	/// Whether the position will be updated.
	/// </summary>

	public bool position = true;

	/// <summary>
	/// Whether the rotation will be updated.
	/// </summary>

	public bool rotation = false;

	Transform mTrans;
	Vector3 mPos;
	Quaternion mRot;
	float mLastTime;

	void Start () { mLastTime = RealTime.time; }

	void Update ()
	{
		if (mTrans == null) mTrans = transform;

		if (target != null)
		{
			if (position) mPos = target.position;
			if (rotation) mRot = target.rotation;
		}

		float delta = RealTime.time - mLastTime;
		mLastTime = RealTime.time;
		if (position) mTrans.position = NGUIMath.SpringLerp(mTrans.position, mPos, 10f, delta);
		if (rotation) mTrans.rotation = NGUIMath.SpringLerp(mTrans.rotation, mRot, 10f, delta);
	}
}
