using UnityEngine;
using TNet;

/// <summary>
/// Buff applied to player ships when they've hidden for a certain period of time.
/// </summary>

public class BuffWhiteFlag : Buff
{
	public override void OnActivate ()
	{
		var ship = mUnit as GameShip;
		if (ship != null) ship.UpdateFactionColors();

		if (MyPlayer.ownedShip == ship && GameZone.isContested) Steam.UnlockAchievement("White Flag");
	}

	public override void OnDeactivate ()
	{
		if (mUnit.player != null)
		{
			var ship = mUnit as GameShip;
			if (ship != null) ship.UpdateFactionColors();
		}
	}
}
