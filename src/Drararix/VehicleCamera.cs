/*
 * Eases a 0 to 1 strength toward the camera target's rigidbody speed each late update. It uses
 * that strength to push the optional offset and slide transforms back along local z and to pitch
 * the tilt transform around x. All moves are relative to the pose captured in Start, so Start must
 * run first.
 */
using UnityEngine;

namespace Drararix
{
	/// <summary>
	/// Camera adjusts its offset, slide and tilt based on how fast the target vehicle is moving.
	/// </summary>

	public class VehicleCamera : MonoBehaviour
	{
		public float offsetAmount = 10f;
		public float slideAmount = 10f;
		public float tiltAmount = 10f;
		public Transform offsetTransform;
		public Transform slideTransform;
		public Transform tiltTransform;
		public bool debug = false;

		float mStrength = 0f;
		Vector3 mStartingOffset;
		Vector3 mStartingSlide;
		Vector3 mStartingRot;

		void Start ()
		{
			if (debug)
			{
				offsetAmount = -10f;
				slideAmount = 5f;
			}

			if (offsetTransform != null) mStartingOffset = offsetTransform.localPosition;
			if (slideTransform != null) mStartingSlide = slideTransform.localPosition;
			if (tiltTransform != null) mStartingRot = tiltTransform.localRotation.eulerAngles;
		}

		void LateUpdate ()
		{
			float target = 0f;

			if (debug)
			{
				target = 0.5f;
			}
			else
			{
				if (ShipCameraTarget.target != null)
				{
					Rigidbody rb = ShipCameraTarget.target.rigidbody;

					if (rb != null)
					{
						// Speed times 0.15, clamped, reaches full strength at about 6.67 units per
						// second; a speed of 4 gives 0.6.
						target = Mathf.Clamp01(rb.velocity.magnitude * 0.15f);
					}
				}
			}

			// Strength rises twice as fast as it falls back: at 60 fps the lerp factor is about
			// 0.033 when growing and 0.017 when easing off.
			float delta = (target < mStrength ? Time.deltaTime : Time.deltaTime * 2f);
			mStrength = Mathf.Lerp(mStrength, target, delta);

			if (offsetTransform != null)
			{
				Vector3 pos = mStartingOffset;
				pos.z -= offsetAmount * mStrength;
				offsetTransform.localPosition = pos;
			}

			if (slideTransform != null)
			{
				Vector3 pos = mStartingSlide;
				pos.z -= slideAmount * mStrength;
				slideTransform.localPosition = pos;
			}

			if (tiltTransform != null)
			{
				Vector3 rot = mStartingRot;
				rot.x -= tiltAmount * mStrength;
				tiltTransform.localRotation = Quaternion.Euler(rot);
			}
		}
	}
}
