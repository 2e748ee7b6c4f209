using UnityEngine;

/// <summary>
/// Button that toggles the instance dialog, or offers to leave the current private instance.
/// </summary>

public class UIInstanceButton : MonoBehaviour
{
	public UIPanel dialog;

	void OnClick ()
	{
		// Prevent GUI interaction while dragging something
		if (UICamera.currentTouchID == -2) return;

		if (TNManager.channelID > 10000)
		{
			UIDialogWindow.Show(Localization.Get("Private Region"), Localization.Get("Leave Instance"),
				delegate() { MyPlayer.isObserver = false; MyPlayer.TravelTo(MyPlayer.regionID, GameZone.RegionType.World); },
				delegate() {});
		}
		else
		{
			if (UIDialogWindow.isVisible || UIWindow.current == dialog)
			{
				UIWindow.Close();
			}
			else
			{
				UIWindow.Show(dialog);
			}
		}
	}
}
