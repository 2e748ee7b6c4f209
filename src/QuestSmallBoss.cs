/*
 * Boss variant of the pirate hunt. It reuses QuestPirate's lookup and spawn search, polls
 * MainLogicPB every 0.1 s until the boss ship exists, and succeeds when the owning client sees it
 * killed.
 */
using UnityEngine;

/// <summary>
/// Quest that tasks the player with hunting and destroying a specific pirate boss.
/// </summary>

public class QuestSmallBoss : Quest
{
	protected override void OnEnable ()
	{
		base.OnEnable();
		GameUnit.onKill += OnKill;
	}

	protected override void OnDisable ()
	{
		base.OnDisable();
		GameUnit.onKill -= OnKill;
	}

	void OnKill (GameUnit unit)
	{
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
		if (MyPlayer.ownedShip == mUnit && mTargetUnit == null)
		{
			if (GameTown.Find(source) == null)
			{
				Complete(false);
				return;
			}

			mTargetUnit = QuestPirate.FindPirate(target);

			if (mTargetUnit == null && !QuestPirate.FindSuitableSpawn(mUnit.position, CreatePirate))
			{
				Complete(false);
				return;
			}

			// The first poll waits a random 0–0.1 s before the 0.1 s repeats begin.
			InvokeRepeating("MainLogicPB", Random.Range(0f, 0.1f), 0.1f);
		}
	}

	void MainLogicPB ()
	{
		mTargetUnit = QuestPirate.FindPirate(target);

		if (mTargetUnit != null)
		{
			if (MyPlayer.target == null) MyPlayer.target = mTargetUnit;
			CancelInvoke("MainLogicPB");
		}
	}

	void CreatePirate (PFQuery query)
	{
		// Spawns 26 nodes before the path end, five nodes farther back than QuestPirate's spawn.
		PFNode node = query.GetNode(query.nodeCount - 26);
		Vector3 pos = node.pos;
		pos.y = 0f;

		Vector3 ahead = query.end - pos;
		ahead.y = 0;

		Pathfinding.instance.RecycleQuery(query);

		// The captainHP and captainDPS config values (defaults 4 and 1.25) are scaled by 1.5 and
		// 1.2, giving 6 and 1.5 with the defaults, and boss is passed as 1.
		float hp = GameConfig.Get<float>("captainHP", 4f);
		float dps = GameConfig.Get<float>("captainDPS", 1.25f);
		QuestPirate.CreatePirate(target, pos, Quaternion.LookRotation(ahead).eulerAngles.y, 0, hp * 1.5f, dps * 1.2f, 1);
	}

	/// <summary>
	/// Stop searching for the boss when the quest is done.
	/// </summary>

	protected override void OnComplete (bool success)
	{
		CancelInvoke("MainLogicPB");
		base.OnComplete(success);
	}
}
