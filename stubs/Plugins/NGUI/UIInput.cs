// Stand-in for NGUI's UIInput: a text field with a value, selection and submit.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Text input. Selected through UICamera.selectedObject; Submit runs onSubmit with current set.
/// A program types with UIInput.Type(text).
/// </summary>

public class UIInput : MonoBehaviour
{
	/// <summary>
	/// Input whose onSubmit is running.
	/// </summary>

	static public UIInput current;

	/// <summary>
	/// Selected input, or null.
	/// </summary>

	static public UIInput selection;

	/// <summary>
	/// Label showing the value.
	/// </summary>

	public UILabel label;

	/// <summary>
	/// Select the whole text when selected.
	/// </summary>

	public bool selectAllTextOnFocus = true;

	/// <summary>
	/// Run on submit.
	/// </summary>

	public List<EventDelegate> onSubmit = new List<EventDelegate>();

	/// <summary>
	/// Run when the value changes.
	/// </summary>

	public List<EventDelegate> onChange = new List<EventDelegate>();

	[SerializeField] string mValue = "";

	/// <summary>
	/// Text.
	/// </summary>

	public string value
	{
		get { return mValue; }
		set
		{
			if (value == null) value = "";
			if (mValue == value) return;
			mValue = value;
			if (label != null) label.text = value;
			UIInput old = current;
			current = this;
			EventDelegate.Execute(onChange);
			current = old;
		}
	}

	/// <summary>
	/// Whether the input is selected. Setting it selects or deselects it in UICamera.
	/// </summary>

	public bool isSelected
	{
		get { return selection == this; }
		set
		{
			if (!value) { if (isSelected) UICamera.selectedObject = null; }
			else UICamera.selectedObject = gameObject;
		}
	}

	void OnSelect (bool selected)
	{
		if (selected) selection = this;
		else if (selection == this) selection = null;
	}

	void OnDisable ()
	{
		if (selection != this) return;
		selection = null;
		if (UICamera.selectedObject == gameObject) UICamera.selectedObject = null;
	}

	/// <summary>
	/// Submit the text: run onSubmit with current set.
	/// </summary>

	public void Submit ()
	{
		if (!NGUITools.GetActive(this) || current != null) return;
		current = this;
		EventDelegate.Execute(onSubmit);
		current = null;
	}

	/// <summary>
	/// Type the text at the end of the selected input, then submit it (as Enter does). False when none is selected.
	/// </summary>

	static public bool Type (string text)
	{
		UIInput inp = selection;
		if (inp == null) return false;
		inp.value = inp.value + text;
		inp.Submit();
		return true;
	}
}
