/*
 * Guard tower build skill whose strength of 1 to 3 follows the zone challenge level and sets
 * prefab, radii and cost. It adds a 20-unit spacing rule and reports to tower quests.
 */
using UnityEngine;

public class SkillBuildTower : SkillBuildStructure
{
	protected virtual int idealStrength
	{
		get
		{
			int level = GameZone.challengeLevel;
			// Level 0–1 gives 1, level 2–4 gives 2, and 5 and above give 3.
			if (level < 2) return 1;
			if (level < 5) return 2;
			return 3;
		}
	}

	/// <summary>
	/// Strength 3 and above widens both radii.
	/// </summary>
	public override float targetRadius { get { return (idealStrength > 2) ? 3.5f : base.targetRadius; } }
	public override float placeRadius { get { return (idealStrength > 2) ? 2f : base.placeRadius; } }

	public override string skillIcon { get { return "Skill - Tower"; } }

	public override string prefabPath { get { return "Prefabs/Guard Tower S" + idealStrength; } }

	/// <summary>
	/// The cost set is chosen on first read from the strength at that moment and kept afterward.
	/// </summary>
	[System.NonSerialized] NamedInt[] mRequired;

	public override NamedInt[] baseResources
	{
		get
		{
			if (mRequired == null)
			{
				int str = idealStrength;

				if (str == 1)
				{
					mRequired = new NamedInt[]
					{
						new NamedInt("wood", 40),
						new NamedInt("stone", 10),
						new NamedInt("powder", 10),
					};
				}
				else if (str == 2)
				{
					mRequired = new NamedInt[]
					{
						new NamedInt("wood", 10),
						new NamedInt("stone", 35),
						new NamedInt("powder", 12),
					};
				}
				else if (str == 3)
				{
					mRequired = new NamedInt[]
					{
						new NamedInt("wood", 15),
						new NamedInt("stone", 50),
						new NamedInt("powder", 15),
					};
				}
				else
				{
					// Reached only for strengths outside 1–3, such as 4 from SkillBuildSiege.
					mRequired = new NamedInt[]
					{
						new NamedInt("wood", 50),
						new NamedInt("stone", 100),
						new NamedInt("powder", 50),
					};
				}
			}
			return mRequired;
		}
	}

	/// <summary>
	/// Determine whether the tower can be created.
	/// </summary>

	protected override string OnValidateTarget (Vector3 pos, GameUnit unit)
	{
		// Is there something blocking it?
		string error = base.OnValidateTarget(pos, unit);

		if (!string.IsNullOrEmpty(error)) return error;

		// Towers can't be created too close to other towers
		float minDist = 20f;
		// Squared to 400 to compare with sqrMagnitude.
		minDist *= minDist;

		for (int i = 0; i < GameBuilding.list.size; ++i)
		{
			GameBuilding b = GameBuilding.list[i];

			// Only GuardTower buildings count toward spacing.
			if (b is GuardTower && (pos - b.position).sqrMagnitude < minDist)
			{
				if (mTarget != null) mTarget.color = Color.red;
				return "Too close 2";
			}
		}

		// No towers inside the town itself
		for (int i = 0; i < GameTown.list.size; ++i)
		{
			GameTown t = GameTown.list[i];
			if (Vector3.SqrMagnitude(t.position - pos) < 10f * 10f)
			{
				// Being near a town only shows a tip; the spot is still accepted.
				if (mTarget != null) UIProTip.Show(34, null, 0);
				break;
			}
		}
		return null;
	}

	/// <summary>
	/// A tower has been created.
	/// </summary>

	protected override void OnUse (Vector3 pos)
	{
		base.OnUse(pos);
		if (MyPlayer.ownedShip == null) return;

		QuestTower[] qt = MyPlayer.ownedShip.GetComponents<QuestTower>();

		if (qt != null && qt.Length > 0)
		{
			for (int i = 0; i < qt.Length; ++i)
			{
				// A close quest completes with true and unlocks the achievement; otherwise the
				// first quest completes with false and no achievement is given.
				if (qt[i].IsClose(pos))
				{
					qt[i].Complete(true);
					Steam.UnlockAchievement("Guard Tower", true);
					return;
				}
			}
			qt[0].Complete(false);
		}
	}
}
