// Stand-in for NGUI's UIProgressBar: a 0..1 value that runs onChange when it changes.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Progress bar. Setting value runs onChange with current set.
/// </summary>

public class UIProgressBar : MonoBehaviour
{
	/// <summary>
	/// Bar whose onChange is running.
	/// </summary>

	static public UIProgressBar current;

	/// <summary>
	/// Run when the value changes.
	/// </summary>

	public List<EventDelegate> onChange = new List<EventDelegate>();

	/// <summary>
	/// Background widget.
	/// </summary>

	public UIWidget backgroundWidget;

	/// <summary>
	/// Foreground widget (the filled part).
	/// </summary>

	public UIWidget foregroundWidget;

	/// <summary>
	/// Number of steps (0 or 1 for a continuous value).
	/// </summary>

	public int numberOfSteps = 0;

	[SerializeField] protected float mValue = 1f;

	/// <summary>
	/// Value, 0 to 1.
	/// </summary>

	public float value
	{
		get
		{
			if (numberOfSteps > 1) return Mathf.Round(mValue * (numberOfSteps - 1)) / (numberOfSteps - 1);
			return mValue;
		}
		set
		{
			float before = this.value;
			mValue = Mathf.Clamp01(value);
			if (before == this.value || current != null) return;
			current = this;
			EventDelegate.Execute(onChange);
			current = null;
		}
	}
}
