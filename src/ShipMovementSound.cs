using UnityEngine;

/// <summary>
/// This script adjusts the movement sound's volume to the player ship's speed while it is at water level.
/// </summary>

[RequireComponent(typeof(AudioSource))]
public class ShipMovementSound : MonoBehaviour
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

		if (ship)
		{
			if (ship.position.y < 0.2f)
			{
				target = Mathf.Abs(ship.relativeMovementSpeed);
				target = Mathf.Lerp(minVolume, maxVolume, target);
			}
		}

		mVolume = Mathf.Lerp(mVolume, target, Time.deltaTime * 5f);
		mAudio.volume = mVolume * NGUITools.soundVolume;
	}
}
