/*
 * Fills the popup with three quality entries, writes the chosen one to GraphicsQuality.level as 0,
 * 0.25 or 0.5, and on wake selects the entry that matches the current level.
 */
using UnityEngine;

/// <summary>
/// Popup list that selects the graphics quality level.
/// </summary>

[RequireComponent(typeof(UIPopupList))]
public class UIGraphicsSelection : MonoBehaviour
{
	[System.NonSerialized] UIPopupList mList;

	void Awake ()
	{
		mList = GetComponent<UIPopupList>();
		mList.Clear();
		mList.AddItem("Graphics25");
		mList.AddItem("Graphics75");
		mList.AddItem("Graphics100");

		EventDelegate.Add(mList.onChange, delegate()
		{
			string val = UIPopupList.current.value;

			if (!string.IsNullOrEmpty(val))
			{
				if (val == "Graphics25")
				{
					GraphicsQuality.level = 0.0f;
				}
				else if (val == "Graphics75")
				{
					GraphicsQuality.level = 0.25f;
				}
				else if (val == "Graphics100")
				{
					GraphicsQuality.level = 0.5f;
				}
				else
				{
					GraphicsQuality.level = 0.0f;
				}
			}
		});

		// Update the list selection status
		if (GraphicsQuality.level < 0.15f)
		{
			// The thresholds sit between the stored levels, so any level picks its nearest entry;
			// for example 0.25 is not below 0.15 but is below 0.35, which selects Graphics75.
			mList.value = "Graphics25";
		}
		else if (GraphicsQuality.level < 0.35f)
		{
			mList.value = "Graphics75";
		}
		else
		{
			mList.value = "Graphics100";
		}
	}
}
