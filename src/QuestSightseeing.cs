/*
 * Multi-stop sightseeing. While the quest runs, random drunk chatter appears over the ship. Each
 * arrival at the target town either completes the quest or moves the target to a random town that
 * isn't the source and isn't in the stored "visited" list.
 */
using System.Collections;
using TNet;
using UnityEngine;

/// <summary>
/// Sightseeing is a quest where the player needs to visit another town ending with coming to the town they wanted to visit originally.
/// </summary>

public class QuestSightseeing : Quest
{
	/// <summary>
	/// Start drunk jabbering.
	/// </summary>

	protected override void OnInit () { StartCoroutine("DrunkJabber"); }

	IEnumerator DrunkJabber ()
	{
		for (;;)
		{
			// A line appears every 10–20 seconds, shown only by the owning client.
			yield return new WaitForSeconds(UnityEngine.Random.Range(10f, 20f));

			if (tno.isMine)
			{
				unit.AddHudText(GameConfig.GetRandomDrunkSay(), Color.white, 2f, false);
			}
		}
	}

	void OnTriggerEnter (Collider col)
	{
		// If this is the ship, and the quest has currently pinned this town
		if (MyPlayer.ownedShip == mUnit)
		{
			GameTown town = col.GetComponentInParent<GameTown>();

			if (town != null && town.name == target)
			{
				if (stage < 2)
				{
					List<string> list = new List<string>();
					// The list is created and stored on the first redirect; while it is still
					// null, every town except the source and this one is a candidate.
					List<string> visited = Get<List<string>>("visited");

					for (int i = 0; i < GameTown.list.size; ++i)
					{
						string n = GameTown.list[i].name;

						if (n != this.source && n != town.name)
						{
							if (visited == null || !visited.Contains(n))
								list.Add(n);
						}
					}

					// This city is the last destination
					if (list.size == 0)
					{
						Complete(true);
					}
					// This city is not the last destination
					else
					{
						if (visited == null)
						{
							visited = new List<string>();
							Set("visited", visited);
						}

						visited.Add(town.name);
						// Stage goes from -1 or 0 to 1, then to 2. At stage 2 the next arrival
						// completes the quest, so there are at most two redirects, or fewer once
						// no candidates remain.
						stage = Mathf.Max(1, stage + 1);

						target = list[GameConfig.random.Range(list.size)];
						
						if (item != null)
						{
							item.name = Localization.Get(GetType() + " Item Name");
							item.info = FormatDescription(GetType() + " Item", source, target, null);
						}

						Track();
					}
				}
				else
				{
					Complete(true);
				}
			}
		}
	}
}
