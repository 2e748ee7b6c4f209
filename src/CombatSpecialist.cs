/*
 * Every second, starting at a random offset, an active in-combat unit on its owning client has a
 * 2.5% chance to broadcast a BuffStat. That buff adds a fifth of the unit's value for its
 * Specialist item's highest stat.
 */
using UnityEngine;
using TNet;

/// <summary>
/// Fighting background to buff the ship based on the availability of valid spec bonus.
/// </summary>

public class CombatSpecialist : Attachable
{
	void Start () { InvokeRepeating("PeriodicCS", Random.Range(0f, 1f), 1f); }

	void PeriodicCS()
	{
		if (mUnit == null || !mUnit.isActive || !tno.isMine) return;

		if (mUnit.isInCombat && GameConfig.random.value < 0.025f)
		{
			var eq = mUnit.player.equipment;
			if (eq == null) return;

			var item = eq.GetChild<PlayerItem>("Specialist");
			if (item == null) return;

			var name = item.highestStat;
			if (string.IsNullOrEmpty(name)) return;

			float strength = 0.2f * mUnit.GetStat(name);
			// The RPC reaches all clients, so each builds the same buff. Its duration is 20
			// seconds when doCrit is set and 10 otherwise.
			tno.Send("OnSpcBuff", Target.All, name, strength, mUnit.doCrit ? 20f : 10f);
		}
	}

	[RFC]
	void OnSpcBuff (string statName, float strength, float duration)
	{
		// An existing BuffStat only has its strength, duration and source refreshed. Its stat name
		// stays as it was.
		var bs = mUnit.GetComponent<BuffStat>();
		if (bs != null)
		{
			bs.Refresh(strength, duration, mUnit);
		}
		else
		{
			bs = mUnit.gameObject.AddComponent<BuffStat>();
			bs.statName = statName;
			bs.duration = duration;
			bs.strength = strength;
			bs.sourceUnit = mUnit;
		}
	}
}
