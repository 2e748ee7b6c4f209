/*
 * Fades the attached audio source between minVolume and maxVolume by the camera target vehicle's
 * relative speed, scaled by NGUI's sound volume; with no vehicle it fades to silence.
 */
using UnityEngine;

namespace Drararix
{
	/// <summary>
	/// Simple script that changes the audio volume based on how fast the vehicle is moving.
	/// </summary>

	[RequireComponent(typeof(AudioSource))]
	public class VehicleMovementSound : MonoBehaviour
	{
		[Range(0f, 1f)] public float minVolume = 0.1f;
		[Range(0f, 1f)] public float maxVolume = 0.5f;

		AudioSource mAudio;
		float mVolume = 0f;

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
				target = veh.relativeMovementSpeed;
				// Squaring keeps low speeds quiet: a speed of 0.5 lands a quarter of the way from
				// min to max, which is 0.2 with the defaults.
				target *= target;
				target = Mathf.Lerp(minVolume, maxVolume, target);
			}
			
			mVolume = Mathf.Lerp(mVolume, target, Time.deltaTime * 5f);
			mAudio.volume = mVolume * NGUITools.soundVolume;
		}
	}
}
