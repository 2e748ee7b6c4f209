/*
 * Builds a tower without the parent OnUse chain, skipping quest and achievement handling, then
 * removes the item and flags a save and sync when the builder is the player's ship.
 */
using TNet;
using UnityEngine;

public class SkillBuildOneTower : SkillBuildTower
{
	/// <summary>
	/// A tower has been created.
	/// </summary>

	protected override void OnUse (Vector3 pos)
	{
		string fn = prefabPath;

		if (!string.IsNullOrEmpty(fn))
		{
			float pitch = UnityEngine.Random.Range(0.8f, 1.2f);
			PlayBuildSound(pos, pitch);
			tno.Send("PlayBuildSound", Target.Others, pos, pitch);
			GameBuilding.Create(prefabPath, pos, UnityEngine.Random.Range(0f, 360f), placeRadius, 1f, mUnit.factionID, 0f);
		}

		if (mUnit == MyPlayer.ownedShip)
		{
			MyPlayer.RemoveItem(item);
			MyPlayer.saveNeeded = true;
			MyPlayer.Sync();
		}
	}
}
