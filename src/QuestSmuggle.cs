/*
 * Smuggling quest that completes on entering the target town while out of combat. A static list of
 * enabled instances lets IsActiveOn tell whether a unit carries one, and the ship's faction
 * colours are refreshed whenever one is enabled or disabled.
 */
using TNet;
using UnityEngine;

/// <summary>
/// Smuggle Goods is a thievery quest where the player needs to smuggle goods into the town without it being discovered.
/// </summary>

public class QuestSmuggle : Quest
{
	static List<QuestSmuggle> mList = new List<QuestSmuggle>();

	static public bool IsActiveOn (GameUnit unit)
	{
		for (int i = 0; i < mList.size; ++i)
			if (mList[i].unit == unit) return true;
		return false;
	}

	protected override void OnEnable ()
	{
		base.OnEnable();
		mList.Add(this);

		GameShip ship = unit as GameShip;
		if (ship != null) ship.UpdateFactionColors();
	}

	protected override void OnDisable ()
	{
		base.OnDisable();
		mList.Remove(this);

		GameShip ship = unit as GameShip;
		if (ship != null) ship.UpdateFactionColors();
	}

	void OnTriggerEnter (Collider col)
	{
		if (MyPlayer.ownedShip == mUnit)
		{
			GameTown town = col.GetComponentInParent<GameTown>();

			if (town != null && town.name == target)
			{
				// While in combat, entry is refused with a status message; because this only runs
				// on entering the trigger, the ship must leave and re-enter to try again.
				if (unit.isInCombat)
				{
					UIStatusBar.ShowLocalized("Out of combat");
				}
				else
				{
					Complete(true);
				}
			}
		}
	}
}
