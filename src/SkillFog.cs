/*
 * Instant: creates a fog effect around the own ship that lowers the accuracy of units inside it.
 * Strength (percent) and duration come from the "Fog" talent (NPCs have it as a stat), 50 and 15
 * seconds without it.
 */
using UnityEngine;

/// <summary>
/// Fog skill: surrounds the ship with a dense fog bank.
/// </summary>

public class SkillFog : GameSkill
{
	public override string skillIcon { get { return "Skill - Fog"; } }
	public override float baseCooldown { get { return 45f; } }
	public override string cooldownReductionSpecName { get { return GameTools.specSupport; } }

	protected override void OnActivate ()
	{
		float str, dur;
		if (!mUnit.GetTalentData("Fog", out str, out dur)) { str = 50f; dur = 15f; }
		Effect.Create("Fog", mUnit.position, str * 0.01f, dur, mUnit, false);
		base.OnActivate();
	}
}
