/// <summary>
/// Adds nothing to SkillVolley and uses its behavior unchanged.
/// </summary>
public class SkillNormalVolley : SkillVolley
{
}
