/*
 * Support-spec aura. It runs once on activation and then every second until deactivation cancels
 * the timer. Each run refreshes a three-second BuffUtility on the unit and on each active,
 * non-hostile ship it can see.
 */
using UnityEngine;
using TNet;

public class BuffSup1 : Buff
{
	protected override string notificationText { get { return null; } }

	public override void OnActivate ()
	{
		Sup1Update();
		InvokeRepeating("Sup1Update", 1f, 1f);
	}

	public override void OnDeactivate ()
	{
		CancelInvoke("Sup1Update");
	}

	void Sup1Update()
	{
		// The value is zero without a player or outside the Support spec, which skips all
		// refreshes. Talent 10 with diplomacy 30 gives 3.
		float strength = (mUnit.player != null  && mUnit.player.Get<int>("spec") == (int)PlayerClass.Spec.Support ?
			0.01f * mUnit.GetTalentStrength("Sup1") * mUnit.GetStat(GameTools.statDiplomacy) :
			0f);

		if (strength > 0f)
		{
			ApplyBuff(mUnit, strength);

			var list = mUnit.sightRangeList;

			for (int i = 0; i < list.size; ++i)
			{
				ApplyBuff(list[i], strength);
			}
		}
	}

	void ApplyBuff(GameUnit target, float strength)
	{
		if (target && target is GameShip && target.isActive && GameConfig.GetReaction(target, mUnit) != GameConfig.Reaction.Hostile)
		{
			target.GetBuff<BuffUtility>(true).Refresh(strength, 3f, sourceUnit);
		}
	}
}
