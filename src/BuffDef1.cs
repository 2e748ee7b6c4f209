/*
 * Every second a Defense-spec unit refreshes a hull buff worth a talent percentage of its hull. It
 * applies that buff to itself and to each non-hostile active ship in sight range.
 */
using UnityEngine;

/// <summary>
/// Missile defense type 1: nearby allies gain hull based on the unit's hull.
/// </summary>

public class BuffDef1 : Buff
{
	protected override string notificationText { get { return null; } }

	public override void OnActivate ()
	{
		Def1Update();
		InvokeRepeating("Def1Update", 1f, 1f);
	}

	public override void OnDeactivate ()
	{
		CancelInvoke("Def1Update");
	}

	void Def1Update ()
	{
		float bonus = (mUnit.player != null && mUnit.player.Get<int>("spec") == (int)PlayerClass.Spec.Defense) ?
			0.01f * mUnit.GetTalentStrength("Def1") * mUnit.GetStat(GameTools.statHull, false) : 0f;

		if (bonus > 0f)
		{
			ApplyBuff(mUnit, bonus);

			var list = mUnit.sightRangeList;

			for (int i = 0; i < list.size; ++i)
				ApplyBuff(list[i], bonus);
		}
	}

	void ApplyBuff (GameUnit target, float strength)
	{
		if (target && target is GameShip && target.isActive && GameConfig.GetReaction(target, mUnit) != GameConfig.Reaction.Hostile)
		{
			// The three-second duration outlasts the one-second tick, so the hull buff lapses
			// shortly after refreshing stops.
			target.GetBuff<BuffHull>(true).Refresh(strength, 3f, sourceUnit);
		}
	}
}
