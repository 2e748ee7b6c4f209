/*
 * Last stand, granted after ten minutes in combat. Instant and used once: every unit in weapons
 * range that can be damaged takes 20 times the ship's damage (a quarter of it to the sails) on all
 * clients, then the skill removes itself and resets the player's combat time.
 */
using UnityEngine;
using TNet;

/// <summary>
/// Last stand skill that devastates everything around the ship.
/// </summary>

public class SkillIWIN : GameSkill
{
	public override string skillIcon { get { return "Skill - IWIN"; } }
	public override SkillType type { get { return SkillType.Combat; } }

	protected override void OnActivate ()
	{
		tno.Send("OnIWIN", Target.All, 20f * mUnit.maxDamage);

		GamePlayer gp = mUnit.player;
		if (gp != null) gp.shouldHaveIWIN = false;

		base.OnActivate();
		Destroy(this);
		if (MyPlayer.onSkillsChanged != null) MyPlayer.onSkillsChanged();
	}

	[RFC] protected void OnIWIN (float damage)
	{
		var list = mUnit.weaponsRangeList;

		for (int i = 0; i < list.size; ++i)
		{
			GameUnit unit = list[i];
			if (unit != null && unit.isActive && unit.CanApplyDamageFrom(mUnit, false))
				unit.ApplyDirectDamage(mUnit, damage, damage * 0.25f, PlayerItem.DamageType.Direct);
		}
	}
}
