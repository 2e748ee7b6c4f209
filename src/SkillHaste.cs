/*
 * Puts BuffHaste on the own ship, which mends hull and sails every second.
 * Instant: the strength and duration come from the "Haste" talent (NPCs have it as a stat),
 * 20 and 10 seconds without it.
 */
using UnityEngine;

/// <summary>
/// Haste skill: the crew patches the ship up over a few seconds.
/// </summary>

public class SkillHaste : GameSkill
{
	public override string skillIcon { get { return "Skill - Haste"; } }
	public override float baseCooldown { get { return 30f; } }
	public override string cooldownReductionSpecName { get { return GameTools.specSupport; } }

	protected override void OnActivate ()
	{
		float str, dur;
		if (!mUnit.GetTalentData("Haste", out str, out dur)) { str = 20f; dur = 10f; }
		mUnit.AddBuff("BuffHaste", str, dur, mUnit);
		base.OnActivate();
	}
}
