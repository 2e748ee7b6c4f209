/// <summary>
/// Removes three quarters of mobility while active (integer math: 10 loses 7) and restores the same
/// amount.
/// </summary>
public class BuffChainShot : Buff
{
	[System.NonSerialized]
	int mVal;

	public override void OnActivate ()
	{
		mVal = mUnit.GetStat(GameTools.statMobility, false) * 3 / 4;
		mUnit.AdjustStat(GameTools.statMobility, -mVal);
	}

	public override void OnDeactivate ()
	{
		mUnit.AdjustStat(GameTools.statMobility, mVal);
	}
}
