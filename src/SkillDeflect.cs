/*
 * Puts BuffDeflect on the own ship, adding a percentage of hull.
 * Instant: the strength and duration come from the "Deflect" talent (NPCs have it as a stat),
 * 25 and 10 seconds without it.
 */
using UnityEngine;

/// <summary>
/// Deflect skill: temporarily reinforces the hull.
/// </summary>

public class SkillDeflect : GameSkill
{
	public override string skillIcon { get { return "Skill - Deflect"; } }
	public override float baseCooldown { get { return 30f; } }
	public override string cooldownReductionSpecName { get { return GameTools.specDefense; } }

	protected override void OnActivate ()
	{
		float str, dur;
		if (!mUnit.GetTalentData("Deflect", out str, out dur)) { str = 25f; dur = 10f; }
		mUnit.AddBuff("BuffDeflect", str, dur, mUnit);
		base.OnActivate();
	}
}
