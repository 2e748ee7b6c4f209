// Stand-in for NGUI's UIButton: runs its onClick list when clicked while enabled.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Clickable button.
/// </summary>

public class UIButton : UIButtonColor
{
	/// <summary>
	/// Button being clicked, while its onClick list runs.
	/// </summary>

	static public UIButton current;

	/// <summary>
	/// Run on click.
	/// </summary>

	public List<EventDelegate> onClick = new List<EventDelegate>();

	[SerializeField] bool mIsEnabled = true;

	/// <summary>
	/// Whether the button can be clicked (its collider follows).
	/// </summary>

	public bool isEnabled
	{
		get
		{
			Collider col = GetComponent<Collider>();
			return enabled && mIsEnabled && (col == null || col.enabled);
		}
		set
		{
			mIsEnabled = value;
			Collider col = GetComponent<Collider>();
			if (col != null) col.enabled = value;
			SetState(value ? State.Normal : State.Disabled, false);
		}
	}

	void OnClick ()
	{
		if (current != null || !isEnabled) return;
		current = this;
		EventDelegate.Execute(onClick);
		current = null;
	}
}
