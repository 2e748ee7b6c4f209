/*
 * Shipwreck salvage. Every half second it looks for the nearest wreck within 1000 units and
 * completes when the player's active ship is within 5 flat units of it. Polling stops once the
 * quest is no longer valid.
 */
using UnityEngine;

/// <summary>
/// Collect shipwreck materials quest.
/// </summary>

public class QuestWreck : Quest
{
	protected override void OnInit ()
	{
		InvokeRepeating("PeriodicQW", Random.Range(0f, 0.5f), 0.5f);
	}

	void PeriodicQW ()
	{
		if (!isValid)
		{
			CancelInvoke("PeriodicQW");
			return;
		}

		Shipwreck wreck = Shipwreck.GetClosest(1000f);

		if (wreck != null && MyPlayer.ownedShip != null && MyPlayer.ownedShip.isActive)
		{
			Vector3 pos = MyPlayer.ownedShip.position;
			Vector2 playerPos = new Vector2(pos.x, pos.z);

			if (Vector2.Distance(wreck.pos2d, playerPos) < 5f)
			{
				Complete(true);
				CancelInvoke("PeriodicQW");
			}
		}
	}
}
