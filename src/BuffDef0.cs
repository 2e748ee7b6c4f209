/*
 * For a player in the Defense spec, grants fixed resistances and an armor bonus that grows as
 * health drops. Both are rechecked every half second and fully reverted on deactivation.
 */
using UnityEngine;

/// <summary>
/// Missile defense type 0: adjust armor and resistances based on its current health.
/// </summary>

public class BuffDef0 : Buff
{
	const int resistBonus = 3;

	/// <summary>
	/// Values currently applied to the unit, so each update and deactivation can subtract exactly
	/// what was added.
	/// </summary>
	int mBonus;
	bool mResists;

	protected override string notificationText { get { return null; } }

	/// <summary>
	/// Periodically update the armor and resists.
	/// </summary>

	public override void OnActivate ()
	{
		InvokeRepeating("Def0Update", 0.5f, 0.5f);
		Def0Update();
	}

	/// <summary>
	/// Remove all bonuses.
	/// </summary>

	public override void OnDeactivate ()
	{
		CancelInvoke("Def0Update");

		if (mResists)
		{
			mResists = false;
			mUnit.AdjustStat(GameTools.statResHeat, -resistBonus);
			mUnit.AdjustStat(GameTools.statResCold, -resistBonus);
			mUnit.AdjustStat(GameTools.statResAcid, -resistBonus);
			mUnit.AdjustStat(GameTools.statResEle, -resistBonus);
		}

		if (mBonus != 0)
		{
			mUnit.AdjustStat(GameTools.statArmor, -mBonus);
			mBonus = 0;
		}
	}

	void Def0Update ()
	{
		// Units without a player get -1, which never matches Defense, so they receive no bonuses.
		int spec = (mUnit.player != null) ? mUnit.player.Get<int>("spec") : -1;

		if (!mResists && spec == (int)PlayerClass.Spec.Defense)
		{
			mResists = true;
			mUnit.AdjustStat(GameTools.statResHeat, resistBonus);
			mUnit.AdjustStat(GameTools.statResCold, resistBonus);
			mUnit.AdjustStat(GameTools.statResAcid, resistBonus);
			mUnit.AdjustStat(GameTools.statResEle, resistBonus);
		}
		else if (mResists && spec != (int)PlayerClass.Spec.Defense)
		{
			mResists = false;
			mUnit.AdjustStat(GameTools.statResHeat, -resistBonus);
			mUnit.AdjustStat(GameTools.statResCold, -resistBonus);
			mUnit.AdjustStat(GameTools.statResAcid, -resistBonus);
			mUnit.AdjustStat(GameTools.statResEle, -resistBonus);
		}

		int bonus = mUnit.GetStat(GameTools.statArmor, false);

		// The curve is (f + f²)/2 of missing health f: 0 at full health, 0.375 at half health, 1
		// at zero health.
		float factor = 1f - mUnit.health;
		factor = Mathf.Lerp(factor, factor * factor, 0.5f);

		// Talent strength is a percentage of armor: armor 200, talent 10 and factor 0.375 give
		// round(7.5) = 8.
		bonus = (spec == (int)PlayerClass.Spec.Defense) ? Mathf.RoundToInt(Mathf.Lerp(0, bonus * 0.01f * mUnit.GetTalentStrength("Def0"), factor)) : 0;

		if (mBonus != bonus)
		{
			if (mBonus != 0) mUnit.AdjustStat(GameTools.statArmor, -mBonus);
			mBonus = bonus;
			if (mBonus != 0) mUnit.AdjustStat(GameTools.statArmor, mBonus);
		}
	}
}
