/*
 * Toggles an air ship between flying and landed with no target step. In zones whose challenge
 * level is below 8 at Awake, it forces a landing every 3 seconds while the zone is contested or
 * always at war.
 */
using UnityEngine;

/// <summary>
/// Skill that enables the air ship to float above land or enemy ship and fire down at will.
/// </summary>

public class SkillAirShip : GameSkill
{
	[System.NonSerialized] private GameAirShip mAir;

	public override float baseCooldown { get { return 5f; } }

	public override string skillIcon { get { return (mAir != null && mAir.isFlying) ? "Skill - Float" : "Skill - Fly"; } }

	public override string skillName { get { return Localization.Get((mAir != null && mAir.isFlying) ? "Land" : "Fly"); } }
	public override string skillInfo { get { return Localization.Get((mAir != null && mAir.isFlying) ? "Land Info" : "Fly Info"); } }

	public override bool isUsable
	{
		get
		{
			if (mAir == null || !base.isUsable) return false;

			if (!mAir.isFlying)
			{
				// Taking off needs a challenge level above 32 in contested zones or above 11 when
				// always at war; landing only needs canLand.
				if (GameZone.isContested) return GameZone.challengeLevel > 32;
				if (GameConfig.alwaysAtWar) return GameZone.challengeLevel > 11;
				return true;
			}
			return mAir.canLand;
		}
	}

	protected override void Awake ()
	{
		base.Awake();
		mAir = mUnit as GameAirShip;
		if (GameZone.challengeLevel < 8) InvokeRepeating("PeriodicLand", 0.001f, 3f);
	}

	void PeriodicLand ()
	{
		if (mAir.isFlying && (GameZone.isContested || GameConfig.alwaysAtWar))
		{
			if (mAir.canLand) mAir.isFlying = false;
		}
	}

	protected override void OnActivate ()
	{
		// Toggles the state, refreshes the icon for the player's ship, then ends activation and
		// starts the cooldown at once.
		if (mAir != null) mAir.isFlying = !mAir.isFlying;

		// Temporarily swap the icon out
		if (mAir == MyPlayer.ship) UISkillIcon.RefreshIcon(this);

		Deactivate();
		ResetCooldown();
	}
}
