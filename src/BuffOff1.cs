/*
 * Offense-spec aura. It runs once on activation and then every second until deactivation cancels
 * the timer. Each run refreshes a three-second BuffDamage on the unit and on every active,
 * non-hostile ship in its sight list.
 */
using UnityEngine;
using TNet;

public class BuffOff1 : Buff
{
	protected override string notificationText { get { return null; } }

	public override void OnActivate ()
	{
		Off1Update();
		InvokeRepeating("Off1Update", 1f, 1f);
	}

	public override void OnDeactivate ()
	{
		CancelInvoke("Off1Update");
	}

	void Off1Update()
	{
		// The value is zero when there is no player or the spec is not Offense, and then nothing
		// is refreshed. Talent 5 with damage 40 gives 0.01 × 5 × 40 = 2.
		float strength = (mUnit.player != null && mUnit.player.Get<int>("spec") == (int)PlayerClass.Spec.Offense ?
			0.01f * mUnit.GetTalentStrength("Off1") * mUnit.GetStat(GameTools.statDamage) :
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
			var bd = target.GetBuff<BuffDamage>(true);
			bd.Refresh(strength, 3f, sourceUnit);
		}
	}
}
