/*
 * Fades a wind sound in while the local player's airship is above height 0.2, louder with speed or
 * with wind times height, and fades it out otherwise, scaled by the global sound volume.
 */
using UnityEngine;

/// <summary>
/// This script simulates the movement of 'whoosh' sound (ship flying in the sky)
/// </summary>

[RequireComponent(typeof(AudioSource))]
public class ShipFlyingSound : MonoBehaviour
{
	[Range(0f, 1f)]
	public float minVolume = 0.1f;

	[Range(0f, 1f)]
	public float maxVolume = 0.5f;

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
		GameShip ship = MyPlayer.ship;

		if (ship && ship is GameAirShip)
		{
			float y = ship.position.y;

			if (y > 0.2f)
			{
				// Wind strength 1 at height 2 gives 0.4, so the volume sits at least 40% of the
				// way from min to max.
				target = Mathf.Max(Mathf.Abs(ship.relativeMovementSpeed), GameWind.strength * y * 0.2f);
				target = Mathf.Lerp(minVolume, maxVolume, target);
			}
		}

		mVolume = Mathf.Lerp(mVolume, target, Time.deltaTime * 5f);
		mAudio.volume = mVolume * NGUITools.soundVolume;
	}
}
