using UnityEngine;

/// <summary>
/// Adds hull, damage and diplomacy worth twice the base stat value.
/// </summary>

public class BuffFlawless : Buff
{
	int mAmount;

	public override void OnActivate ()
	{
		mAmount = Mathf.RoundToInt(GameTools.baseStatValue * 2f);
		mUnit.AdjustStat(GameTools.statHull, mAmount);
		mUnit.AdjustStat(GameTools.statDamage, mAmount);
		mUnit.AdjustStat(GameTools.statDiplomacy, mAmount);
	}

	public override void OnDeactivate ()
	{
		mUnit.AdjustStat(GameTools.statHull, -mAmount);
		mUnit.AdjustStat(GameTools.statDamage, -mAmount);
		mUnit.AdjustStat(GameTools.statDiplomacy, -mAmount);
		mAmount = 0;
	}
}
