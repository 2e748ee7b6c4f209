using UnityEngine;

/// <summary>
/// Aimed Volley does a lot less deviation, but fires much less often.
/// </summary>

public class SkillAimedVolley : SkillVolley
{
	public override string skillIcon { get { return "Skill - Aimed Volley"; } }
	public override float baseCooldown { get { return 7f; } }

	protected override float deviation { get { return Mathf.Max(1f, (mGuns.baseDeviation - 1f) * 0.9f); } }
	protected override float damage { get { return base.damage * (cooldown / base.cooldown); } }
	protected override float velocity { get { return mGuns.baseVelocity + 1f; } }
}
