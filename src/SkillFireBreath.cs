/*
 * Starts the ship's fire breath (a ShipFireBreath under it), which burns everything in front of the
 * bow. Strength and duration come from the "FireBreath" talent; without it the strength follows
 * the ship's damage and it lasts 5 seconds.
 */
using UnityEngine;

/// <summary>
/// Fire breath skill.
/// </summary>

public class SkillFireBreath : GameSkill
{
	/// <summary>
	/// The ship's fire breath.
	/// </summary>

	[System.NonSerialized] public ShipFireBreath breath;

	public override string skillIcon { get { return "Skill - Fire Breath"; } }
	public override float baseCooldown { get { return 20f; } }
	public override string cooldownReductionSpecName { get { return GameTools.specOffense; } }
	public override bool isUsable { get { return breath != null && base.isUsable; } }

	protected override void Awake ()
	{
		base.Awake();
		breath = GetComponentInChildren<ShipFireBreath>();
	}

	protected override void OnActivate ()
	{
		float str, dur;

		if (!mUnit.GetTalentData("FireBreath", out str, out dur))
		{
			str = 30f * SkillInferno.CalculateStrength(mUnit, mUnit.maxDamage);
			dur = 5f;
		}

		if (breath != null) breath.Activate(str, dur);
		base.OnActivate();
	}
}
