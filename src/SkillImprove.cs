/*
 * Puts BuffImprove on the own ship, raising damage, hull and other stats.
 * Instant: the strength and duration come from the "Improve" talent (NPCs have it as a stat),
 * 20 and 30 seconds without it.
 */
using UnityEngine;

/// <summary>
/// Improve skill: temporarily improves the ship's stats.
/// </summary>

public class SkillImprove : GameSkill
{
	public override string skillIcon { get { return "Skill - Improve"; } }
	public override float baseCooldown { get { return 60f; } }
	public override string cooldownReductionSpecName { get { return GameTools.specSupport; } }

	protected override void OnActivate ()
	{
		float str, dur;
		if (!mUnit.GetTalentData("Improve", out str, out dur)) { str = 20f; dur = 30f; }
		mUnit.AddBuff("BuffImprove", str, dur, mUnit);
		base.OnActivate();
	}
}
