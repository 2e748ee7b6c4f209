/*
 * Each frame, turns the object about its parent's vertical axis so it faces the wind at its
 * position, keeping the rotation it started with.
 */
using UnityEngine;

/// <summary>
/// Unlike the haze which moves with the wind, this script keeps the object with its head into the wind.
/// </summary>

public class WindTrail : MonoBehaviour
{
	public bool atmospheric = false;
	[System.NonSerialized] Transform mTrans;
	[System.NonSerialized] Quaternion mRot;

	protected virtual void Awake()
	{
		mTrans = transform;
		// The starting local rotation is kept so the wind turn is applied on top of it.
		mRot = mTrans.localRotation;
	}

	void Update()
	{
		Vector3 dir;
		float power;

		GameWind.GetAt(mTrans.position, out dir, out power, atmospheric);

		Vector3 projectedDir = mTrans.parent.InverseTransformDirection(dir);
		// Flattening to the parent's horizontal plane limits the turn to yaw; a purely vertical
		// wind would leave a zero vector here.
		projectedDir.y = 0f;
		projectedDir.Normalize();

		Quaternion rot = Quaternion.LookRotation(projectedDir);
		mTrans.localRotation = rot * mRot;
	}
}
