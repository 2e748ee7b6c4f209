/*
 * Subdue-and-escort quest. The pirate must be beaten below a quarter of its health, which moves it
 * to the player's faction, and then led back to the source town being defended. OnInit finds or
 * spawns the pirate. The MainLogicSD coroutine first waits for the pirate, then every half second
 * checks for failure (pirate gone, town missing or hostile) and advances subdueStage. Killing the
 * pirate fails the quest. destination points at the pirate while subdueStage is below 1 and at the town
 * otherwise.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Subdue a pirate.
/// </summary>

public class QuestSubdue : Quest
{
	/// <summary>
	/// -1 while waiting for the pirate, 0 while it must be weakened, 1 while it is being escorted.
	/// </summary>
	public int subdueStage = 0;
	[System.NonSerialized] GameTown mDefend;

	public override GameUnit destination
	{
		get
		{
			if (subdueStage < 1) return targetUnit;
			return mDefend;
		}
	}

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
		// Killing the pirate fails the quest, and only on the owning client.
		if (mTargetUnit == unit && tno.isMine)
		{
			Complete(false);
		}
	}

	/// <summary>
	/// Make sure that the pirate exists.
	/// </summary>

	protected override void OnInit ()
	{
		mDefend = GameTown.Find(source);

		if (MyPlayer.ownedShip == mUnit && mTargetUnit == null)
		{
			// A missing or hostile source town makes the quest impossible from the start.
			if (mDefend == null || GameConfig.GetReaction(mDefend, mUnit) == GameConfig.Reaction.Hostile)
			{
				Complete(false);
				return;
			}
			
			mTargetUnit = GameShip.Find(target);

			if (mTargetUnit == null && !QuestPirate.FindSuitableSpawn(mUnit.position, CreatePirate))
			{
				Complete(false);
				return;
			}
		}

		// Starts even when this client doesn't own the ship, so subdueStage is tracked everywhere;
		// the monitoring loop acts only for the owner.
		StartCoroutine("MainLogicSD");
	}

	/// <summary>
	/// Create the specified pirate.
	/// </summary>

	void CreatePirate (PFQuery query)
	{
		PFNode node = query.GetNode(query.nodeCount - 26);
		Vector3 pos = node.pos;
		pos.y = 0f;

		Vector3 ahead = query.end - pos;
		ahead.y = 0;

		Pathfinding.instance.RecycleQuery(query);

		// HP multiplier of 1.5
		// damage multiplier of 0.75
		QuestPirate.CreatePirate(target, pos, Quaternion.LookRotation(ahead).eulerAngles.y, 0, 1.5f, 0.75f);
	}

	/// <summary>
	/// Monitor the progress and check for Subdue stage completion.
	/// </summary>

	IEnumerator MainLogicSD ()
	{
		subdueStage = -1;
		AIShip pirateAI = null;

		// Wait till the target exists
		for (;;)
		{
			yield return new WaitForSeconds(0.1f);

			// Find the target pirate
			mTargetUnit = GameShip.Find(target);

			// Nothing needs to be done if we already have a target
			if (mTargetUnit != null)
			{
				pirateAI = mTargetUnit.GetComponent<AIShip>();

				// A pirate already in the player's faction was subdued earlier, so the quest
				// resumes at the escort stage.
				if (mTargetUnit.factionID == MyPlayer.activeFaction)
				{
					subdueStage = 1;

					if (MyPlayer.ownedShip == mUnit)
					{
						pirateAI.FollowTarget(mUnit, true);
						if (MyPlayer.target == null) MyPlayer.target = mDefend;
					}
				}
				else
				{
					subdueStage = 0;
					if (MyPlayer.ownedShip == mUnit && MyPlayer.target == null) MyPlayer.target = mTargetUnit;
				}
				break;
			}
		}

		// Now monitor the target pirate
		for (;;)
		{
			yield return new WaitForSeconds(0.5f);
			
			// Non-owners keep waiting without checking anything.
			if (MyPlayer.ownedShip != mUnit) continue;

			//If the target pirate becomes inactive, fail.
			if (!mTargetUnit || !mTargetUnit.isActive)
			{
				Complete(false);
				break;
			}
			
			// If the town being defended is destroyed, this quest is lost.
			if (mDefend == null || GameConfig.GetReaction(mDefend, mUnit) == GameConfig.Reaction.Hostile)
			{
				Complete(false);
				break;
			}

			if (subdueStage == 0)
			{
				if (mTargetUnit.health < 0.25f)
				{
					// If the target was captured, award experience to the active faction ship
					if (mTargetUnit.factionID != mUnit.factionID)
					{
						// XP is the player's XP times the pirate's remaining health, for example
						// 1000 × 0.2 = 200, and it is awarded before the faction change.
						float xp = mUnit.xp * mTargetUnit.health;
						mTargetUnit.AwardXPToEnemies(xp, 0);

						mTargetUnit.ChangeFaction(mUnit.factionID);
						mTargetUnit.hudText.AddLocalized("Surrender" + GameConfig.random.Range(3), Color.white, 2f);
					}

					// If the target does not have AI, the mission is complete
					if (pirateAI == null)
					{
						Complete(true);
						break;
					}
					else
					{
						// If no unit is found by the source town's name, there is nowhere to
						// escort the pirate, so subduing it alone counts as success.
						MyPlayer.target = GameUnit.Find(this.source);

						if (MyPlayer.target == null)
						{
							Complete(true);
							break;
						}

						pirateAI.FollowTarget(mUnit, true);

						UIStatusBar.Show(Localization.Format("Escort to", mTargetUnit.name, this.source), 3f);
						subdueStage = 1;
					}
				}
			}
			else if (subdueStage == 1)
			{
				float dist = GameTools.GetFlatSqrDistance(mTargetUnit.position, mDefend.respawnPos);

				// This is a squared flat distance, so 100 means within 10 units of the town's
				// respawn point. The pirate then stops following and the quest succeeds.
				if (dist < 100f)
				{
					pirateAI.FollowTarget(null, true);
					Complete(true);
					break;
				}
			}
		}
	}

	protected override void OnComplete (bool success)
	{
		StopCoroutine("MainLogicSD");
		base.OnComplete(success);
	}
}
