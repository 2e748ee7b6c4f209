/*
 * Build a lighthouse by the source town. The build skills report the build position: IsClose tells
 * whether it is within 22 flat units of the town (false until OnInit has found it), and they call
 * Complete with the result.
 */
using UnityEngine;

/// <summary>
/// Quest that asks to build a lighthouse near the town that gave it out.
/// </summary>

public class QuestLighthouse : Quest
{
	public const float maxDistance = 22f;

	GameTown mTown;

	protected override void OnInit () { mTown = GameTown.Find(source); }

	/// <summary>
	/// Check if the position is close enough to the quest's town.
	/// </summary>

	public bool IsClose (Vector3 pos)
	{
		return (mTown != null) && (GameTools.GetFlatSqrDistance(mTown.position, pos) < maxDistance * maxDistance);
	}
}
