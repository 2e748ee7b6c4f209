/*
 * Capture a town. The target is the town's name; the quest succeeds once that town belongs to the
 * owner's faction, checked every second and on entering the town.
 */
using UnityEngine;

/// <summary>
/// Quest that tasks the player with capturing the target town for their faction.
/// </summary>

public class QuestCapture : Quest
{
	protected override void OnEnable ()
	{
		base.OnEnable();
		InvokeRepeating("PeriodicQC", 1f, 1f);
	}

	protected override void OnDisable ()
	{
		base.OnDisable();
		CancelInvoke("PeriodicQC");
	}

	void PeriodicQC ()
	{
		if (!isValid) CancelInvoke("PeriodicQC");
		else CheckCapture();
	}

	/// <summary>
	/// Arriving at the town completes the quest only if it has been captured.
	/// </summary>

	void OnTriggerEnter (Collider col) { if (isValid) CheckCapture(); }

	/// <summary>
	/// Complete the quest if the target town belongs to the owner's faction.
	/// </summary>

	void CheckCapture ()
	{
		if (MyPlayer.ownedShip != mUnit) return;
		string t = target;
		if (string.IsNullOrEmpty(t)) return;
		GameTown town = GameTown.Find(t);
		if (town != null && town.factionID == mUnit.factionID) Complete(true);
	}
}
