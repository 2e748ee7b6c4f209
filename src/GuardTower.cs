/*
 * Sets up a stationary building whose combat stats scale with its strength, the zone challenge
 * level and the NPC stat multiplier, with elemental ammo for strong towers at higher challenge.
 * Each frame it also offers a clickable repair icon while the local player's ship can repair it.
 */
using UnityEngine;

using TNet;

/// <summary>
/// Guard tower: stationary and strong.
/// </summary>

public class GuardTower : GameBuilding
{
	UIClickableTarget mTarget;
	/// <summary>
	/// Multiplies base hull and damage; at 1 or more with challenge above 3 the tower may pick
	/// elemental ammo, and above 1.5 elemental shots lower damage.
	/// </summary>
	public float strength = 1f;

    /// <summary>
    /// Towers give less XP since they are stationary
    /// </summary>

    public override float xp { get { return base.xp * 0.2f; } }

	/// <summary>
	/// Towers have their own icon on the map.
	/// </summary>

	public override string mapIcon { get { return "Map Icon - Tower"; } }

    /// <summary>
    /// Offer a repair target when the player's ship is able to repair this tower.
    /// </summary>

    protected override void Update ()
	{
		base.Update();

		// The icon is created once and kept while no skill is active, the tower is damaged and the
		// player's repair skill can reach it; when any condition lapses it is destroyed below.
		if (GameSkill.activeSkill == null && MyPlayer.ship != null && secondaryHealth < 1f)
		{
			SkillRepair sr = MyPlayer.ship.GetComponent<SkillRepair>();

			if (sr != null && sr.isUsable && sr.CanUse(position))
			{
				if (mTarget == null)
				{
					mTarget = UIClickableTarget.Create(transform, sr.skillIcon);
					mTarget.onClick = delegate ()
					{
						// Clicking repairs and removes the icon; a new one appears on a later
						// frame if repair is still possible.
						sr.Use(this);
						if (mTarget)
						{
							mTarget.DestroySelf();
							mTarget = null;
						}
					};
				}
				return;
			}
		}

		if (mTarget != null)
		{
			mTarget.DestroySelf();
			mTarget = null;
		}
	}

	protected override void SetInitialStats ()
	{
		int ch = GameZone.challengeLevel;
		int addBonus = Mathf.RoundToInt(GameConfig.GetNPCStatMultiplier(ch));

		// Hull and damage should increase with strength
		float hp = strength * GameConfig.Get("towerHP", 15f);
		float dps = strength * GameConfig.Get("towerDPS", 1.5f);

		// Lower the stats at lowest challenge (tutorial)
		hp *= Mathf.Lerp(0.3f, 1f, ch * 0.1f);
		// Lerp clamps its t, so from challenge 10 on, hp gets full weight 1 and dps 1.5; at
		// challenge 0 the weights are 0.3 and 0.5.
		dps *= Mathf.Lerp(0.5f, 1.5f, ch * 0.1f);

		if (factionID == 0)
		{
			// Smuggler towers should only strengthen their defense
			float challengeMult = GameConfig.challengeMultiplier;
			hp *= Mathf.Lerp(1f, challengeMult, 0.7f);
			dps *= Mathf.Lerp(1f, challengeMult, 0.3f);
		}

		dps *= 8f;

		PlayerItem.DamageType ammo = PlayerItem.DamageType.Physical;

		// Try to pick a more suitable ammo type
		if (strength >= 1f && ch > 3)
		{
			ammo = GameConfig.ChooseAppropriateAmmo(this);
		}
		else
		{
			// Towers that keep physical ammo by this rule gain one point of shredding instead.
			AdjustBaseStat(GameTools.statShredding, 1);
		}

		if (strength > 1.5f && ammo != PlayerItem.DamageType.Physical)
		{
			var gc = GetComponent<GunnerCrew>();

			switch (ammo)
			{
				case PlayerItem.DamageType.Heat:		dps /= 3f; gc.cannonballPrefab = "Prefabs/Cannonball - Dragon Heat"; break;
				case PlayerItem.DamageType.Cold:		dps /= 3f; gc.cannonballPrefab = "Prefabs/Cannonball - Dragon Cold"; break;
				case PlayerItem.DamageType.Acid:		dps /= 3f; gc.cannonballPrefab = "Prefabs/Cannonball - Dragon Acid"; break;
				case PlayerItem.DamageType.Electricity: dps /= 3f; gc.cannonballPrefab = "Prefabs/Cannonball - Dragon Electricity"; break;
				case PlayerItem.DamageType.Nether:		dps /= 2.5f; gc.cannonballPrefab = "Prefabs/Cannonball - Dragon Nether"; break;
			}
		}

		// Example with strength 1, challenge 0, default config, addBonus 0 and a non-zero faction:
		// hp is 15 × 0.3 = 4.5 and dps is 1.5 × 0.5 × 8 = 6, giving hull 450 and damage 600.
		AdjustBaseStat(GameTools.statHull, Mathf.RoundToInt((100 + addBonus) * hp));
		AdjustBaseStat(GameTools.statDamage, Mathf.RoundToInt((100 + addBonus) * dps));

		// Secondary stats use 100 plus addBonus times half the strength; range gets 20% more by
		// integer math, so 100 gives 120.
		addBonus = 100 + Mathf.RoundToInt(addBonus * Mathf.Lerp(0f, strength, 0.5f));

		AdjustBaseStat(GameTools.statAccuracy, addBonus);
		AdjustBaseStat(GameTools.statArmor, addBonus);
		AdjustBaseStat(GameTools.statRange, addBonus * 12 / 10);
		AdjustBaseStat(GameTools.statPiercing, addBonus);
	}
}
