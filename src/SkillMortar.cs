/*
 * Targeted skill that fires an explosive barrel along a mortar arc, with damage based on the
 * unit's maximum damage stat. OnUse runs on the caster. It scatters the aim point by accuracy,
 * computes the launch velocity and a random spin, and scales damage by the Sup2 talent and by
 * crits. It then broadcasts OnMortar to all clients, and each one spawns the barrel with those
 * values and links it to the firing unit and its faction.
 */
using UnityEngine;
using TNet;

/// <summary>
/// Mortar skill. Fires a powerful shell that bursts on impact.
/// </summary>

public class SkillMortar : TargetableSkill
{
	NamedInt[] reqRes;

	public override NamedInt[] baseResources { get { if (reqRes == null) reqRes = new NamedInt[] { new NamedInt("powder", 3) }; return reqRes; } }
	public override string skillIcon { get { return "Skill - Mortar"; } }
	public override SkillType type { get { return (mUnit.player != null) ? SkillType.Combat : SkillType.Combat; } }
	/// <summary>
	/// Offense players lose Off2 percent of the cooldown: with the base of 15 and Off2 of 40,
	/// Lerp(15, 0, 0.4) gives 9.
	/// </summary>
	public override float cooldown { get { return (mUnit.player != null && mUnit.player.Get<int>("spec") == (int)PlayerClass.Spec.Offense) ? Mathf.Lerp(base.cooldown, 0f, 0.01f * mUnit.GetTalentStrength("Off2")) : base.cooldown; } }
	public override float baseCooldown { get { return 15f; } }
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
		float strength = GetDamage(mUnit.maxDamage);
		// Sup2 adds its strength as a percentage to five times max damage. Max damage 10 with Sup2
		// of 50 gives 75, or 150 on a crit.
		strength *= (1f + 0.01f * mUnit.GetTalentStrength("Sup2", 2));
		if (mUnit.doCrit) strength *= 2.0f;
		tno.Send("OnMortar", Target.All, start, vel, rot, UnityEngine.Random.Range(0.8f, 1.2f), strength);
	}

	static public float GetDamage (float damageStat)
	{
		return damageStat * 5f;
	}

	/// <summary>
	/// Runs on every client. The plain Projectile here carries only damage, with no effect duration
	/// or cling.
	/// </summary>
	[RFC] protected void OnMortar(Vector3 pos, Vector3 vel, Vector3 angVel, float pitch, float strength)
	{
		GameTools.PlaySound(GameAudio.instance.mortarFire, 1f, pitch, pos);
		GameObject go = Drararix.DynamicRoot.Create("Prefabs/Explosive Barrel", pos, Quaternion.identity);

		Rigidbody rb = go.rigidbody;
		rb.velocity = vel;
		rb.angularVelocity = angVel;

		Projectile p = go.GetComponent<Projectile>();
		p.factionID = mUnit.factionID;
		p.source = mUnit;
		p.baseDamage = strength;

		p.IgnoreCollision(go.GetComponentInChildren<Collider>(), mUnit.colliders);
	}
}
