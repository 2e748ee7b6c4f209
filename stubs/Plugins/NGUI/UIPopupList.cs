// Stand-in for NGUI's UIPopupList: a list of items (with data) from which one is chosen.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Popup list. Setting value chooses an item, closes the list and runs onChange with current set.
/// Nothing is drawn: while open (isOpen), a program chooses with current.value = item.
/// </summary>

public class UIPopupList : MonoBehaviour
{
	/// <summary>
	/// List whose onChange is running, or the last one shown.
	/// </summary>

	static public UIPopupList current;

	static UIPopupList mOpen;

	/// <summary>
	/// Item texts.
	/// </summary>

	public List<string> items = new List<string>();

	/// <summary>
	/// Data of each item (same index as items).
	/// </summary>

	public List<object> itemData = new List<object>();

	/// <summary>
	/// Run when an item is chosen.
	/// </summary>

	public List<EventDelegate> onChange = new List<EventDelegate>();

	/// <summary>
	/// World position the list was opened at.
	/// </summary>

	[System.NonSerialized] public Vector3 startingPosition;

	[SerializeField] string mSelectedItem;

	/// <summary>
	/// Whether a popup list is open.
	/// </summary>

	static public bool isOpen { get { return mOpen != null && mOpen.gameObject.activeInHierarchy; } }

	/// <summary>
	/// Chosen item text.
	/// </summary>

	public string value
	{
		get { return mSelectedItem; }
		set
		{
			if (mOpen == this) mOpen = null;
			if (mSelectedItem == value) return;
			mSelectedItem = value;
			if (mSelectedItem == null) return;
			UIPopupList old = current;
			current = this;
			EventDelegate.Execute(onChange);
			current = old;
		}
	}

	/// <summary>
	/// Data of the chosen item, or null.
	/// </summary>

	public object data
	{
		get
		{
			int i = items.IndexOf(mSelectedItem);
			return (i >= 0 && i < itemData.Count) ? itemData[i] : null;
		}
	}

	/// <summary>
	/// Remove every item (and forget the choice, so any item can be chosen next).
	/// </summary>

	public void Clear ()
	{
		items.Clear();
		itemData.Clear();
		mSelectedItem = null;
	}

	/// <summary>
	/// Add an item.
	/// </summary>

	public void AddItem (string text) { AddItem(text, null); }

	/// <summary>
	/// Add an item with its data.
	/// </summary>

	public void AddItem (string text, object data)
	{
		items.Add(text);
		itemData.Add(data);
	}

	/// <summary>
	/// Open the list.
	/// </summary>

	public void Show ()
	{
		if (items.Count == 0) return;
		mOpen = this;
		current = this;
		startingPosition = transform.position;
	}

	/// <summary>
	/// Close the list without choosing.
	/// </summary>

	public void Close () { if (mOpen == this) mOpen = null; }

	void OnClick () { if (mOpen == this) Close(); else Show(); }
}
