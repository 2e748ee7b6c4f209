/*
 * Drone buff. Activation adds 2 to four resistances and the rounded strength to diplomacy.
 * Playerless units also get that amount on hull, damage and armor. Each bonus is stored so
 * deactivation removes exactly it and then zeroes the fields. A one-second timer heals the locally
 * owned active unit.
 */
using UnityEngine;
using TNet;

/// <summary>
/// Buff applied by repair/resource drones.
/// </summary>

public class BuffUtility : Buff
{
	const int resistBonus = 2;

	int mHull = 0;
	int mDmg = 0;
	int mDef = 0;
	int mDip = 0;

	protected override string notificationText { get { return Localization.Get("BuffRegen"); } }

	public override void OnActivate ()
	{
		mUnit.AdjustStat(GameTools.statResHeat, resistBonus);
		mUnit.AdjustStat(GameTools.statResCold, resistBonus);
		mUnit.AdjustStat(GameTools.statResAcid, resistBonus);
		mUnit.AdjustStat(GameTools.statResEle, resistBonus);

		mDip = Mathf.RoundToInt(strength);
		if (mDip != 0) mUnit.AdjustStat(GameTools.statDiplomacy, mDip);

		// Player units skip these three stats. Their fields stay zero, so deactivation's zero
		// checks leave them untouched.
		if (mUnit.player == null)
		{
			mHull = mDip;
			mDmg = mHull;
			mDef = mHull;

			if (mHull != 0) mUnit.AdjustStat(GameTools.statHull, mHull);
			if (mDmg != 0) mUnit.AdjustStat(GameTools.statDamage, mDmg);
			if (mDef != 0) mUnit.AdjustStat(GameTools.statArmor, mDef);
		}

		InvokeRepeating("BuffUtilityRegen", 1f, 1f);
	}

	public override void OnDeactivate ()
	{
		// Stops the timer started in OnActivate so healing ends along with the buff.
		CancelInvoke("BuffUtilityRegen");

		mUnit.AdjustStat(GameTools.statResHeat, -resistBonus);
		mUnit.AdjustStat(GameTools.statResCold, -resistBonus);
		mUnit.AdjustStat(GameTools.statResAcid, -resistBonus);
		mUnit.AdjustStat(GameTools.statResEle, -resistBonus);

		if (mHull != 0) mUnit.AdjustStat(GameTools.statHull, -mHull);
		if (mDmg != 0) mUnit.AdjustStat(GameTools.statDamage, -mDmg);
		if (mDef != 0) mUnit.AdjustStat(GameTools.statArmor, -mDef);
		if (mDip != 0) mUnit.AdjustStat(GameTools.statDiplomacy, -mDip);
		mHull = 0;
		mDmg = 0;
		mDef = 0;
		mDip = 0;
	}

	/// <summary>
	/// Periodic regeneration, applied only if the ship is active.
	/// </summary>

	void BuffUtilityRegen ()
	{
		if (mUnit.isActive && mUnit.tno.isMine)
		{
			// Strength is raw points scaled by damageMultiplier, then turned into a fraction of
			// max health. Strength 5, multiplier 2 and maxHealth 1000 give 0.01.
			float amount = strength * GameConfig.damageMultiplier / mUnit.maxHealth;
			mUnit.AdjustHP(amount, amount, null);
		}
	}
}
