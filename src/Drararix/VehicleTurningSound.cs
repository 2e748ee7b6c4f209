/*
 * Plays a random clip while the camera target vehicle steers sideways at speed. Volume is the
 * squared product of steer input and relative speed, smoothed and scaled by NGUI's sound volume.
 * The source stops once the target and the heard volume both fall away.
 */
using UnityEngine;

namespace Drararix
{
	/// <summary>
	/// Simple script that makes noise as the vehicle tilts to the side.
	/// </summary>

	[RequireComponent(typeof(AudioSource))]
	public class VehicleTurningSound : MonoBehaviour
	{
		[Range(0f, 1f)] public float maxVolume = 0.65f;
		public AudioClip[] clips;

		AudioSource mAudio;
		float mVolume = 0f;
		float mLast = 0f;

		void Awake ()
		{
			mAudio = audio;
			mAudio.volume = 0f;
		}

		void Update ()
		{
			float target = 0f;
			Vehicle veh = (CameraTarget.target != null) ? CameraTarget.target.GetComponent<Vehicle>() : null;

			if (veh != null)
			{
				target = Mathf.Abs(veh.moveAxis.x * veh.relativeMovementSpeed);
				target *= target;
				target *= maxVolume;
			}

			// Targets at or below 0.1 fade to zero, so faint turns stay silent.
			mVolume = Mathf.Lerp(mVolume, target > 0.1f ? target : 0f, Time.deltaTime * 8f);
			mAudio.volume = mVolume * NGUITools.soundVolume;

			if (target < 0.1f && mAudio.volume < 0.01f)
			{
				mAudio.Stop();
				mLast = 0f;
			}
			else if (target > 0.1f && !mAudio.isPlaying && veh != null)
			{
				// mLast holds the side of the last started clip, so a finished clip restarts only
				// when steering flips side or after the sound has stopped.
				if (veh.moveAxis.x < 0f)
				{
					if (mLast < 0f) return;
					mLast = -1f;
				}
				else
				{
					if (mLast > 0f) return;
					mLast = 1f;
				}
				
				if (clips != null && clips.Length > 0)
				{
					mAudio.clip = clips[Random.Range(0, clips.Length)];
				}

				mAudio.enabled = true;
				mAudio.Play();
			}
		}
	}
}
