/*
 * Hunts one named pirate. On init, the owning ship either finds an existing Crew-faction ship with
 * the target name or asks the pathfinder for a path from a map edge and spawns the pirate along
 * it. Spawning only happens later, in a path callback, so FindPirateQ polls until the ship
 * appears, makes it the player's target if none is set, and then stops. The quest succeeds when
 * the global kill event reports that unit on the client that owns this quest. The static helpers
 * are shared with other quests.
 */
using UnityEngine;
using TNet;

/// <summary>
/// Quest that tasks the player with hunting and destroying a specific pirate.
/// </summary>

public class QuestPirate : Quest
{
	protected override void OnEnable ()
	{
		base.OnEnable();
		// Subscribing here and unsubscribing in OnDisable means only enabled quests receive the
		// static kill event.
		GameUnit.onKill += OnKill;
	}

	protected override void OnDisable ()
	{
		base.OnDisable();
		GameUnit.onKill -= OnKill;
	}

	void OnKill (GameUnit unit)
	{
		// tno.isMine limits completion to the owning client, so other clients that see the same
		// kill don't complete it as well.
		if (mTargetUnit == unit && tno.isMine)
		{
			Complete(true);
		}
	}

	/// <summary>
	/// Make sure that the pirate exists.
	/// </summary>

	protected override void OnInit ()
	{
		// Only the player's own ship sets up the pirate, and only while no target unit is known
		// yet.
		if (MyPlayer.ownedShip == mUnit && mTargetUnit == null && isValid)
		{
			if (GameTown.Find(source) == null)
			{
				Complete(false);
				return;
			}

			mTargetUnit = FindPirate(target);

			// With no existing pirate, spawning is asynchronous. A true result only means a path
			// query was queued, and CreatePirate runs later with its result.
			if (mTargetUnit == null && !FindSuitableSpawn(mUnit.position, CreatePirate))
			{
				Complete(false);
				return;
			}

			// Polling starts after 0.5 s and repeats every 0.1 s. This covers both the found and
			// the spawned case, because a spawned ship exists only after the path callback.
			InvokeRepeating("FindPirateQ", 0.5f, 0.1f);
		}
	}

	void FindPirateQ ()
	{
		mTargetUnit = FindPirate(target);

		if (mTargetUnit != null)
		{
			if (MyPlayer.target == null) MyPlayer.target = mTargetUnit;
			CancelInvoke("FindPirateQ");
		}
	}

	/// <summary>
	/// Stop searching for the pirate when the quest is done.
	/// </summary>

	protected override void OnComplete (bool success)
	{
		CancelInvoke("FindPirateQ");
		base.OnComplete(success);
	}

	/// <summary>
	/// Create the specified pirate.
	/// </summary>

	void CreatePirate (PFQuery query)
	{
		// Spawns at the node 21 steps before the end of the returned path and faces along the flat
		// direction toward query.end.
		PFNode node = query.GetNode(query.nodeCount - 21);
		Vector3 pos = node.pos;
		pos.y = 0f;

		Vector3 ahead = query.end - pos;
		ahead.y = 0;

		Pathfinding.instance.RecycleQuery(query);
		CreatePirate(target, pos, Quaternion.LookRotation(ahead).eulerAngles.y, 0);
	}

	/// <summary>
	/// Find the target pirate.
	/// </summary>

	static public GameShip FindPirate (string name)
	{
		if (string.IsNullOrEmpty(name)) return null;

		for (int i = 0; i < GameShip.list.size; ++i)
		{
			GameShip ship = GameShip.list[i];
			// Only Crew-faction ships count, so a ship of another faction with the same name is
			// skipped; the first match wins.
			if (ship.factionID != GameFaction.Crew) continue;
			if (ship.name == name) return ship;
		}
		return null;
	}

	/// <summary>
	/// Find the most suitable location to spawn other ships.
	/// </summary>

	static public bool FindSuitableSpawn (Vector3 myPos, PFQuery.OnPathCallback callback)
	{
		// An edge point becomes a candidate only if the terrain height sampled there is below this
		// value.
		const float maxHeight = -3f; 
		
		// Candidates are the midpoints of the four terrain edges. With terrainSize 512 they sit at
		// ±256 on one axis, and the other axis is randomised within ±179.2 (0.35 of the size).
		float hs = ZoneCreator.terrainSize * 0.5f;

		Vector3 left = new Vector3(-hs, 0, 0);
		left.y = GameTools.SampleHeight(left);

		Vector3 right = new Vector3(hs, 0, 0);
		right.y = GameTools.SampleHeight(right);

		Vector3 forward = new Vector3(0, 0, hs);
		forward.y = GameTools.SampleHeight(forward);

		Vector3 back = new Vector3(0, 0, -hs);
		back.y = GameTools.SampleHeight(back);

		List<Vector3> list = new List<Vector3>();
		float hd = ZoneCreator.terrainSize * 0.35f;

		if (left.y < maxHeight)
		{
			if (Pathfinding.instance.GetClosestNode(left.x, left.z).isReachable)
			{
				left.y = 0f;
				left.z = Random.Range(-hd, hd);
				list.Add(left);
			}
		}

		if (right.y < maxHeight)
		{
			if (Pathfinding.instance.GetClosestNode(right.x, right.z).isReachable)
			{
				right.y = 0f;
				right.z = Random.Range(-hd, hd);
				list.Add(right);
			}
		}

		if (forward.y < maxHeight)
		{
			if (Pathfinding.instance.GetClosestNode(forward.x, forward.z).isReachable)
			{
				forward.x = Random.Range(-hd, hd);
				forward.y = 0f;
				list.Add(forward);
			}
		}

		if (back.y < maxHeight)
		{
			if (Pathfinding.instance.GetClosestNode(back.x, back.z).isReachable)
			{
				back.x = Random.Range(-hd, hd);
				back.y = 0f;
				list.Add(back);
			}
		}

		if (list.size == 0)
		{
			// Fallback when no edge qualifies: search from the map centre, passing the same
			// maxHeight limit.
			PFNode node = Pathfinding.instance.FindClosestValidNode(Vector3.zero, float.MinValue, maxHeight, true, true, false);

			if (node == null)
			{
				Debug.LogWarning("Unable to find a suitable location to spawn a pirate");
				return false;
			}
			else
			{
				Vector3 center = node.pos;
				center.y = 0f;
				list.Add(center);
			}
		}

		// Picks a random candidate and queues a path query between it and myPos, which will call
		// the callback later.
		Vector3 towards = list[GameConfig.random.Range(list.size)];
		Pathfinding.instance.CreateQuery(towards, myPos, float.MinValue, -0.3f, null, callback, true);
		return true;
	}

	/// <summary>
	/// Create the specified pirate.
	/// </summary>

	static public void CreatePirate (string shipName, Vector3 pos, float angle, int extraChallenge = 0, float hp = 1f, float damage = 1f, int boss = 0)
	{
		int chal;
		// ChooseRandomShip returns the ship type and outputs its challenge through chal. Create
		// then receives these along with the HP, damage and boss values.
		string shipType = GameShip.ChooseRandomShip(shipName, extraChallenge, boss, out chal, false);
		GameShip.Create(shipName, shipType, GameFaction.Crew, pos, angle, chal, hp, damage, boss);
	}
}
