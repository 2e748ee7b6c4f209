// Stand-in for the HUD Text plug-in's UIFollowTarget: keeps a UI object over a world target.
using UnityEngine;

/// <summary>
/// Follows a world target on screen. Nothing is drawn, so the target counts as always visible.
/// </summary>

public class UIFollowTarget : MonoBehaviour
{
	/// <summary>
	/// Called when the visibility changes.
	/// </summary>

	public delegate void OnVisibilityChange (bool isVisible);

	public Transform target;
	public Camera gameCamera;
	public Camera uiCamera;
	public bool disableIfInvisible = true;

	/// <summary>
	/// Called when the visibility changes (once with true, at the first update).
	/// </summary>

	[System.NonSerialized] public OnVisibilityChange onChange;

	bool mNotified = false;

	/// <summary>
	/// Whether the target is on screen: always true here.
	/// </summary>

	public bool isVisible { get { return true; } }

	void Update ()
	{
		if (mNotified) return;
		mNotified = true;
		if (onChange != null) onChange(true);
	}
}
