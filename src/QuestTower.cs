/*
 * Lookout quest at the source town's tower. IsClose reports whether a position is within 22 units
 * of the town on the flat plane, and it returns false until OnInit has found the town.
 */
using UnityEngine;

/// <summary>
/// Quest that asks to observe a surrounding area from the top of one of the port guard towers.
/// </summary>

public class QuestTower : Quest
{
	public const float maxDistance = 22f;

	GameTown mTown;

	protected override void OnInit () { mTown = GameTown.Find(source); }

	/// <summary>
	/// Check if the ship is close enough to quest target.
	/// </summary>

	public bool IsClose (Vector3 pos)
	{
		return (mTown != null) && (GameTools.GetFlatSqrDistance(mTown.position, pos) < maxDistance * maxDistance);
	}
}
