/*
 * Lighthouse build skill that adds a 30-unit spacing rule to the base placement checks and, after
 * building, reports to the owned ship's lighthouse quests.
 */
using UnityEngine;

public class SkillBuildLighthouse : SkillBuildStructure
{
	/// <summary>
	/// Built on first read and reused, so the base cost before scaling is always 20 wood and 20
	/// stone.
	/// </summary>
	private NamedInt[] reqRes;

	public override string skillIcon { get { return "Skill - Lighthouse"; } }
	public override string  prefabPath { get { return "Prefabs/Lighthouse"; } }
	public override float   targetRadius { get { return 2f; } }
	public override float	placeRadius { get { return 1f; } }
	public override float	minHeight { get { return -0.5f; } }

	public override NamedInt[] baseResources
	{
		get
		{
			if (reqRes == null)
			{
				reqRes = new NamedInt[]
				{
					new NamedInt("wood", 20),
					new NamedInt("stone", 20),
				};
			}
			return reqRes;
		}
	}

	/// <summary>
	/// Determine if the lighthouse can be created.
	/// </summary>

	protected override string OnValidateTarget (Vector3 pos, GameUnit unit)
	{
		// Is there something blocking it?
		string error = base.OnValidateTarget(pos, unit);

		if (!string.IsNullOrEmpty(error)) return error;

		// Lighthouses can't be created too close to other lighthouses
		float minDist = 30f;
		// Squared to 900 to compare with sqrMagnitude, which includes the height difference.
		minDist *= minDist;

		for (int i = 0; i < GameBuilding.list.size; ++i)
		{
			GameBuilding b = GameBuilding.list[i];

			if (b is Lighthouse && (pos - b.position).sqrMagnitude < minDist)
			{
				if (mTarget != null) mTarget.color = Color.red;
				return "Too close 2";
			}
		}

		// No lighthouses inside the town itself
		for (int i = 0; i < GameTown.list.size; ++i)
		{
			GameTown t = GameTown.list[i];
			// A spot within 10 units of a town only shows a tip while a marker exists; the spot is
			// not rejected.
			if (Vector3.SqrMagnitude(t.position - pos) < 10f * 10f)
			{
				if (mTarget != null) UIProTip.Show(34, null, 0);
				break;
			}
		}
		return null;
	}

	/// <summary>
	/// A lighthouse has been created.
	/// </summary>

	protected override void OnUse (Vector3 pos)
	{
		base.OnUse(pos);
		if (MyPlayer.ownedShip == null) return;

		QuestLighthouse[] ql = MyPlayer.ownedShip.GetComponents<QuestLighthouse>();

		if (ql != null && ql.Length > 0)
		{
			for (int i = 0; i < ql.Length; ++i)
			{
				// The first quest close to the spot completes with true; if none is close, the
				// first quest completes with false.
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
