using UnityEngine;

/// <summary>
/// Buff applied to a unit when it's in combat.
/// </summary>

public class BuffInCombat : Buff
{
	public override void OnActivate ()
	{
		base.OnActivate();

		if (MyPlayer.ownedShip == mUnit)
		{
			MyPlayer.CompleteBonus(Quest.Bonus.Stealthy, false);
		}
	}

	protected override string notificationText { get { return null; } }
}
