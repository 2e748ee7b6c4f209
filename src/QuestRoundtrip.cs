/*
 * Two-leg delivery. The first arrival at the target town sets stage 1, moves the target back to
 * the source town and relabels the item as a delivery; arriving at the source after that completes
 * the quest.
 */
using UnityEngine;

/// <summary>
/// Round-trip is a variation of the Delivery quest, asking the player to go to a town and then come back.
/// </summary>

public class QuestRoundtrip : Quest
{
	void OnTriggerEnter (Collider col)
	{
		if (MyPlayer.ownedShip == mUnit)
		{
			GameTown town = col.GetComponentInParent<GameTown>();

			if (town != null && town.name == target)
			{
				if (stage == 1)
				{
					Complete(true);
				}
				else
				{
					stage = 1;
					target = this.source;

					if (item != null)
					{
						item.name = Localization.Get("QuestDelivery Item Name");
						item.info = FormatDescription("QuestDelivery", source, target, "QuestDelivery Item Info");
						item.icon = "Item - Crates";
					}

					Track();
				}
			}
		}
	}
}
