/*
 * Holding Left Alt and pressing Z toggles the first UI root on or off for screenshots. ToggleUI
 * does nothing unless an instance is enabled, and it caches the root it finds.
 */
using UnityEngine;

/// <summary>
/// Panel that provides tools useful for screenshots (hide/show the UI, etc).
/// </summary>

public class UIScreenshotTools : MonoBehaviour
{
	static public UIScreenshotTools instance;

	[System.NonSerialized] UIRoot mRoot;

	void OnEnable () { instance = this; }
	void OnDisable () { instance = null; }

	static public void ToggleUI ()
	{
		if (instance == null) return;

		if (!instance.mRoot)
		{
			if (UIRoot.list.Count != 0)
				instance.mRoot = UIRoot.list[0];
		}

		if (instance.mRoot != null)
			instance.mRoot.gameObject.SetActive(!instance.mRoot.gameObject.activeSelf);
	}

	void Update ()
	{
		if (!Input.GetKey(KeyCode.LeftAlt)) return;

		if (Input.GetKeyDown(KeyCode.Z))
		{
			ToggleUI();
			return;
		}
	}
}
