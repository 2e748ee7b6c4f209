/*
 * Runs a capture-the-flag event while the static isActive is set. Once enough players are present
 * it picks two distant towns and spawns one networked flag per team. Each frame it assigns players
 * to the two factions, keeps uncarried flags at home and scores a capture when a carried flag
 * reaches the other team's home flag. Pickups and drops arrive through trigger and death
 * callbacks, and clearing isActive makes the next frame undo everything.
 */
using UnityEngine;
using TNet;

/// <summary>
/// Very specific script that is attached to the Game of Ships script.
/// </summary>

public class CTF : MonoBehaviour
{
	public bool shuffleTeams = false;
	bool mActive = false;

	// Evaluate only players
	List<GamePlayer> mPlayers0 = new List<GamePlayer>();
	List<GamePlayer> mPlayers1 = new List<GamePlayer>();
	const int faction0 = 0;
	const int faction1 = 2;
	/// <summary>
	/// Network players waiting for their GamePlayer to exist; once found, they move to mUnknown to
	/// be given a team.
	/// </summary>
	List<TNet.Player> mJoined = new List<TNet.Player>();
	List<GamePlayer> mUnknown = new List<GamePlayer>();

	public static bool isActive = false;

	// Towns
	GameTown mTown0, mTown1;
	AttachableTarget mAtt0, mAtt1;
	int mScore0 = 0;
	int mScore1 = 0;
	string mName0, mName1;
	Color mColor0, mColor1;

	/// <summary>
	/// Cache some of the values.
	/// </summary>

	void Start ()
	{
		mName0 = GameConfig.GetFactionName(faction0);
		mName1 = GameConfig.GetFactionName(faction1);
		mColor0 = GameConfig.GetFactionColor(faction0);
		mColor1 = GameConfig.GetFactionColor(faction1);
		mName0 = NGUIText.EncodeColor(mName0, mColor0);
		mName1 = NGUIText.EncodeColor(mName1, mColor1);
	}

	/// <summary>
	/// Periodic update.
	/// </summary>

	void Update ()
	{
		if (isActive)
		{
			if (!mActive)
			{
				// Waits, rather than failing, until at least max(4, eventPlayerRequirement)
				// players are present; the option defaults to 10.
				if (GamePlayer.list.size < Mathf.Max(4, TNManager.GetServerOption<int>("eventPlayerRequirement", 10)))
				{
					return;
				}

				if (GameTown.list.size < 2)
				{
					UIGameChat.AddCurrent(Localization.Get("CTF Err"));
					isActive = false;
					return;
				}

				// Choose the random towns. We want them at least a certain distance apart for this event to be interesting.
				mTown0 = GameTown.list[Random.Range(0, GameTown.list.size)];
				float greatestDist = 0f;

				// The second town is the one farthest from the first by flat squared distance.
				for (int i = 0; i < GameTown.list.size; ++i)
				{
					GameTown next = GameTown.list[i];
					if (next == mTown0) continue;
					float dist = GameTools.GetFlatSqrDistance(next.position, mTown0.position);

					if (dist > greatestDist)
					{
						greatestDist = dist;
						mTown1 = next;
					}
				}

				mActive = true;
				mScore0 = 0;
				mScore1 = 0;

				// Disable all standard level-up functionality
				GameZone.Set("lockTeams", true);
				GameZone.Set("battle", true);
				TeamManager.instance.isPaused = true;

				GameChat.SendNotification(Localization.Get("CTF Begin"), false);

				for (int i = 0; i < GameShip.list.size; ++i)
				{
					// Ships with no player are destroyed, so only player ships take part.
					if (GameShip.list[i].player == null)
						GameShip.list[i].Explode();
				}

				for (int i = 0; i < GamePlayer.list.size; ++i)
				{
					GamePlayer p = GamePlayer.list[i];
					mJoined.Add(p.netPlayer, true);
				}

				// Objectives
				TNManager.onObjectCreated = delegate (GameObject go)
				{
					if (go.name == "Red HL")
					{
						mAtt0 = NGUITools.AddMissingComponent<AttachableTarget>(go);
						mAtt0.onTrigger = OnTrigger0;
					}
					else if (go.name == "Green HL")
					{
						mAtt1 = NGUITools.AddMissingComponent<AttachableTarget>(go);
						mAtt1.onTrigger = OnTrigger1;
					}

					if (mAtt0 != null && mAtt1 != null)
					{
						TNManager.onObjectCreated = null;
					}
				};

				TNManager.Create("Prefabs/Red HL", true);
				TNManager.Create("Prefabs/Green HL", true);
			}

			// Must be active
			mTown0.ChangeFaction(faction0);
			mTown1.ChangeFaction(faction1);

			// Recently joined players
			if (mJoined.size != 0)
			{
				// The index advances only when an entry stays in the list; a player whose
				// GamePlayer is not found yet is retried next frame.
				for (int i = 0; i < mJoined.size; )
				{
					TNet.Player player = mJoined[i];
					if (player == null) mJoined.RemoveAt(i);
					else
					{
						GamePlayer p = GamePlayer.Find(player.id);

						if (p != null)
						{
							mPlayers0.Remove(p);
							mPlayers1.Remove(p);
							mUnknown.Add(p, true);
							mJoined.RemoveAt(i);
						}
						else ++i;
					}
				}
			}

			// Unaccounted players
			if (mUnknown.size != 0)
			{
				for (int i = 0; i < mUnknown.size; )
				{
					GamePlayer p = mUnknown[i];
					// Observers and players without an active ship stay queued until ChooseTeam
					// accepts them.
					if (!p.isObserver && ChooseTeam(p)) mUnknown.RemoveAt(i);
					else ++i;
				}
			}

			// Faction changes
			for (int i = 0; i < mPlayers0.size; )
			{
				GamePlayer p = mPlayers0[i];
				if (p == null) mPlayers0.RemoveAt(i);
				else
				{
					// A ship is switched and its death hooked to OnDeath only when its faction
					// differs, for example a fresh ship after a respawn.
					if (p.ship != null && p.ship.isActive && p.ship.factionID != faction0)
					{
						p.ship.ChangeFaction(faction0);
						p.ship.onDeath = OnDeath;
					}
					++i;
				}
			}

			for (int i = 0; i < mPlayers1.size; )
			{
				GamePlayer p = mPlayers1[i];
				if (p == null) mPlayers1.RemoveAt(i);
				else
				{
					if (p.ship != null && p.ship.isActive && p.ship.factionID != faction1)
					{
						p.ship.ChangeFaction(faction1);
						p.ship.onDeath = OnDeath;
					}
					++i;
				}
			}

			// An uncarried flag is sent back to its town every frame, so a dropped flag returns
			// home at once.
			if (mAtt0 != null && mAtt0.target == null) mAtt0.SetPos(mTown0.respawnPos);
			if (mAtt1 != null && mAtt1.target == null) mAtt1.SetPos(mTown1.respawnPos);

			// A capture needs both flags within 4 units of each other (squared distance below 16)
			// and the scoring team's own flag resting at home.
			if (mAtt0 != null && mAtt1 != null && GameTools.GetFlatSqrDistance(mAtt0.position, mAtt1.position) < 16f)
			{
				// Flag 0 can be picked up only by faction 1, so a carried flag 0 near a safe flag
				// 1 scores for team 1; reaching 5 clears isActive, and the next frame ends the
				// event.
				if (mAtt0.target != null && isFlag1Safe)
				{
					if (++mScore1 == 5)
					{
						isActive = false;
					}

					GameChat.SendNotification(Localization.Format("CTF Score", mName1, mName0) + "   (" + NGUIText.EncodeColor(mScore0.ToString(), mColor0) + ":" + NGUIText.EncodeColor(mScore1.ToString(), mColor1) + ")", false);
					ResetFlags();

					for (int i = 0; i < GamePlayer.list.size; ++i)
					{
						GamePlayer gp = GamePlayer.list[i];
						if (gp == null || gp.isObserver || gp.ship == null) continue;
						// The scoring team rolls GetRandomQuality(4f, 4) and everyone else rolls
						// (2f, 3); with 5 team players q drops by one, and with 3 it drops by two.
						int q = (gp.activeFaction == faction0) ? GameConfig.GetRandomQuality(2f, 3) : GameConfig.GetRandomQuality(4f, 4);
						if (mPlayers0.size + mPlayers1.size < 8) --q;
						if (mPlayers0.size + mPlayers1.size < 4) --q;
						gp.GiveItem(GameConfig.GenerateRandomItem(gp.level, false, q));
					}
				}
				else if (mAtt1.target != null && isFlag0Safe)
				{
					if (++mScore0 == 5)
					{
						isActive = false;
					}

					GameChat.SendNotification(Localization.Format("CTF Score", mName0, mName1) + "   (" + NGUIText.EncodeColor(mScore0.ToString(), mColor0) + ":" + NGUIText.EncodeColor(mScore1.ToString(), mColor1) + ")", false);
					ResetFlags();

					for (int i = 0; i < GamePlayer.list.size; ++i)
					{
						GamePlayer gp = GamePlayer.list[i];
						if (gp == null || gp.isObserver || gp.ship == null) continue;
						int q = (gp.activeFaction != faction0) ? GameConfig.GetRandomQuality(2f, 3) : GameConfig.GetRandomQuality(4f, 4);
						if (mPlayers0.size + mPlayers1.size < 8) --q;
						if (mPlayers0.size + mPlayers1.size < 4) --q;
						gp.GiveItem(GameConfig.GenerateRandomItem(gp.level, false, q));
					}
				}
			}
		}
		else if (mActive)
		{
			// Runs once after isActive clears: the team with more captures wins, and equal scores
			// are announced as a tie.
			mActive = false;
			GameZone.Set("lockTeams", false);
			GameZone.Set("battle", false);
			TeamManager.instance.isPaused = false;

			if (mScore0 == mScore1)
			{
				GameChat.SendNotification(Localization.Get("CTF Tie"), false);
			}
			else if (mScore0 > mScore1)
			{
				GameChat.SendNotification(Localization.Format("CTF End", mName0), false);
			}
			else
			{
				GameChat.SendNotification(Localization.Format("CTF End", mName1), false);
			}

			if (mAtt0 != null)
			{
				mAtt0.DestroySelf();
				mAtt0 = null;
			}

			if (mAtt1 != null)
			{
				mAtt1.DestroySelf();
				mAtt1 = null;
			}

			for (int i = 0; i < GamePlayer.list.size; ++i)
			{
				GamePlayer gp = GamePlayer.list[i];

				if (gp != null && gp.ship != null)
				{
					// Each ship goes back to its player's own factionID.
					gp.ship.ChangeFaction(gp.factionID);
				}
			}
		}
	}

	/// <summary>
	/// Evaluate the specified player.
	/// </summary>

	bool ChooseTeam (GamePlayer gp)
	{
		// A null player counts as handled, so the caller drops it from the queue; returning false
		// keeps the player queued.
		if (gp == null) return true;

		if (gp.ship == null || gp.isObserver || !gp.ship.isActive)
		{
			return false;
		}

		// New players go to the smaller team and ties go to team 0: with 3 against 2, the next
		// player joins team 1.
		if (mPlayers0.size > mPlayers1.size) mPlayers1.Add(gp, true);
		else mPlayers0.Add(gp, true);
		return true;
	}

	/// <summary>
	/// Ship destroyed callback.
	/// </summary>

	void OnDeath (GameShip ship)
	{
		if (mAtt0 != null && mAtt0.target == ship)
		{
			// Clearing the carrier lets the next Update send the flag home.
			if (mAtt0 != null) mAtt0.SetTarget(null);
			GameChat.SendNotification(Localization.Format("CTF Drop", mName0), false);
		}
		if (mAtt1 != null && mAtt1.target == ship)
		{
			if (mAtt1 != null) mAtt1.SetTarget(null);
			GameChat.SendNotification(Localization.Format("CTF Drop", mName1), false);
		}

		// With shuffleTeams, a player whose ship is destroyed goes back into the queue, so they
		// may land on either team after respawning.
		if (shuffleTeams && ship != null && ship.player != null)
		{
			mPlayers0.Remove(ship.player);
			mPlayers1.Remove(ship.player);
			mUnknown.Add(ship.player, true);
		}
	}

	bool isFlag0Safe
	{
		get
		{
			if (mAtt0 == null || mAtt0.target != null) return false;
			return (GameTools.GetFlatSqrDistance(mAtt0.position, mTown0.respawnPos) < 1f);
		}
	}

	bool isFlag1Safe
	{
		get
		{
			if (mAtt1 == null || mAtt1.target != null) return false;
			return (GameTools.GetFlatSqrDistance(mAtt1.position, mTown1.respawnPos) < 1f);
		}
	}

	internal static bool IsEligible (GameShip ship)
	{
		if (ship.HasBuff<BuffWhiteFlag>()) return false;
		// Ships with the white flag buff never take part, and air ships take part only when the
		// eventFlyers server option is on.
		if (ship is GameAirShip) return TNManager.GetServerOption<bool>("eventFlyers", false);
		return true;
	}

	void OnTrigger0 (Collider col, bool enter)
	{
		if (!enter) return;

		if (mAtt0 != null && mAtt0.target == null)
		{
			GameShip ship = col.GetComponentInParent<GameShip>();

			// Only a player ship of faction 1 can take flag 0, and only while nobody carries it.
			if (ship != null && ship.isActive && ship.player != null && ship.factionID == faction1 && IsEligible(ship))
			{
				mAtt0.SetTarget(ship);
				GameChat.SendNotification(Localization.Format("CTF Pickup", mName0, mName1), false);
			}
		}
	}

	void OnTrigger1 (Collider col, bool enter)
	{
		if (!enter) return;

		if (mAtt1 != null && mAtt1.target == null)
		{
			GameShip ship = col.GetComponentInParent<GameShip>();

			if (ship != null && ship.isActive && ship.player != null && ship.factionID == faction0 && IsEligible(ship))
			{
				mAtt1.SetTarget(ship);
				GameChat.SendNotification(Localization.Format("CTF Pickup", mName1, mName0), false);
			}
		}
	}

	void ResetFlags ()
	{
		// SetPos also clears each flag's carrier.
		mAtt0.SetPos(mTown0.respawnPos);
		mAtt1.SetPos(mTown1.respawnPos);
	}

	void OnNetworkPlayerJoin (TNet.Player p)
	{
		mJoined.Add(p, true);
	}
}
