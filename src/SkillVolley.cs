/*
 * Base for skills that fire every cannon of the unit's GunnerCrew at one point at once. Targeting
 * goes through the parent's validation, and CanUse rejects points that no cannon can reach. On
 * use, damage is scaled by talents and each cannon gets the same damage, spread, speed and crit
 * values. A sound then plays on all clients. Subclasses tune the shot by overriding the four
 * virtual stat properties.
 */
using UnityEngine;
using TNet;
using Drararix;

/// <summary>
/// All guns fire right away.
/// </summary>

public abstract class SkillVolley : TargetableSkill
{
	protected GunnerCrew mGuns;

	public override bool isUsable { get { return base.isUsable && mGuns.cannons.size != 0; } }
	public override SkillType type { get { return SkillType.Combat; } }
	public override GameTarget.Snapping snapping { get { return GameTarget.Snapping.HostileUnit; } }
	public override string skillIcon { get { return "Skill - Volley"; } }

	public override float cooldown
	{
		get
		{
			if (mUnit.player != null && mUnit.player.Get<int>("spec") == (int)PlayerClass.Spec.Offense)
				return Mathf.Lerp(base.cooldown, 0f, 0.01f * mUnit.GetTalentStrength("Off2"));
			return base.cooldown;
		}
	}

	public override float minRange { get { return 3f; } }
	public override float maxRange { get { return (mGuns != null) ? mGuns.maxRange : 0f; } }
	public override float minHeight { get { return 0f; } }
	public override string[] raycastLayers { get { return new string[] { "Terrain", "Water" }; } }
	public override string highlightPrefabPath { get { return "Prefabs/Water Target"; } }
	public override float baseCooldown { get { return 6f; } }
	public override string cooldownReductionSpecName { get { return GameTools.specOffense; } }
	public override PlayerItem.DamageType damageType { get { return (mUnit != null) ? mUnit.damageType : PlayerItem.DamageType.Physical; } }

	protected virtual float deviation { get { return mGuns.baseDeviation; } }
	protected virtual float velocity { get { return mGuns.baseVelocity; } }
	protected virtual float crit { get { return mGuns.baseCrit; } }
	protected virtual float damage { get { return mGuns.baseDamage * 2.5f; } }

	protected override void Awake()
	{
		mGuns = GetComponent<GunnerCrew>();

		if (mGuns == null)
		{
			// Without a GunnerCrew the component disables itself and skips base initialization,
			// since the stats and ranges here read from the crew.
			enabled = false;
		}
		else base.Awake();
	}

	protected override string OnValidateTarget (Vector3 pos, GameUnit unit)
	{
		if (!CanUse(pos))
		{
			if (mTarget != null)
			{
				UIProTip.Show(ProTip.VolleyMaxRange);
				mTarget.color = Color.yellow;
			}
			// Before rejecting, this also colours the ring yellow and shows the range tip.
			return "Target not in view";
		}
		return null;
	}
	
	public override bool CanUse (Vector3 pos)
	{
		int num = 0;

		for (int i = 0; i < mGuns.cannons.size; ++i)
		{
			// One cannon able to fire is enough to make the point valid.
			if (mGuns.cannons[i].CanFireAt(pos)) ++num;
		}
		return (num > 0);
	}

	protected override Vector3 GetAimTarget (GameUnit target)
	{
		Vector3 pos = target.aimPosition;
		var ship = target as GameShip;

		// Calculate the position that the target will likely occupy when the cannonball gets there
		if (ship) pos += ship.movementVelocity * (GameTools.GetFlatDistance(target.position, mUnit.position) / mGuns.baseVelocity);
		return pos;
	}

	protected override void OnUse (Vector3 pos)
	{
		base.OnUse(pos);

		if (mUnit == MyPlayer.ship)
		{
			UIProTip.Hide(ProTip.Volley, true);
			UIProTip.Hide(ProTip.VolleyMaxRange, true);
			UIProTip.Show(ProTip.MortarRange);
		}

		// Talents multiply baseDamage times 2.5 in turn. For example, a Volley strength of 50
		// turns 25 into 37.5.
		float damage = this.damage;

		// TALENT: Volley - +50% Damage
		damage *= (1f + 0.01f * mUnit.GetTalentStrength("Volley"));

		// TALENT: Arsenal - +1% Damage for each 1% Diplomacy
		damage *= (1f + 0.01f * mUnit.GetTalentStrength("Sup2", 2));

		// These values are read once so every cannon in the loop fires with identical values.
		float deviation = this.deviation;
		float velocity = this.velocity;
		float crit = this.crit;

		for (int i = 0; i < mGuns.cannons.size; ++i)
		{
			Cannon cannon = mGuns.cannons[i];
			mGuns.Fire(cannon, pos, damage, deviation, velocity, crit, null, false, false);
		}

		// Play the firing sound on every client
		tno.Send("PlayVS", Target.All);
	}

	/// <summary>
	/// Pitch is randomized between 0.8 and 1.2 on each client.
	/// </summary>
	[RFC] protected void PlayVS() { GameTools.PlaySound(GameAudio.instance.volleyFire, 1f, Random.Range(0.8f, 1.2f), mUnit.position, false, 128); }
}
