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
		if (!mobile) gameObject.SetActive(false);
	}
}
