using UnityEngine;

/// <summary>
/// Fog debuff makes the unit less accurate.
/// </summary>

public class BuffFog : Buff
{
	// Don't show it -- will pop up every time the unit spawns
	protected override string notificationText { get { return null; } }

	[System.NonSerialized]
	int mAccuracy;

	public override void OnActivate ()
	{
		mAccuracy = Mathf.RoundToInt(mUnit.GetStat(GameTools.statAccuracy, false) * strength);
		mUnit.AdjustStat(GameTools.statAccuracy, -mAccuracy);
	}

	public override void OnDeactivate ()
	{
		mUnit.AdjustStat(GameTools.statAccuracy, mAccuracy);
	}
}
