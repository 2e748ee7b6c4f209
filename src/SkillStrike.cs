/*
 * Fires a single turret shot at a ground or water point. The local side computes the damage once
 * and broadcasts it. Every client then plays the muzzle flash, pushes rigidbodies and applies
 * damage inside the blast radius. The turret found on the unit at Start drives the laser sight
 * while aiming. The impact point is taken from where the turret is aiming, not from the clicked
 * position. While a skill is being aimed, the strike is usable only once the barrel has swung onto
 * its target.
 */
using UnityEngine;
using TNet;
using Drararix;

/// <summary>
/// Turret-based instant damage skill.
/// </summary>

public class SkillStrike : TargetableSkill
{
	Turret mTurret;
	/// <summary>
	/// Built lazily on first read and then reused, so every read returns the same array.
	/// </summary>
	NamedInt[] reqRes;

	public override NamedInt[] baseResources
	{
		get
		{
			if (reqRes == null) reqRes = new NamedInt[] { new NamedInt("powder", 10) };
			return reqRes;
		}
	}

	public override float cooldown
	{
		get
		{
			// Offense-spec players move the cooldown one percent toward zero per talent point. For
			// example, a strength of 20 turns a 10 s cooldown into 8 s. Lerp clamps its factor, so
			// a strength of 100 or more gives zero.
			if (mUnit.player != null && mUnit.player.Get<int>("spec") == (int)PlayerClass.Spec.Offense)
				return Mathf.Lerp(base.cooldown, 0f, 0.01f * mUnit.GetTalentStrength("Off2"));
			return base.cooldown;
		}
	}

	public override string skillIcon { get { return "Skill - Strike"; } }
	public override SkillType type { get { return (mUnit.player != null) ? SkillType.Generic : SkillType.Combat; } }
	public override float baseCooldown { get { return 8f; } }
	public override bool isAffectedByFog { get { return false; } }
	public override float targetRadius { get { return 3f; } }
	public override float maxRange { get { return 18f; } }
	public override string[] raycastLayers { get { return new string[] { "Terrain", "Water" }; } }
	public override string highlightPrefabPath { get { return "Prefabs/Water Target"; } }
	public override string cooldownReductionSpecName { get { return GameTools.specOffense; } }

	public override bool isUsable
	{
		get
		{
			if (!base.isUsable) return false;
			if (mUnit.player != null && !GameZone.isForcedPvP && mUnit.HasBuff<BuffWhiteFlag>() && GameZone.isContested) return false;
			// A dot product above 0.95 means the barrel points within roughly 18 degrees of the
			// target. A squared distance under 4 means the aiming point is within 2 units of it.
			return mTurret != null && (GameSkill.activeSkill == null || (
				Vector3.Dot(mTurret.gunBarrel.forward, (mTurret.targetPos - mTurret.gunBarrel.position).normalized) > 0.95f &&
				Vector3.SqrMagnitude(mTurret.targetPos - mTurret.aimingPos) < 4f));
		}
	}

	protected override void Start()
	{
		base.Start();
		mTurret = mUnit.GetComponentInChildren<Turret>();
	}

	protected override void OnActivate()
	{
		base.OnActivate();
		if (mTurret != null) mTurret.showLaserSight = true;
	}

	protected override void OnDeactivate()
	{
		base.OnDeactivate();
		if (mTurret != null) mTurret.showLaserSight = false;
	}

	protected override void OnUse (Vector3 pos)
	{
		// The strike lands where the turret actually aims, which can lag behind the cursor.
		if (mTurret != null) pos = mTurret.aimingPos;
		base.OnUse(pos);

		float damage = mUnit.maxDamage * 10f;

		// TALENT: Arsenal - +1% Damage for each 1% Diplomacy
		damage *= (1f + 0.01f * mUnit.GetTalentStrength("Sup2", 2));

		// Example: a maxDamage of 5 gives 50. The crit then doubles whatever the talent multiplier
		// produced.
		if (mUnit.doCrit) damage *= 2f;

		tno.Send("OnStrike", Target.All, pos, targetRadius, 50000f, damage);
	}

	[RFC]
	protected void OnStrike (Vector3 pos, float radius, float force, float damage)
	{
		if (mTurret != null && mTurret.firingPoint != null)
		{
			Vector3 firingPos = mTurret.firingPoint.position;
			Quaternion rot = Quaternion.LookRotation(mTurret.firingPoint.forward);
			GunnerCrew gc = mUnit.GetComponent<GunnerCrew>();

			if (gc != null && gc.fireEffect != null)
			{
				var trans = gc.fireEffect.transform;
				trans.position = firingPos;
				trans.rotation = rot;
				gc.fireEffect.Emit(10);
			}
			else
			{
				var fire = DynamicRoot.Create("Prefabs/Fire Effect", firingPos, rot);

				if (fire != null)
				{
					var sys = fire.GetComponentInChildren<ParticleSystem>();
					if (sys != null) sys.Emit(10);

					DynamicRoot.Destroy(fire, 2f);
				}
			}
		}

		var cols = Physics.OverlapSphere(pos, radius);
		var list = new TNet.List<Rigidbody>();
		var proj = LayerMask.NameToLayer("Projectile");
		var loot = LayerMask.NameToLayer("Loot");

		foreach (var col in cols)
		{
			var rb = col.GetComponentInParent<Rigidbody>();

			// Several colliders can share one parent rigidbody, so the list makes each body
			// receive force and damage only once per strike.
			if (rb != null && !list.Contains(rb))
			{
				list.Add(rb);
				var v = rb.GetComponent<Vehicle>();

				if (v == null)
				{
					int layer = rb.gameObject.layer;

					// Bodies on the Projectile and Loot layers get no explosion force.
					if (layer != proj && layer != loot)
						rb.AddExplosionForce(force, pos, radius);
				}
				else v.AddExplosionForce(force, pos, radius);

				var unit = rb.GetComponent<GameUnit>();

				if (unit != null && unit.CanApplyDamageFrom(mUnit, false))
				{
					// The fourth argument is a quarter of the damage, passed alongside the full
					// amount.
					unit.ApplyDirectDamage(mUnit, damage, damage * 0.25f, PlayerItem.DamageType.Direct);
				}
			}
		}

		GameObject explosion = DynamicRoot.Create("Prefabs/Explosion - Medium Ship", pos, Quaternion.identity);
		Destroy(explosion, 4f);
	}
}
