/*
 * Extends the tower skill with a fourth strength at challenge level 12 and above, which brings the
 * siege icon, prefab Guard Tower S4, the wider radii and the largest cost set.
 */
using UnityEngine;

public class SkillBuildSiege : SkillBuildTower
{
	protected override int idealStrength
	{
		get
		{
			int level = GameZone.challengeLevel;
			if (level < 2) return 1;
			if (level < 5) return 2;
			if (level < 12) return 3;
			return 4;
		}
	}

	public override string skillIcon { get { return (idealStrength == 4) ? "Skill - Siege" : "Skill - Tower"; } }

	/// <summary>
	/// A tower has been created.
	/// </summary>

	protected override void OnUse (Vector3 pos)
	{
		base.OnUse(pos);
		if (MyPlayer.ownedShip == null) return;

		// Only strength 4 reports to lighthouse quests, after the base tower-quest handling has
		// run.
		if (idealStrength == 4)
		{
			QuestLighthouse[] ql = MyPlayer.ownedShip.GetComponents<QuestLighthouse>();

			if (ql != null && ql.Length > 0)
			{
				for (int i = 0; i < ql.Length; ++i)
				{
					if (ql[i].IsClose(pos))
					{
						ql[i].Complete(true);
						return;
					}
				}
				ql[0].Complete(false);
			}
		}
	}
}
