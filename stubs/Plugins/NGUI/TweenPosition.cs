// Stand-in for NGUI's TweenPosition: tweens the local position.
using UnityEngine;

/// <summary>
/// Position tween.
/// </summary>

public class TweenPosition : UITweener
{
	public Vector3 from;
	public Vector3 to;

	/// <summary>
	/// Current local position.
	/// </summary>

	public Vector3 value { get { return transform.localPosition; } set { transform.localPosition = value; } }

	protected override void OnUpdate (float factor, bool isFinished) { value = Vector3.Lerp(from, to, factor); }

	/// <summary>
	/// Tween the object's position from its current value to the target.
	/// </summary>

	static public TweenPosition Begin (GameObject go, float duration, Vector3 pos)
	{
		TweenPosition comp = Begin<TweenPosition>(go, duration);
		comp.from = comp.value;
		comp.to = pos;
		comp.FinishIfInstant();
		return comp;
	}
}
