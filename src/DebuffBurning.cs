using UnityEngine;
using TNet;

/// <summary>
/// Stackable debuff that deals periodic damage of the chosen type.
/// </summary>

public class DebuffBurning : Buff
{
	const float interval = 0.5f;

	public PlayerItem.DamageType damageType = PlayerItem.DamageType.Heat;

	[System.NonSerialized] float mNextTick = 0;

	public override bool canStack { get { return true; } }

	protected override string notificationText { get { return null; } }

	protected override void OnUpdate ()
	{
		if (mNextTick < Time.time)
		{
			mNextTick = Time.time + interval;
			if (mUnit is GameTown) return;

			if (mUnit.isActive && mUnit.isMine)
				PeriodicDamage();
		}
	}

	void PeriodicDamage()
	{
		if (GameConfig.GetReaction(mUnit, sourceUnit) != GameConfig.Reaction.Hostile)
			return;

		bool isShip = (mUnit is GameShip);
		float hull = GameTools.HealthToHull(mUnit.maxHealth);
		float damageNorm = hull / GameTools.baseStatValue;

		float damage = strength * 0.5f / damageNorm;

		if (!(mUnit is TargetDummy))
			damage *= UnityEngine.Random.Range(0.85f, 1.15f);

		bool hasDamage = (damage != 0f);
		damage = -damage;

		if (isShip)
		{
			if (hasDamage)
			{
				float armorDamage = damage;

				// This modifies the damage values based on attacker's artillery value,
				// the target's artillery value, same for armor as well as resistances.
				GameConfig.AdjustDamage(ref damage, ref armorDamage, sourceUnit, mUnit, damageType, true);

				// Apply damage
				mUnit.AdjustHP(damage, armorDamage, sourceUnit, 1f);
			}
		}
		else if (damage != 0f)
		{
			GameConfig.AdjustDamage(ref damage, sourceUnit, mUnit, damageType, true);
			mUnit.AdjustHP(damage, 0f, sourceUnit, 1f);
		}
	}
}
