/*
 * Stacking damage-over-time debuff. Every half second the owning client damages a non-town target
 * whose reaction to the source is Hostile. When the affected ship is the local player's ship,
 * every update also vibrates the controller.
 */
using UnityEngine;
using TNet;

/// <summary>
/// Debuffs applied by hull fires, drones, sonic beams, etc.
/// </summary>

public class DebuffDOT : Buff
{
	const float interval = 0.5f;

	public PlayerItem.DamageType damageType;

	[System.NonSerialized] float mNextTick = 0;

	public override bool canStack { get { return true; } }

	protected override string notificationText { get { return null; } }

	public override void OnActivate()
	{
		if (sourceUnit == MyPlayer.ownedShip && mUnit.factionID == MyPlayer.activeFaction)
			UIProTip.Show(29);
	}

	protected override void OnUpdate ()
	{
		if (MyPlayer.ship == mUnit)
			Drararix.InputManager.Vibrate(0.15f);

		if (mNextTick < Time.time)
		{
			mNextTick = Time.time + interval;
			if (mUnit is GameTown) return;

			if (mUnit.isActive && mUnit.isMine)
				PeriodicDamage();
		}
	}

	void PeriodicDamage ()
	{
		if (GameConfig.GetReaction(mUnit, sourceUnit) != GameConfig.Reaction.Hostile)
			return;

		// The tick shrinks as hull grows: 0.005 × strength × baseStatValue / hull. A ship with
		// twice the base hull takes half the fraction. That fraction is multiplied by max health
		// and, for ships, also by max sail health.
		float damageNorm = GameTools.baseStatValue / GameTools.HealthToHull(mUnit.maxHealth);
		float damage = 0.01f * strength * 0.5f * damageNorm;

		if (!(mUnit is TargetDummy))
			damage *= UnityEngine.Random.Range(0.85f, 1.15f);

		GameShip ship = mUnit as GameShip;
		mUnit.ApplyDirectDamage(sourceUnit, (damage * mUnit.maxHealth), (ship != null) ? (damage * ship.maxSailHealth) : 0f, damageType);
	}
}
