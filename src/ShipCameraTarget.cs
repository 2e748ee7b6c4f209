/*
 * Keeps a static list of camera targets, each tied to its parent ship. Every frame, the target on
 * the local player's active ship points the follow camera at itself and publishes itself and its
 * ship through the static fields.
 */
using UnityEngine;
using TNet;

/// <summary>
/// Camera target attached to a ship. The player's own active ship becomes the camera's target.
/// </summary>

public class ShipCameraTarget : MonoBehaviour
{
	static public GameShip target;
	static public ShipCameraTarget current;
	static public List<ShipCameraTarget> list = new List<ShipCameraTarget>();

	[System.NonSerialized] public GameShip ship;
	[System.NonSerialized] Transform mTrans;

	void Awake () { mTrans = transform; }

	static public ShipCameraTarget Find (GameShip unit)
	{
		for (int i = 0; i < list.size; ++i)
		{
			var t = list[i];
			if (t.ship == unit) return t;
		}
		return null;
	}

	void OnEnable ()
	{
		list.Add(this);
		ship = NGUITools.FindInParents<GameShip>(gameObject);

		if (ship == null)
		{
			Debug.LogError("Expected to find a ship to work with", this);
			// Disabling also calls OnDisable, which removes this entry from the list again.
			enabled = false;
		}
	}

	void Update ()
	{
		if (ship == MyPlayer.ship && ship.isActive)
		{
			Drararix.FollowCameraTarget.Set(mTrans);
			current = this;
			target = ship;
		}
		else if (current == this)
		{
			current = null;
		}
	}

	void OnDisable ()
	{
		list.Remove(this);
		if (current == this) current = null;
	}
}
