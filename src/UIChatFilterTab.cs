/*
 * Chat tab on a toggle whose selection and five message-type filters persist in PlayerPrefs under
 * keys built from the object's name. Awake restores the selection; Start loads filters and hooks
 * the toggle to save the selection and show or hide its text list. Right-clicking opens a shared
 * popup that flips one filter and saves. Add appends lines and lights the highlight on unselected
 * tabs.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(UIToggle))]
public class UIChatFilterTab : MonoBehaviour
{
	static public List<UIChatFilterTab> list = new List<UIChatFilterTab>();

	public UIWidget highlight;
	public UITextList textList;
	public bool localChat = true;
	public bool globalChat = true;
	public bool teamChat = true;
	public bool privateChat = true;
	public bool miscInfo = true;

	UIToggle mToggle;

	public bool isActive { get { return mToggle != null && mToggle.value; } }

	void Awake ()
	{
		mToggle = GetComponent<UIToggle>();

		string selKey = name + " Selected";

		// On first run only the tab named Tab 1 starts selected.
		if (name == "Tab 1" && !PlayerPrefs.HasKey(selKey))
			PlayerPrefs.SetInt(selKey, 1);

		mToggle.startsActive = PlayerPrefs.GetInt(selKey) == 1;
		textList.gameObject.SetActive(mToggle.startsActive);
	}

	void OnEnable () { list.Add(this); }
	void OnDisable () { list.Remove(this); }

	void Start ()
	{
		Load();

		EventDelegate.Add(mToggle.onChange, delegate()
		{
			PlayerPrefs.SetInt(name + " Selected", mToggle.value ? 1 : 0);
			textList.gameObject.SetActive(mToggle.value);
			if (mToggle.value) highlight.alpha = 0f;
		});
	}

	void OnClick ()
	{
		// Only right-clicks, touch ID -2 in NGUI, open the filter menu.
		if (UICamera.currentTouchID == -2)
		{
			UIPopupList popup = UIGameWindow.popupList;

			popup.Clear();
			popup.AddItem((localChat ? "(+) " : "     ") + Localization.Get("Local"), "Local");
			popup.AddItem((globalChat ? "(+) " : "     ") + Localization.Get("Global"), "Global");
			popup.AddItem((teamChat ? "(+) " : "     ") + Localization.Get("Team"), "Team");
			popup.AddItem((privateChat ? "(+) " : "     ") + Localization.Get("Private"), "Private");
			popup.AddItem((miscInfo ? "(+) " : "     ") + Localization.Get("Other"), "Other");

			// Set replaces any previous handler, so the shared popup only edits this tab.
			EventDelegate.Set(popup.onChange, delegate()
			{
				string val = popup.data as string;

				if (val == "Local") localChat = !localChat;
				else if (val == "Global") globalChat = !globalChat;
				else if (val == "Team") teamChat = !teamChat;
				else if (val == "Private") privateChat = !privateChat;
				else if (val == "Other") miscInfo = !miscInfo;
				
				Save();
			});
			popup.Show();
		}
	}

	void Save ()
	{
		// Bits mark disabled filters: local 1, global 2, team 4, private 8, other 16; with team
		// and other off, 20 is stored.
		int val = 0;

		if (!localChat) val |= 1;
		if (!globalChat) val |= 2;
		if (!teamChat) val |= 4;
		if (!privateChat) val |= 8;
		if (!miscInfo) val |= 16;

		PlayerPrefs.SetInt(name, val);
	}

	void Load ()
	{
		// Without a saved value the inspector defaults stay.
		if (PlayerPrefs.HasKey(name))
		{
			int val = PlayerPrefs.GetInt(name, 0);

			localChat = ((val & 1) == 0);
			globalChat = ((val >> 1 & 1) == 0);
			teamChat = ((val >> 2 & 1) == 0);
			privateChat = ((val >> 3 & 1) == 0);
			miscInfo = ((val >> 4 & 1) == 0);
		}
	}

	public void Clear () { textList.Clear(); }

	public void Add (string text)
	{
		textList.Add(text);
		// The highlight is cleared again when the tab is selected.
		if (!isActive) highlight.alpha = 1f;
	}

	public void Add (string text, Color c)
	{
		textList.Add(NGUIText.EncodeColor(text, c));
		if (!isActive) highlight.alpha = 1f;
	}
}
