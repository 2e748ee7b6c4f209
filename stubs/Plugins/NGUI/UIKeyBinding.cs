// Stand-in for NGUI's UIKeyBinding: a key that presses and clicks the object it is on.
using UnityEngine;

/// <summary>
/// Key binding. Key down sends OnPress(true) to the object; key up sends OnPress(false) then OnClick.
/// </summary>

public class UIKeyBinding : MonoBehaviour
{
	/// <summary>
	/// What the key does.
	/// </summary>

	public enum Action { PressAndClick, Select, All }

	/// <summary>
	/// Modifier that must be held.
	/// </summary>

	public enum Modifier { Any, Shift, Control, Alt, None }

	public KeyCode keyCode = KeyCode.None;
	public Modifier modifier = Modifier.Any;
	public Action action = Action.PressAndClick;

	protected bool mIsInput = false;

	protected virtual void Start () { mIsInput = GetComponent<UIInput>() != null; }
	protected virtual void OnEnable () { }
	protected virtual void OnDisable () { }

	/// <summary>
	/// Whether the modifier is held as required.
	/// </summary>

	protected virtual bool IsModifierActive ()
	{
		bool shift = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
		bool ctrl = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
		bool alt = Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt);

		switch (modifier)
		{
			case Modifier.Shift: return shift;
			case Modifier.Control: return ctrl;
			case Modifier.Alt: return alt;
			case Modifier.None: return !shift && !ctrl && !alt;
		}
		return true;
	}

	/// <summary>
	/// Nothing while a text input has focus or without a key; otherwise handle the key's down and up.
	/// </summary>

	protected virtual void Update ()
	{
		if (UICamera.inputHasFocus || keyCode == KeyCode.None || !IsModifierActive()) return;

		bool down = UICamera.GetKeyDown(keyCode);
		bool up = UICamera.GetKeyUp(keyCode);

		if (action == Action.PressAndClick || action == Action.All)
		{
			if (down) OnBindingPress(true);

			if (up)
			{
				OnBindingPress(false);
				OnBindingClick();
			}
		}

		if ((action == Action.Select || action == Action.All) && up)
			UICamera.selectedObject = gameObject;
	}

	/// <summary>
	/// Send OnPress to the object.
	/// </summary>

	protected virtual void OnBindingPress (bool pressed) { UICamera.Notify(gameObject, "OnPress", pressed); }

	/// <summary>
	/// Send OnClick to the object.
	/// </summary>

	protected virtual void OnBindingClick () { UICamera.Notify(gameObject, "OnClick", null); }
}
