using UnityEngine;

/// <summary>
/// Attach to an audio source and it will automatically apply it's preset volume multiplied by the master sound volume.
/// </summary>

[RequireComponent(typeof(AudioSource))]
public class ApplySoundVolume : MonoBehaviour
{
	float mPresetVolume = -1f;

	void Awake () { OnEnable(); }

	void OnEnable ()
	{
		AudioSource aud = GetComponent<AudioSource>();
		float vol = NGUITools.soundVolume;
		if (mPresetVolume < 0f) mPresetVolume = aud.volume;

		if (vol > 0.01f)
		{
			aud.enabled = true;
			aud.volume = mPresetVolume * vol;
		}
		else aud.enabled = false;
	}
}
