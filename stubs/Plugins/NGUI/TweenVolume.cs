// Stand-in for NGUI's TweenVolume: tweens an AudioSource's volume.
using UnityEngine;

/// <summary>
/// Volume tween.
/// </summary>

public class TweenVolume : UITweener
{
	public float from = 1f;
	public float to = 1f;

	AudioSource mSource;

	/// <summary>
	/// Current volume.
	/// </summary>

	public float value
	{
		get
		{
			if (mSource == null) mSource = GetComponent<AudioSource>();
			return (mSource != null) ? mSource.volume : 0f;
		}
		set
		{
			if (mSource == null) mSource = GetComponent<AudioSource>();
			if (mSource != null) mSource.volume = value;
		}
	}

	protected override void OnUpdate (float factor, bool isFinished) { value = Mathf.Lerp(from, to, factor); }

	/// <summary>
	/// Tween the object's volume from its current value to the target.
	/// </summary>

	static public TweenVolume Begin (GameObject go, float duration, float targetVolume)
	{
		TweenVolume comp = Begin<TweenVolume>(go, duration);
		comp.from = comp.value;
		comp.to = targetVolume;
		comp.FinishIfInstant();
		return comp;
	}
}
