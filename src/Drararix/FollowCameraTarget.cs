using UnityEngine;

namespace Drararix
{
	/// <summary>
	/// Moves with the camera's target, turning to face where the target is heading. The camera sits under it.
	/// </summary>

	public class FollowCameraTarget : MonoBehaviour
	{
		static FollowCameraTarget mInstance;
		static Transform mTarget;

		/// <summary>
		/// How fast the rig turns to face the target's heading.
		/// </summary>

		public float rotationStrength = 2f;

		[System.NonSerialized] Transform mTrans;

		/// <summary>
		/// Position of the camera rig.
		/// </summary>

		static public Vector3 position { get { return (mInstance != null) ? mInstance.mTrans.position : Vector3.zero; } }

		/// <summary>
		/// Follow the specified transform. The vehicle it belongs to becomes the camera target.
		/// </summary>

		static public void Set (Transform t)
		{
			mTarget = t;
			CameraTarget.target = (t != null) ? t.GetComponentInParent<Vehicle>() : null;
		}

		void Awake ()
		{
			mInstance = this;
			mTrans = transform;
		}

		void OnDestroy () { if (mInstance == this) mInstance = null; }

		void LateUpdate ()
		{
			if (mTarget == null) return;

			mTrans.position = mTarget.position;
			Vector3 dir = mTarget.forward;
			dir.y = 0f;

			if (dir.sqrMagnitude > 0.0001f)
				mTrans.rotation = Quaternion.Slerp(mTrans.rotation, Quaternion.LookRotation(dir), Mathf.Clamp01(Time.deltaTime * rotationStrength));
		}
	}
}
