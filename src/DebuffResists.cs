/*
 * Lowers heat, cold, acid, electric and nether resistances by the rounded strength. Deactivation
 * restores the stored amount and then clears it.
 */
using UnityEngine;
using TNet;

public class DebuffResists : Buff
{
	int mVal;

	public override void OnActivate ()
	{
		mVal = Mathf.RoundToInt(strength);
		// When the strength rounds to zero, for example 0.3, the penalty falls back to 2 on each
		// resistance.
		if (mVal == 0) mVal = 2;

		mUnit.AdjustStat(GameTools.statResHeat, -mVal);
		mUnit.AdjustStat(GameTools.statResCold, -mVal);
		mUnit.AdjustStat(GameTools.statResAcid, -mVal);
		mUnit.AdjustStat(GameTools.statResEle, -mVal);
		mUnit.AdjustStat(GameTools.statResNether, -mVal);
	}

	public override void OnDeactivate ()
	{
		mUnit.AdjustStat(GameTools.statResHeat, mVal);
		mUnit.AdjustStat(GameTools.statResCold, mVal);
		mUnit.AdjustStat(GameTools.statResAcid, mVal);
		mUnit.AdjustStat(GameTools.statResEle, mVal);
		mUnit.AdjustStat(GameTools.statResNether, mVal);
		mVal = 0;
	}
}
