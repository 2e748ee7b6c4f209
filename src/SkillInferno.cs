/*
 * Ground-targeted skill that lobs a damage-typed barrel along a mortar arc and gives the
 * projectile a strength, an effect duration and a cling flag taken from talents. OnUse runs on the
 * caster. It scatters the aim point by accuracy and computes the launch velocity and a random
 * spin. Only if the unit has "Inferno" talent data does it go on: it scales strength by stats and
 * zone challenge, adjusts duration and cling for crits and specialization, and broadcasts
 * OnInferno to all clients. Each client then spawns the barrel, plays the fire sound and sets up
 * the projectile from those same values.
 */
using UnityEngine;
using TNet;

/// <summary>
/// Inferno deals powerful, high impact damage over a large area, igniting most everything.
/// </summary>

public class SkillInferno : TargetableSkill
{
	/// <summary>
	/// Built on the first read of baseResources and returned as the same array afterward.
	/// </summary>
	NamedInt[] reqRes;

	public override NamedInt[] baseResources { get { if (reqRes == null) reqRes = new NamedInt[] { new NamedInt("powder", 3) }; return reqRes; } }
	public override string skillIcon { get { return "Skill - Inferno"; } }
	public override SkillType type { get { return (mUnit.player != null) ? SkillType.Combat : SkillType.Combat; } }
	public override bool groundTargetOnly { get { return true; } }
	/// <summary>
	/// Offense players lose a percentage of the cooldown equal to their Off2 talent strength. With
	/// a base of 20 and Off2 of 25, Lerp(20, 0, 0.25) gives 15. Mathf.Lerp clamps, so Off2 of 100
	/// or more gives 0.
	/// </summary>
	public override float cooldown { get { return (mUnit.player != null && mUnit.player.Get<int>("spec") == (int)PlayerClass.Spec.Offense) ? Mathf.Lerp(base.cooldown, 0f, 0.01f * mUnit.GetTalentStrength("Off2")) : base.cooldown; } }
	public override float baseCooldown { get { return 20f; } }
	public override bool isAffectedByFog { get { return false; } }
	public override float targetRadius { get { return 5f; } }
	public override float maxRange { get { return 14f; } }
	public override string[] raycastLayers { get { return new string[] { "Terrain", "Water" }; } }
	public override string highlightPrefabPath { get { return "Prefabs/Water Target"; } }
	public override string cooldownReductionSpecName { get { return GameTools.specOffense; } }

	public override bool isUsable
	{
		get
		{
			// Player units with the white flag buff can't fire in a contested zone unless PvP is
			// forced there. Non-player units skip this check.
			if (!base.isUsable || (mUnit.player != null &&
				!GameZone.isForcedPvP && mUnit.HasBuff<BuffWhiteFlag>() && GameZone.isContested)) return false;
			return true;
		}
	}

	public override PlayerItem.DamageType damageType
	{
		get
		{
			// Falls back to Heat when there is no owning unit.
			if (mUnit != null) return mUnit.damageType;
			return PlayerItem.DamageType.Heat;
		}
	}

	// Balance between support and damage
	static public float CalculateStrength (GameUnit unit, float statA, float statB = 0f, float balance = 0f)
	{
		// Blends the two stats by balance and divides by the base stat value. The result then
		// scales from 30% at challenge level 0 up to full strength at level 13 and above. Example:
		// statA 10, statB 20, balance 0.5 and base value 15 give 1.0, which becomes 0.65 at
		// challenge 6.5.
		float strength = Mathf.Lerp(statA, statB, balance) / GameTools.baseStatValue;
		strength = Mathf.Lerp(0.3f * strength, strength, GameZone.challengeLevel / 13f);
		return strength;
	}

	// Called when the skill has been activated
	protected override void OnUse (Vector3 pos)
	{
		base.OnUse(pos);

		// Offsets the landing point randomly on x and z by up to 30% of the deviation angle
		// derived from accuracy.
		float devAngle = 0.3f * GameTools.GetDeviationAngle(mUnit.GetStat(GameTools.statAccuracy));
		pos.x += UnityEngine.Random.Range(-devAngle, devAngle);
		pos.z += UnityEngine.Random.Range(-devAngle, devAngle);

		// The launch point is one unit above the caster. The random Euler triple becomes the
		// barrel's angular velocity in OnInferno.
		Vector3 start = mUnit.position + Vector3.up;
		Vector3 rot = new Vector3(UnityEngine.Random.value * 360f, UnityEngine.Random.value * 360f, UnityEngine.Random.value * 360f);
		Vector3 vel = Cannon.CalculateMortarVelocity(start, pos);
		float strength, duration;

		// Without Inferno talent data nothing is sent, even though base.OnUse has already run.
		if (mUnit.GetTalentData("Inferno", out strength, out duration))
		{
			// Cling starts from the sticky stat. A crit doubles duration and forces cling.
			bool cling = (mUnit.GetStat(GameTools.statSticky) > 0);

			if (mUnit.doCrit) { duration *= 2f; cling = true; }

			// Strength is boosted by damage and support stats
			strength *= CalculateStrength(mUnit, mUnit.maxDamage, mUnit.maxSupport, 0.667f);

			if (mUnit.player != null)
			{
				int spec = mUnit.player.specialization;

				// For Offense players, Off3 alone decides cling, overriding both the sticky stat
				// and a crit.
				if (spec == (int)PlayerClass.Spec.Offense) cling = mUnit.GetTalentStrength("Off3") > 0;

				if (spec == (int)PlayerClass.Spec.Support)
				{
					// Support players gain Sup2 percent duration and Sup3 percent strength; Sup3
					// of 20 multiplies strength by 1.2.
					duration *= (1f + 0.01f * mUnit.GetTalentStrength("Sup2"));
					strength *= (1f + 0.01f * mUnit.GetTalentStrength("Sup3"));
				}
			}
			PlayerItem.DamageType type = damageType;
			// Direct damage is shown with the Heat barrel. Any type whose prefab fails to load
			// also falls back to Heat.
			if (type == PlayerItem.DamageType.Direct) type = PlayerItem.DamageType.Heat;
			string prefab = "Prefabs/Barrel - " + type.ToString();
			if (UnityTools.LoadResource(prefab, typeof(GameObject)) == null) prefab = "Prefabs/Barrel - Heat";
			// Argument order must match the OnInferno parameters; the random 0.8 to 1.2 value is
			// the sound pitch.
			tno.Send("OnInferno", Target.All, prefab, start, vel, rot, UnityEngine.Random.Range(0.8f, 1.2f), strength, duration, cling);
		}
	}
	// Calculate the target aim position
	protected override Vector3 GetAimTarget (GameUnit target)
	{
		// Leads a moving ship by its velocity times half the flat distance. At distance 10 with
		// velocity (2, 0, 0), the aim moves 10 units along x. Other units are aimed at directly.
		Vector3 aim = target.aimPosition;
		GameShip ship = target as GameShip;

		if (ship)
		{
			float distance = GameTools.GetFlatDistance(target.position, mUnit.position) / 2f;
			aim += ship.movementVelocity * distance;
		}
		return aim;
	}

	[RFC]
	void OnInferno(string prefab, Vector3 pos, Vector3 vel, Vector3 angVel, float pitch, float strength, float duration, bool cling)
	{
		GameTools.PlaySound(GameAudio.instance.mortarFire, 1f, pitch, pos);
		GameObject go = Drararix.DynamicRoot.Create(prefab, pos, Quaternion.identity);

		Rigidbody rb = go.rigidbody;
		rb.velocity = vel;
		rb.angularVelocity = angVel;

		ExplosiveProjectile p = go.GetComponent<ExplosiveProjectile>();
		p.factionID = mUnit.factionID;
		p.source = mUnit;
		p.effectDuration = duration;
		p.effectClings = cling;
		p.baseDamage = strength;

		// Keeps the barrel from colliding with the caster's own colliders as it leaves the launch
		// point.
		p.IgnoreCollision(go.GetComponentInChildren<Collider>(), mUnit.colliders);
	}
}
