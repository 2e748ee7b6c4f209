/*
 * Poison debuff. On activation it lowers armor, speed and mobility by shares of their current
 * values, and deactivation adds those stored amounts back. Every half second the owning client
 * deals damage, scaled by strength, to a non-town unit that the source is allowed to damage.
 */
using UnityEngine;
using TNet;

public class BuffPoison : Buff
{
	const float interval = 0.5f;

	[System.NonSerialized] float mNextTick = 0;
	[System.NonSerialized] int mArmor = 0;
	[System.NonSerialized] int mSpeed = 0;
	[System.NonSerialized] int mMobi = 0;

	public override void OnActivate ()
	{
		// Strength is a fraction here. At 0.2, armor 30 loses round(30 × 0.2 × 0.5) = 3, and speed
		// 10 loses 2.
		mArmor = Mathf.RoundToInt(mUnit.GetStat(GameTools.statArmor) * strength * 0.5f);
		mSpeed = Mathf.RoundToInt(mUnit.GetStat(GameTools.statSpeed) * strength);
		mMobi = Mathf.RoundToInt(mUnit.GetStat(GameTools.statMobility) * strength);

		mUnit.AdjustStat(GameTools.statArmor, -mArmor);
		mUnit.AdjustStat(GameTools.statSpeed, -mSpeed);
		mUnit.AdjustStat(GameTools.statMobility, -mMobi);

		if (sourceUnit == MyPlayer.ownedShip && mUnit.factionID == MyPlayer.activeFaction)
			UIProTip.Show(29);
	}

	protected override void OnUpdate ()
	{
		if (mNextTick < Time.time)
		{
			mNextTick = Time.time + interval;
			// Towns still advance the timer but never take ticks.
			if (mUnit is GameTown) return;

			if (mUnit.isActive && mUnit.isMine)
				PeriodicPoison();
		}
	}

	void PeriodicPoison()
	{
		if (mUnit.isActive && mUnit.CanApplyDamageFrom(sourceUnit))
		{
			// The raw tick is 50 × strength, jittered by ±15% except on target dummies and
			// adjusted by GameConfig. It is then divided by maxHealth, because AdjustHP takes a
			// fraction.
			float damage = -100f * strength * 0.5f;

			if (!(mUnit is TargetDummy))
				damage *= UnityEngine.Random.Range(0.85f, 1.15f);

			GameConfig.AdjustDamage(ref damage, sourceUnit, mUnit, PlayerItem.DamageType.Direct, true);

			mUnit.AdjustHP(damage / mUnit.maxHealth, 0f, sourceUnit);
		}
	}

	public override void OnDeactivate ()
	{
		mUnit.AdjustStat(GameTools.statArmor, mArmor);
		mUnit.AdjustStat(GameTools.statSpeed, mSpeed);
		mUnit.AdjustStat(GameTools.statMobility, mMobi);
	}
}
