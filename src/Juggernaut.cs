/*
 * Runs a timed event in which one player ship at a time becomes the Juggernaut and is hunted by
 * the rest. The static isActive flag drives it: Update starts the event once enough players are
 * online, pauses TeamManager, and hands the role to an eligible ship through Activate. OnKill
 * counts that ship's kills and tracks the best streak and who holds it. When the Juggernaut dies,
 * its owner gets an item scaled by the streak and the role passes to a nearby eligible ship. When
 * the flag clears, the record is announced and the current Juggernaut explodes.
 */
using UnityEngine;

/// <summary>
/// Juggernaut event script.
/// </summary>

public class Juggernaut : MonoBehaviour
{
	static public bool isActive = false;

	bool mActive = false;
	GameShip mShip;
	int mCounter;
	int mMax;
	string mWinner;

	void Update ()
	{
		if (!isActive)
		{
			if (mActive)
			{
				mActive = false;
				TeamManager.instance.isPaused = false;

				if (mShip != null)
				{
					GameChat.SendNotification(Localization.Format("Jug3", mWinner, mMax), false);
					mShip.Explode();
					mShip = null;
				}
			}
			return;
		}

		if (!mActive)
		{
			// The server option can raise the threshold but never lower it below 4, so a setting
			// of 2 still needs 4 players.
			int required = Mathf.Max(4, TNManager.GetServerOption<int>("eventPlayerRequirement", 10));
			if (GamePlayer.list.size < required) return;

			mActive = true;
			TeamManager.instance.isPaused = true;
		}

		if (mShip == null)
		{
			for (int i = 0; i < GameShip.list.size; ++i)
			{
				GameShip ship = GameShip.list[i];

				if (ship.player != null && ship.isActive && CTF.IsEligible(ship))
				{
					Activate(ship);
					return;
				}
			}
		}
		else if (!mShip.isActive)
		{
			GamePlayer gp = mShip.player;

			if (gp != null)
			{
				// Integer division, so 12 kills passes 2 and anything under 5 kills passes 0.
				int quality = GameConfig.GetRandomQuality(2f, mCounter / 5);

				// Too few players? Reduce the quality of the reward
				if (GamePlayer.list.size < 4) quality = Mathf.Min((int)PlayerItem.Quality.Mythic, quality);
				else if (GamePlayer.list.size < 8) quality = Mathf.Min((int)PlayerItem.Quality.Legendary, quality);

				gp.GiveItem(GameConfig.GenerateRandomItem(gp.level, false, quality));
			}

			var list = mShip.sightRangeList;

			for (int i = 0; i < list.size; ++i)
			{
				GameShip ship = list[i] as GameShip;

				if (ship != null && ship.player != null && CTF.IsEligible(ship))
				{
					Activate(ship);
					return;
				}
			}

			// With no eligible ship in sight range the role is cleared, and the next Update
			// searches every ship in GameShip.list instead.
			mShip = null;
		}
	}

	void Activate (GameShip sh)
	{
		mShip = sh;
		GameChat.SendNotification(Localization.Format("Jug0", sh.name), false);
		mShip.AdjustHP(1f, 1f, null, 1f);
		mShip.AddBuff("BuffDamage", 200000f, 3600f, null);
		mShip.AddBuff("BuffInvulnerable", 3f, null);
		mShip.isGhost = true;
		mShip.ChangeFaction(0);
		mShip.onKillMsg = OnKill;
		// The streak restarts for each new holder, while mMax and mWinner keep the best streak
		// across holders.
		mCounter = 0;
	}

	void OnKill (string victor, string victim)
	{
		if (mShip != null)
		{
			++mCounter;

			if (mMax < mCounter)
			{
				mMax = mCounter;

				// A new record above 1 set by a different ship than the last record holder is
				// announced in place of the normal kill message. The first kill ever only sets
				// mMax to 1 and falls through to Jug1.
				if (mMax > 1 && mWinner != mShip.name)
				{
					mWinner = mShip.name;
					GameChat.SendNotification(Localization.Format("Jug2", mShip.name, mMax), false);
					return;
				}
				else mWinner = mShip.name;
			}
			GameChat.SendNotification(Localization.Format("Jug1", mShip.name, mCounter, victim), false);
		}
	}
}
