/*
 * Deactivates its GameObject in Awake when the flag for the running platform is false.
 */
using UnityEngine;

/// <summary>
/// Allows platform-based UI restrictions.
/// </summary>

public class UIPlatformRestriction : MonoBehaviour
{
	public bool editor = true;
	public bool windows = true;
	public bool osx = true;
	public bool linux = true;
	public bool mobile = true;

	void Awake ()
	{
		// The editor check comes first, so it overrides the host OS; any other platform falls back
		// to the mobile flag.
		bool allowed = mobile;
		if (Application.isEditor) allowed = editor;
		else if (Application.platform == RuntimePlatform.WindowsPlayer) allowed = windows;
		else if (Application.platform == RuntimePlatform.OSXPlayer) allowed = osx;
		else if (Application.platform == RuntimePlatform.LinuxPlayer) allowed = linux;
		if (!allowed) gameObject.SetActive(false);
	}
}
