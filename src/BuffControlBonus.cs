/*
 * Rewards territorial control by recomputing two bonuses every five seconds: hull for standing in
 * a zone the unit's faction dominates, and damage for each dominated neighbouring zone. Each
 * update removes the previous value before adding the new one.
 */
using UnityEngine;

public class BuffControlBonus : Buff
{
	// Don't show it on-screen that often
	protected override string notificationText { get { return null; } }

	[System.NonSerialized]
	int mDamage = 0;

	[System.NonSerialized]
	int mHull = 0;

	/// <summary>
	/// Counts how many of the four orthogonal neighbours of the current region the unit's faction
	/// dominates, so the result is 0 to 4; a missing region or faction 0 gives 0.
	/// </summary>
	static public int CountNearbyControl (GameUnit unit)
	{
		ZoneData loc = GameWorld.region;
		if (loc == null) return 0;
		int fac = unit.factionID;
		if (fac == 0) return 0;

		int count = 0;

		ZoneData zone = GameWorld.GetZone(loc.x - 1, loc.y);
		if (zone != null && zone.dominantPlayerFaction == fac) ++count;

		zone = GameWorld.GetZone(loc.x + 1, loc.y);
		if (zone != null && zone.dominantPlayerFaction == fac) ++count;

		zone = GameWorld.GetZone(loc.x, loc.y - 1);
		if (zone != null && zone.dominantPlayerFaction == fac) ++count;

		zone = GameWorld.GetZone(loc.x, loc.y + 1);
		if (zone != null && zone.dominantPlayerFaction == fac) ++count;

		return count;
	}

	static public bool IsInControlledRegion (GameUnit unit)
	{
		ZoneData loc = GameWorld.region;
		if (loc == null) return false;
		int fac = unit.factionID;
		if (fac == 0) return false;
		return loc.dominantPlayerFaction == fac;
	}

	public override void OnActivate ()
	{
		PeriodicBuff();
		// The first call above applies the bonuses at once, and the repeat refreshes them as the
		// unit moves between zones.
		InvokeRepeating("PeriodicBuff", 5f, 5f);
	}

	void PeriodicBuff ()
	{
		// Integer division: hull 250 in a controlled region gives 25 hull, and two controlled
		// neighbours give 250/20*2 = 24 damage.
		int control = IsInControlledRegion(mUnit) ? mUnit.GetStat(GameTools.statHull, false) / 10 : 0;
		int nearby = mUnit.GetStat(GameTools.statHull, false) / 20 * CountNearbyControl(mUnit);

		if (mHull != control)
		{
			if (mHull != 0) mUnit.AdjustStat(GameTools.statHull, -mHull);
			mHull = control;
			mUnit.AdjustStat(GameTools.statHull, mHull);
		}

		if (mDamage != nearby)
		{
			if (mDamage != 0) mUnit.AdjustStat(GameTools.statDamage, -mDamage);
			mDamage = nearby;
			mUnit.AdjustStat(GameTools.statDamage, mDamage);
		}
	}

	public override void OnDeactivate ()
	{
		CancelInvoke("PeriodicBuff");
		mUnit.AdjustStat(GameTools.statDamage, -mDamage);
		mUnit.AdjustStat(GameTools.statHull, -mHull);
		mDamage = 0;
		mHull = 0;
	}
}
