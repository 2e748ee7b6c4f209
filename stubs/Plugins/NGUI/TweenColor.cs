// Stand-in for NGUI's TweenColor: tweens the colour of the object's widget, light or material.
using UnityEngine;

/// <summary>
/// Colour tween.
/// </summary>

public class TweenColor : UITweener
{
	public Color from = Color.white;
	public Color to = Color.white;

	/// <summary>
	/// Current colour.
	/// </summary>

	public Color value
	{
		get
		{
			UIWidget w = GetComponent<UIWidget>();
			if (w != null) return w.color;
			Light lt = GetComponent<Light>();
			if (lt != null) return lt.color;
			Renderer ren = GetComponent<Renderer>();
			if (ren != null && ren.material != null) return ren.material.color;
			return Color.white;
		}
		set
		{
			UIWidget w = GetComponent<UIWidget>();
			if (w != null) { w.color = value; return; }
			Light lt = GetComponent<Light>();
			if (lt != null) { lt.color = value; return; }
			Renderer ren = GetComponent<Renderer>();
			if (ren != null && ren.material != null) ren.material.color = value;
		}
	}

	protected override void OnUpdate (float factor, bool isFinished) { value = Color.Lerp(from, to, factor); }

	/// <summary>
	/// Tween the object's colour from its current value to the target.
	/// </summary>

	static public TweenColor Begin (GameObject go, float duration, Color color)
	{
		TweenColor comp = Begin<TweenColor>(go, duration);
		comp.from = comp.value;
		comp.to = color;
		comp.FinishIfInstant();
		return comp;
	}
}
