/*
 * Shows reputation with the docked town's faction as a slider and a formatted label, refreshed on
 * enable and whenever player stats change.
 */
using UnityEngine;

/// <summary>
/// Shows the player's reputation with the faction of the docked town.
/// </summary>

public class UIReputation : MonoBehaviour
{
	/// <summary>
	/// Local progress bar, if any.
	/// </summary>

	public UISlider slider;

	/// <summary>
	/// Value label, if any.
	/// </summary>

	public UILabel label;

	void Awake () { MyPlayer.onStatsChanged += Refresh; }
	void OnDestroy() { MyPlayer.onStatsChanged -= Refresh; }
	void OnEnable () { Refresh(); }

	public void Refresh ()
	{
		GameTown t = MyPlayer.dockedTown;

		// When not docked, the slider and label keep their previous values.
		if (t != null)
		{
			int rep = MyPlayer.GetReputation(t.factionID);
			int tier = MyPlayer.GetReputationRank(t.factionID);
			slider.value = MyPlayer.GetReputationProgress(t.factionID);
			label.text = Localization.Format("Rep with", Localization.Get("Fac" + t.factionID), Localization.Get("Rep" + tier), rep);
		}
	}
}
