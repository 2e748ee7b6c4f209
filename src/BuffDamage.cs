/*
 * Adds strength, rounded to an integer, to damage on activation and subtracts the same rounded
 * value on deactivation.
 */
using UnityEngine;

public class BuffDamage : Buff
{
	protected override string notificationText { get { return Localization.Get(GameTools.statDamage); } }

	public override void OnActivate ()
	{
		mUnit.AdjustStat(GameTools.statDamage, Mathf.RoundToInt(strength));
	}

	public override void OnDeactivate ()
	{
		mUnit.AdjustStat(GameTools.statDamage, -Mathf.RoundToInt(strength));
	}
}
