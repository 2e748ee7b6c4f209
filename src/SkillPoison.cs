/*
 * Ground-targeted skill that lobs a poison barrel along a mortar arc and gives the projectile a
 * strength, a duration and a cling flag taken from talents. OnUse scatters the aim by accuracy.
 * Only when "Poison" talent data exists does it go on: it adjusts duration by ship support scaling
 * and crits, turns strength into a fraction, applies specialization talents and broadcasts
 * OnPoison to all clients. OnPoison spawns the barrel on each client and keeps it from hitting the
 * caster's own enabled colliders.
 */
using TNet;
using UnityEngine;

/// <summary>
/// Poison skill. Fires a toxic barrel that bursts on impact.
/// </summary>

public class SkillPoison : TargetableSkill
{
	NamedInt[] reqRes;

	public override NamedInt[] baseResources { get { if (reqRes == null) reqRes = new NamedInt[] { new NamedInt("powder", 3) }; return reqRes; } }
	public override string skillIcon { get { return "Skill - Poison"; } }
	public override SkillType type { get { return (mUnit.player != null) ? SkillType.Combat : SkillType.Combat; } }
	public override bool groundTargetOnly { get { return true; } }

	public override float cooldown { get {
		// Every player unit, whatever its specialization, loses Off2 percent of the cooldown. A
		// base of 20 with Off2 of 30 gives 14. Non-player units keep the base value.
		if (mUnit.player != null)
			return Mathf.Lerp(base.cooldown, 0f, 0.01f * mUnit.GetTalentStrength("Off2", 1));
		return base.cooldown;
	} }

	public override float baseCooldown { get { return 20f; } }
	public override bool isAffectedByFog { get { return false; } }
	public override float targetRadius { get { return 5f; } }
	public override float maxRange { get { return 14f; } }
	public override string[] raycastLayers { get { return new string[] { "Terrain", "Water" }; } }
	public override string highlightPrefabPath { get { return "Prefabs/Water Target"; } }
	public override string cooldownReductionSpecName { get { return GameTools.specDefense; } }

	public override bool isUsable
	{
		get
		{
			// Player units with the white flag buff can't fire in a contested zone unless PvP is
			// forced there.
			if (!base.isUsable || (mUnit.player != null &&
				!GameZone.isForcedPvP && mUnit.HasBuff<BuffWhiteFlag>() && GameZone.isContested)) return false;
			return true;
		}
	}

	// Called when the skill has been activated
	protected override void OnUse (Vector3 pos)
	{
		base.OnUse(pos);

		float devAngle = 0.3f * GameTools.GetDeviationAngle(mUnit.GetStat(GameTools.statAccuracy));
		pos.x += UnityEngine.Random.Range(-devAngle, devAngle);
		pos.z += UnityEngine.Random.Range(-devAngle, devAngle);

		Vector3 start = mUnit.position + Vector3.up;
		Vector3 rot = new Vector3(UnityEngine.Random.value * 360f, UnityEngine.Random.value * 360f, UnityEngine.Random.value * 360f);
		Vector3 vel = Cannon.CalculateMortarVelocity(start, pos);
		float strength, duration;

		if (mUnit.GetTalentData("Poison", out strength, out duration))
		{
			GameShip ship = mUnit as GameShip;
			// For player ships, duration moves 10% of the way toward its support-scaled value;
			// duration 10 with scaleSupport 2 becomes 11.
			if (ship != null && ship.player != null) duration = Mathf.Lerp(duration, duration * ship.scaleSupport, 0.1f);

			bool cling = (mUnit.GetStat(GameTools.statSticky) > 0);

			if (mUnit.doCrit) { duration *= 2f; cling = true; }

			// Talent strength is read as a percentage, so 50 becomes 0.5 before Sup3 multiplies
			// it.
			strength *= 0.01f;

			if (mUnit.player != null)
			{
				int spec = mUnit.player.specialization;

				// For Offense players, Off3 alone decides cling, overriding both the sticky stat
				// and a crit.
				if (spec == (int)PlayerClass.Spec.Offense) cling = mUnit.GetTalentStrength("Off3", 1) > 0;

				if (spec == (int)PlayerClass.Spec.Support)
				{
					duration *= (1f + 0.01f * mUnit.GetTalentStrength("Sup2"));
					strength *= (1f + 0.01f * mUnit.GetTalentStrength("Sup3"));
				}
			}
			// Duration comes before strength here, matching the OnPoison parameter order.
			tno.Send("OnPoison", Target.All, start, vel, rot, UnityEngine.Random.Range(0.8f, 1.2f), duration, strength, cling);
		}
	}
	// Calculate the target aim position
	protected override Vector3 GetAimTarget (GameUnit target)
	{
		// Leads a moving ship by its velocity times half the flat distance, so farther ships get
		// more lead.
		Vector3 aim = target.aimPosition;
		GameShip ship = target as GameShip;

		if (ship)
		{
			float distance = GameTools.GetFlatDistance(target.position, mUnit.position) / 2f;
			aim += ship.movementVelocity * distance;
		}
		return aim;
	}

	[RFC] void OnPoison(Vector3 pos, Vector3 vel, Vector3 angVel, float pitch, float duration, float strength, bool cling)
	{
		GameTools.PlaySound(GameAudio.instance.mortarFire, 1f, pitch, pos);
		GameObject go = Drararix.DynamicRoot.Create("Prefabs/Poison Barrel", pos, Quaternion.identity);

		Rigidbody rb = go.rigidbody;
		rb.velocity = vel;
		rb.angularVelocity = angVel;

		ExplosiveProjectile p = go.GetComponent<ExplosiveProjectile>();
		p.factionID = mUnit.factionID;
		p.source = mUnit;
		p.effectDuration = duration;
		p.effectClings = cling;
		p.baseDamage = strength;

		// Ignore collisions between the projectile and the shooter
		Collider col = go.GetComponentInChildren<Collider>();

		// Only enabled colliders are excluded. A missing or disabled barrel collider skips the
		// whole step.
		if (col != null && col.enabled)
		{
			Collider[] cols = mUnit.colliders;

			foreach (Collider c in cols)
			{
				if (c != null && c.enabled) Physics.IgnoreCollision(c, col, true);
			}
		}
	}
}
