/*
 * Improve perk buff. On activation it adds a strength-percent share of the current damage and hull
 * stats, and strength/5 to range, accuracy and armor. It keeps the damage and hull amounts so
 * deactivation can subtract them. While active it heals the locally owned unit once per second
 * when it is out of combat.
 */
using UnityEngine;
using TNet;

/// <summary>
/// Buff applied when the ship has been given an "Improve" perk point.
/// </summary>

public class BuffImprove : Buff
{
	float mNextRegen = 0f;
	int mDamage = 0;
	int mHull = 0;

	public override void OnActivate ()
	{
		// Strength is read as a percent. With strength 10 and a damage stat of 50, mDamage is 5,
		// and extraStrength is round(10/5) = 2.
		float factor = strength * 0.01f;
		mDamage = Mathf.RoundToInt(factor * mUnit.GetStat(GameTools.statDamage));
		mHull = Mathf.RoundToInt(factor * mUnit.GetStat(GameTools.statHull));
		mUnit.AdjustStat(GameTools.statDamage, mDamage);
		mUnit.AdjustStat(GameTools.statHull, mHull);

		int extraStrength = Mathf.RoundToInt(strength / 5f);
		mUnit.AdjustStat(GameTools.statRange, extraStrength);
		mUnit.AdjustStat(GameTools.statAccuracy, extraStrength);
		mUnit.AdjustStat(GameTools.statArmor, extraStrength);
	}

	protected override void OnUpdate ()
	{
		float time = Time.time;

		if (mNextRegen < time)
		{
			// The next tick is moved one second ahead whether or not healing happens, so the check
			// runs at most once per second.
			mNextRegen = time + 1f;

			// The first AdjustHP argument is a fraction of max health, as other buffs show by
			// dividing by maxHealth. 0.04 is 4% per second.
			if (mUnit.isActive && !mUnit.isInCombat && mUnit.tno.isMine)
				mUnit.AdjustHP(0.04f, 0f, null);
		}
	}


	protected override string notificationText { get { return null; } }

	public override void OnDeactivate ()
	{
		mUnit.AdjustStat(GameTools.statDamage, -mDamage);
		mUnit.AdjustStat(GameTools.statHull, -mHull);

		int extraStrength = Mathf.RoundToInt(strength / 5f);
		mUnit.AdjustStat(GameTools.statRange, -extraStrength);
		mUnit.AdjustStat(GameTools.statAccuracy, -extraStrength);
		mUnit.AdjustStat(GameTools.statArmor, -extraStrength);
	}
}
