/*
 * A dragon's ranged breath: sets the area around a hostile unit on fire. Every client applies a
 * heat damage-over-time to the units within the radius (the DOT only harms hostiles and only ticks
 * on their owner). Strength and duration come from the "DragonBreath" talent; without it the
 * strength follows the dragon's damage and it burns for 4 seconds. Dragons don't lob mortars or
 * poison (AIShip).
 */
using UnityEngine;
using TNet;

/// <summary>
/// Dragon breath skill.
/// </summary>

public class SkillDragonBreath : TargetableSkill
{
	public override string skillIcon { get { return "Skill - Dragon Breath"; } }
	public override SkillType type { get { return SkillType.Combat; } }
	public override bool groundTargetOnly { get { return true; } }
	public override float baseCooldown { get { return 12f; } }
	public override bool isAffectedByFog { get { return false; } }
	public override float targetRadius { get { return 4f; } }
	public override float maxRange { get { return 12f; } }
	public override GameTarget.Snapping snapping { get { return GameTarget.Snapping.HostileUnit; } }
	public override PlayerItem.DamageType damageType { get { return PlayerItem.DamageType.Heat; } }
	public override string cooldownReductionSpecName { get { return GameTools.specOffense; } }

	protected override void OnUse (Vector3 pos)
	{
		base.OnUse(pos);
		float str, dur;

		if (!mUnit.GetTalentData("DragonBreath", out str, out dur))
		{
			str = 25f * SkillInferno.CalculateStrength(mUnit, mUnit.maxDamage);
			dur = 4f;
		}
		if (mUnit.doCrit) str *= 2f;
		tno.Send("OnDragonBreath", Target.All, pos, targetRadius, str, dur);
	}

	[RFC] protected void OnDragonBreath (Vector3 pos, float radius, float strength, float duration)
	{
		GameTools.PlaySound(GameAudio.instance.mortarFire, 1f, Random.Range(0.8f, 1.2f), pos);
		Collider[] cols = Physics.OverlapSphere(pos, radius);
		var units = new List<GameUnit>();

		foreach (Collider col in cols)
		{
			GameUnit unit = col.GetComponentInParent<GameUnit>();
			if (unit == null || unit == mUnit || units.Contains(unit)) continue;
			units.Add(unit);
			unit.AddAoE(damageType).Refresh(strength, duration, mUnit);
		}
	}
}
