/*
 * Diving suit tool: usable next to a shipwreck (within 5 units) that can be salvaged, and
 * salvages it.
 */
using UnityEngine;

/// <summary>
/// Diving suit skill: dive down to a nearby shipwreck and salvage it.
/// </summary>

public class SkillDivingSuit : GameSkill
{
	public const float range = 5f;

	public override string skillIcon { get { return "Skill - Diving Suit"; } }
	public override SkillType type { get { return SkillType.Peace; } }
	public override float baseCooldown { get { return 60f; } }

	public override bool isUsable
	{
		get
		{
			if (!base.isUsable || mUnit != MyPlayer.ownedShip) return false;
			Shipwreck wreck = Shipwreck.GetClosest(range);
			return wreck != null && wreck.canBeSalvaged;
		}
	}

	protected override void OnActivate ()
	{
		Shipwreck wreck = Shipwreck.GetClosest(range);
		if (wreck != null) wreck.Salvage();
		base.OnActivate();
	}
}
