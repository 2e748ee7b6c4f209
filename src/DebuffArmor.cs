/*
 * Lowers armor by the rounded strength. Deactivation adds that stored amount back once and clears
 * it, so a repeated call changes nothing.
 */
using UnityEngine;
using TNet;

/// <summary>
/// Debuff that reduces armor rating when set.
/// </summary>

public class DebuffArmor : Buff
{
	[System.NonSerialized] int mVal;

	protected override string notificationText
	{
		get
		{
			return null;
		}
	}

	public override void OnActivate ()
	{
		mVal = Mathf.RoundToInt(strength);
		mUnit.AdjustStat(GameTools.statArmor, -mVal);
	}

	public override void OnDeactivate ()
	{
		if (mVal != 0)
		{
			mUnit.AdjustStat(GameTools.statArmor, mVal);
			mVal = 0;
		}
	}
}
