/*
 * When mShip is set and the duration is positive, activation attaches and activates a Curse for
 * that duration. The damage stat rises by 10 × baseStatValue regardless, and deactivation removes
 * that bonus.
 */
using UnityEngine;
using TNet;

/// <summary>
/// Buff that all Wyrms apply to their attackers.
/// </summary>

public class DebuffCurse : Buff
{
	public override void OnActivate ()
	{
		if (mShip != null && duration > 0f)
		{
			Curse curse = NGUITools.AddMissingComponent<Curse>(gameObject);
			curse.Activate(sourceUnit, duration);
		}

		mUnit.AdjustStat(GameTools.statDamage, Mathf.RoundToInt(GameTools.baseStatValue * 10f));
	}

	public override void OnDeactivate ()
	{
		mUnit.AdjustStat(GameTools.statDamage, -Mathf.RoundToInt(GameTools.baseStatValue * 10f));
	}
}
