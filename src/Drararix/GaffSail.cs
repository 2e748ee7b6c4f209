/*
 * Swings a sail about its local up axis toward one of two angles, chosen by which side of the ship
 * (or of the parent) the wind blows toward, and eases it there every frame. While the owning ship
 * is inactive, the last chosen angle is kept.
 */
using UnityEngine;

namespace Drararix
{
	/// <summary>
	/// Gaff sail that rotates depending on the wind.
	/// </summary>

	public class GaffSail : MonoBehaviour
	{
		GameShip mShip;
		Transform mTrans;
		Transform mRoot;
		Quaternion mRot;
		float mDir;

		[Range(-60f, 60f)] public float from = -20f;
		[Range(-60f, 60f)] public float to = 20f;
		public bool keepStartingRotation = true;

		void Start ()
		{
			mTrans = transform;
			mShip = gameObject.GetComponentInParent<GameShip>();
			mRoot = (mShip != null) ? mShip.transform : mTrans.parent;
			mRot = mTrans.localRotation;
		}

		void Update ()
		{
			float dir = mDir;

			if (mShip == null || mShip.isActive)
			{
				Vector3 flatWind;
				float windStrength;
				GameWind.GetAt(mRoot.position, out flatWind, out windStrength, false);
				// A positive dot product means the wind pushes toward the root's right, which
				// picks from; otherwise it picks to. With defaults, wind along the right side
				// gives -20 degrees.
				dir = (Vector3.Dot(mRoot.right, flatWind) > 0f) ? from : to;

				if (mDir != dir)
				{
					mDir = dir;

					// The creak plays only on a side change, and only for the local player's own
					// ship while the camera follows it.
					if (mShip != null && mShip.isCameraTarget && GameAudio.instance != null && mShip == MyPlayer.ship)
					{
						GameAudio.Play(GameAudio.instance.mastCreak, 0.5f);
					}
				}
			}

			if (keepStartingRotation)
			{
				// The target is rebuilt from the starting rotation each frame and then eased from
				// the current rotation at a rate of 3 per second, so the sail turns smoothly
				// instead of snapping.
				Quaternion rot = mTrans.localRotation;
				mTrans.localRotation = mRot;
				mTrans.Rotate(mRot * Vector3.up, dir);
				mTrans.localRotation = Quaternion.Slerp(rot, mTrans.localRotation, Time.deltaTime * 3f);
			}
			else
			{
				mTrans.localRotation = Quaternion.Slerp(mTrans.localRotation, Quaternion.Euler(0f, mDir, 0f), Time.deltaTime * 3f);
			}
		}
	}
}
