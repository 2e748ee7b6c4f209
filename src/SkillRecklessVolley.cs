/// <summary>
/// Reckless Volley fires cannons faster than normal, with the damage dealt per shot being reduced.
/// The deviation of bullets is greater, and critical strike chances are higher.
/// </summary>

public class SkillRecklessVolley : SkillVolley
{
	public override string skillIcon { get { return "Skill - Reckless Volley"; } }
	protected override float deviation { get { return (mGuns.baseDeviation + 1f) * (1f + 0.1f); } }
	protected override float damage { get { return base.damage * (cooldown / base.cooldown) * 0.8f; } }
	protected override float crit { get { return mGuns.baseCrit + 0.25f; } }
}
