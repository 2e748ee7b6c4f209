using UnityEngine;

/// <summary>
/// Quests specialization that allows nearby item pickup when the ship is sailing.
/// </summary>

public class PickupItems : Attachable
{
	void Start () { InvokeRepeating("PeriodicPickup", Random.Range(0f, 0.25f), 0.25f); }

	void PeriodicPickup ()
	{
		if (MyPlayer.ownedShip == mUnit && mUnit.isActive)
		{
			var pos = MyPlayer.ownedShip.position;
			var pos2d = new Vector2(pos.x, pos.z);
			float maxSqrDist = 8f * 8f;

			for (int i = 0; i < FloatingLoot.list.size; ++i)
			{
				var item = FloatingLoot.list[i];
				if (item == null || !item.canPickup) continue;

				float sqrDist = Vector2.SqrMagnitude(item.position - pos2d);

				if (sqrDist < maxSqrDist)
				{
					item.PickupLoot();
					break;
				}
			}
		}
	}
}
