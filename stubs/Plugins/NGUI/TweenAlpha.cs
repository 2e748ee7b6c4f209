// Stand-in for NGUI's TweenAlpha: tweens the alpha of the object's UIRect.
using UnityEngine;

/// <summary>
/// Alpha tween.
/// </summary>

public class TweenAlpha : UITweener
{
	public float from = 1f;
	public float to = 1f;

	UIRect mRect;

	/// <summary>
	/// Current alpha.
	/// </summary>

	public float value
	{
		get
		{
			if (mRect == null) mRect = GetComponent<UIRect>();
			return (mRect != null) ? mRect.alpha : 1f;
		}
		set
		{
			if (mRect == null) mRect = GetComponent<UIRect>();
			if (mRect != null) mRect.alpha = value;
		}
	}

	protected override void OnUpdate (float factor, bool isFinished) { value = Mathf.Lerp(from, to, factor); }

	/// <summary>
	/// Tween the object's alpha from its current value to the target.
	/// </summary>

	static public TweenAlpha Begin (GameObject go, float duration, float alpha)
	{
		TweenAlpha comp = Begin<TweenAlpha>(go, duration);
		comp.from = comp.value;
		comp.to = alpha;
		comp.FinishIfInstant();
		return comp;
	}
}
