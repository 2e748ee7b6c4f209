/*
 * Shows how far the player's XP has come through the current level on the slider and as "(XP)
 * current / next"; it refreshes on enable and on each onStatsChanged.
 */
using UnityEngine;

/// <summary>
/// Displays the player's XP.
/// </summary>

[RequireComponent(typeof(UILabel))]
public class UIPlayerXP : MonoBehaviour
{
	public UISlider slider;

	void Awake () { MyPlayer.onStatsChanged += Refresh; }
	void OnDestroy () { MyPlayer.onStatsChanged -= Refresh; }
	void OnEnable () { Refresh(); }

	public void Refresh ()
	{
		int xp = MyPlayer.xp;
		int points, minXp, maxXp;
		GameConfig.GetPointsFromXP(xp, out points, out minXp, out maxXp);
		// Progress within the level, e.g. xp 1500 between 1000 and 2000 gives 0.5.
		slider.value = (float)(xp - minXp) / (float)(maxXp - minXp);
		GetComponent<UILabel>().text = "(XP) " + xp.ToString("N0") + " / " + maxXp.ToString("N0");
	}
}
