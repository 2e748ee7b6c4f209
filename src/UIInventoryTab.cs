using UnityEngine;

/// <summary>
/// Tab driven by a UIToggle: fades its content in when selected and out when deselected.
/// </summary>

[RequireComponent(typeof(UIToggle))]
public class UIInventoryTab : MonoBehaviour
{
	// Panel that the tab will animate
	public GameObject tabContent;

	UIToggle mToggle;

	void Awake ()
	{
		mToggle = GetComponent<UIToggle>();
		EventDelegate.Set(mToggle.onChange, OnTab);
	}

	void OnTab ()
	{
		TweenAlpha.Begin(tabContent, 0.15f, UIToggle.current.value ? 1f : 0f);
	}
}
