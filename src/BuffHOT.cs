/*
 * Heals the unit once per second while the buff lasts. It acts only on the owning client, never on
 * towns, and not when the source is hostile.
 */
using UnityEngine;

/// <summary>
/// Heal-over-time buff.
/// </summary>

public class BuffHOT : Buff
{
	const float interval = 1f;

	[System.NonSerialized]
	float mNextTick = 0f;

	protected override string notificationText { get { return null; } }

	protected override void OnUpdate ()
	{
		if (mNextTick < Time.time)
		{
			mNextTick = Time.time + interval;

			if (mUnit is GameTown) return;

			if (mUnit.isActive && mUnit.isMine)
			{
				PeriodicHeal();
			}
		}
	}

	void PeriodicHeal ()
	{
		if (GameConfig.GetReaction(mUnit, sourceUnit) == GameConfig.Reaction.Hostile) return;

		bool isShip = mUnit is GameShip;
		float dmg = strength * interval;

		if (!(mUnit is TargetDummy)) dmg *= Random.Range(0.85f, 1.15f);

		// The heal becomes a fraction of max health: strength 50 with max health 1000 gives about
		// 0.05 before the ±15% jitter.
		float health = dmg / mUnit.maxHealth;

		if (isShip)
		{
			if (dmg != 0f)
			{
				// Sails receive half the amount, measured against their own maximum.
				float sail = 0.5f * (dmg / ((mUnit as GameShip).maxSailHealth));
				GameConfig.AdjustDamage(ref health, ref sail, sourceUnit, mUnit, PlayerItem.DamageType.Direct, true);
				mUnit.AdjustHP(health, sail, sourceUnit, 1f);
			}
		}
		else if (health != 0f)
		{
			GameConfig.AdjustDamage(ref health, sourceUnit, mUnit, PlayerItem.DamageType.Direct, true);
			mUnit.AdjustHP(health, 0f, sourceUnit, 1f);
		}
	}
}
