// Stand-in for NGUI's UIEventListener: turns UI events on its object into delegate calls.
using UnityEngine;

/// <summary>
/// Add to an object to receive its UI events as delegates.
/// </summary>

public class UIEventListener : MonoBehaviour
{
	public delegate void VoidDelegate (GameObject go);
	public delegate void BoolDelegate (GameObject go, bool state);
	public delegate void KeyCodeDelegate (GameObject go, KeyCode key);

	[System.NonSerialized] public VoidDelegate onClick;
	[System.NonSerialized] public BoolDelegate onHover;
	[System.NonSerialized] public BoolDelegate onPress;
	[System.NonSerialized] public BoolDelegate onSelect;
	[System.NonSerialized] public BoolDelegate onTooltip;
	[System.NonSerialized] public KeyCodeDelegate onKey;

	void OnClick () { if (onClick != null) onClick(gameObject); }
	void OnHover (bool isOver) { if (onHover != null) onHover(gameObject, isOver); }
	void OnPress (bool isPressed) { if (onPress != null) onPress(gameObject, isPressed); }
	void OnSelect (bool selected) { if (onSelect != null) onSelect(gameObject, selected); }
	void OnTooltip (bool show) { if (onTooltip != null) onTooltip(gameObject, show); }
	void OnKey (KeyCode key) { if (onKey != null) onKey(gameObject, key); }

	/// <summary>
	/// The object's listener, added when missing.
	/// </summary>

	static public UIEventListener Get (GameObject go)
	{
		UIEventListener listener = go.GetComponent<UIEventListener>();
		if (listener == null) listener = go.AddComponent<UIEventListener>();
		return listener;
	}
}
