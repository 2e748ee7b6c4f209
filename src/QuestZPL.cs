/*
 * Runs a staged quest for the local player. Stage 0 picks a size-10 town at challenge level 12 or
 * more, stage 1 pays a resource bundle there, and stages 2 to 5 hand in rising cargo counts of
 * specific goods. Stage 6 waits ten minutes, then Advance spawns a strong ship at the farthest
 * free town, and stage 7 lasts while that ship exists. Each Advance call checks the current
 * stage's conditions: it either shows a status hint, or updates item text and stage and returns
 * true. Killing the tracked target completes the quest and unlocks the ship type.
 */
using UnityEngine;

/// <summary>
/// Multi-stage quest that unlocks the Zeppelin.
/// </summary>

public class QuestZPL : Quest
{
	/// <summary>
	/// Built lazily on first access and shared by all instances.
	/// </summary>
	static NamedInt[] mRes;

	static NamedInt[] requiredResources
	{
		get
		{
			if (mRes == null)
			{
				mRes = new NamedInt[]
				{
					new NamedInt("gold", 500000),
					new NamedInt("wood", 10000),
					new NamedInt("stone", 5000),
					new NamedInt("powder", 3000)
				};
			}
			return mRes;
		}
	}

	/// <summary>
	/// Stage 7 may advance again only once the spawned target can no longer be found, which lets
	/// the player respawn it.
	/// </summary>
	public override bool canAdvance { get { return stage < 7 || (stage == 7 && GameUnit.Find(target) == null); } }
	public override bool lostOnDeath { get { return false; } }

	/// <summary>
	/// Timed stage has different text.
	/// </summary>

	public override string extraTooltipText
	{
		get
		{
			if (stage == 6)
			{
				int s = secondsRemaining;

				if (s == 0) return Localization.Format("ZPL Ready", source);
				return Localization.Format("ZPL Timed", source, s);
			}
			else if (stage == 7) return Localization.Format("Defeat X", Localization.Get("Edimas"));
			return null;
		}
	}

	int secondsRemaining
	{
		get
		{
			if (stage == 6)
			{
				// Both values are in seconds, because server time is in milliseconds and stage 5
				// stores the deadline in seconds.
				long now = TNManager.serverTime / 1000;
				long t = item.quest.GetChild<long>("done");
				if (now > t) return 0;
				return (int)(t - now);
			}
			return 0;
		}
	}

	/// <summary>
	/// Whether the player is in the right town.
	/// </summary>

	bool isInRightTown
	{
		get
		{
			// Requires a town of size 10 and, once a town has been chosen, that same town by name.
			return (MyPlayer.dockedTown != null &&
				MyPlayer.dockedTown.townSize == 10 &&
				(string.IsNullOrEmpty(source) || MyPlayer.dockedTown.name == source));
		}
	}

	/// <summary>
	/// Show the quest's introduction.
	/// </summary>

	protected override void OnInit ()
	{
		// Stage -1 marks a fresh quest, so the intro dialog plays only once.
		if (stage == -1)
		{
			stage = 0;
			NGUITools.PlaySound(GameAudio.instance.questComplete);
			UIDialogWindow.Show(item.name, Localization.Get(GetType() + " Info"));
		}
	}

	/// <summary>
	/// Advance the quest.
	/// </summary>

	public override bool Advance ()
	{
		switch (stage)
		{
			case 0:
			{
				if (MyPlayer.dockedTown == null)
				{
					UIStatusBar.ShowLocalized("Must be docked");
				}
				else if (GameZone.challengeLevel < 12)
				{
					UIStatusBar.Show(Localization.Format("Requires CL", 36));
				}
				else if (MyPlayer.dockedTown.townSize < 10)
				{
					// Towns below size 10 only get an explanatory dialog, and the stage stays 0.
					UIDialogWindow.Show(Localization.Get("QuestZPL"), Localization.Get("ZPL0"));
				}
				else
				{
					string res = GameTools.FormatResources(requiredResources);
					UIDialogWindow.Show(Localization.Get("QuestZPL"), Localization.Format("ZPL1", res));
					// Remembers the chosen town, and every later stage must be advanced there.
					source = MyPlayer.dockedTown.name;
					item.name = Localization.Get("ZPL Task");
					item.info = Localization.Format("ZPL Task 1", source, res);
					stage = 1;
					return true;
				}
				break;
			}
			case 1:
			{
				if (!isInRightTown)
				{
					UIStatusBar.Show(Localization.Format("ZPL Town", source));
				}
				else if (!MyPlayer.HasRequiredResources(requiredResources))
				{
					string res = GameTools.FormatResources(requiredResources);
					UIStatusBar.Show(Localization.Format("ZPL Task 1", source, res));
				}
				else
				{
					// The stage advances only if the resources were actually deducted.
					if (MyPlayer.SubtractResources(requiredResources))
					{
						// From here each stage names the next good to deliver and lists the
						// climates it is found in.
						string resource = "Res1";
						string res = Localization.Get(resource);
						UIDialogWindow.Show(Localization.Get("QuestZPL"), Localization.Format("ZPL2", res));
						item.info = Localization.Format("ZPL Task 1", source, res);
						item.info += "\n\n" + Localization.Format("Found in", res) + GameConfig.GetResourceClimates(resource);
						stage = 2;
						return true;
					}
				}
				break;
			}
			// Delivered counts rise by one per stage: 1, 2, 3, then 4 of successive goods.
			case 2:
			{
				if (!isInRightTown)
				{
					UIStatusBar.Show(Localization.Format("ZPL Town", source));
				}
				else if (!RemoveCargo("Res1", 1))
				{
					string res = Localization.Get("Res1");
					UIStatusBar.Show(Localization.Format("ZPL Task 1", source, res));
				}
				else
				{
					string resource = "Res19";
					string res = Localization.Get(resource);
					UIDialogWindow.Show(Localization.Get("QuestZPL"), Localization.Format("ZPL3", 2, res));
					item.info = Localization.Format("ZPL Task 2", source, 2, res);
					item.info += "\n\n" + Localization.Format("Found in", res) + GameConfig.GetResourceClimates(resource);
					stage = 3;
					return true;
				}
				break;
			}
			case 3:
			{
				if (!isInRightTown)
				{
					UIStatusBar.Show(Localization.Format("ZPL Town", source));
				}
				else if (!RemoveCargo("Res19", 2))
				{
					string res = Localization.Get("Res19");
					UIStatusBar.Show(Localization.Format("ZPL Task 2", source, 2, res));
				}
				else
				{
					string resource = "Res23";
					string res = Localization.Get(resource);
					UIDialogWindow.Show(Localization.Get("QuestZPL"), Localization.Format("ZPL4", 3, res));
					item.info = Localization.Format("ZPL Task 2", source, 3, res);
					item.info += "\n\n" + Localization.Format("Found in", res) + GameConfig.GetResourceClimates(resource);
					stage = 4;
					return true;
				}
				break;
			}
			case 4:
			{
				if (!isInRightTown)
				{
					UIStatusBar.Show(Localization.Format("ZPL Town", source));
				}
				else if (!RemoveCargo("Res23", 3))
				{
					string res = Localization.Get("Res23");
					UIStatusBar.Show(Localization.Format("ZPL Task 2", source, 3, res));
				}
				else
				{
					string resource = "Res16";
					string res = Localization.Get(resource);
					UIDialogWindow.Show(Localization.Get("QuestZPL"), Localization.Format("ZPL5", 4, res));
					item.info = Localization.Format("ZPL Task 2", source, 4, res);
					item.info += "\n\n" + Localization.Format("Found in", res) + GameConfig.GetResourceClimates(resource);
					stage = 5;
					return true;
				}
				break;
			}
			case 5:
			{
				if (!isInRightTown)
				{
					UIStatusBar.Show(Localization.Format("ZPL Town", source));
				}
				else if (!RemoveCargo("Res16", 4))
				{
					string res = Localization.Get("Res16");
					UIStatusBar.Show(Localization.Format("ZPL Task 2", source, 4, res));
				}
				else
				{
					UIDialogWindow.Show(Localization.Get("QuestZPL"), Localization.Get("ZPL6"));
					item.info = "";
					// The deadline is ten minutes after now, stored in seconds.
					item.quest.SetChild("done", TNManager.serverTime / 1000 + 600);
					stage = 6;
					return true;
				}
				break;
			}
			case 6:
			case 7:
			{
				// Repeats canAdvance's check, so stage 7 falls through while the target still
				// exists.
				if (stage == 6 || (stage == 7 && GameUnit.Find(target) == null))
				{
					int s = secondsRemaining;

					if (s > 0)
					{
						UIStatusBar.Show(Localization.Format("ZPL Timed", source, s));
					}
					else if (!isInRightTown)
					{
						UIStatusBar.Show(Localization.Format("ZPL Town", source));
					}
					else
					{
						GameTown best = null;
						// Starts at the lowest float so the first eligible town wins, then keeps
						// the farthest town by flat squared distance.
						float dist = float.MinValue;
						Vector3 point = MyPlayer.ownedShip.position;

						for (int i = 0; i < GameTown.list.size; ++i)
						{
							GameTown tw = GameTown.list[i];

							// Eligible towns exclude the docked one and any with ships in their
							// dock.
							if (tw != null && tw != MyPlayer.dockedTown && tw.dock.shipCount == 0)
							{
								float d = GameTools.GetFlatSqrDistance(point, tw.position);
								if (dist < d) { dist = d; best = tw; }
							}
						}

						// With no eligible town the stage stays unchanged, so the player can
						// retry.
						if (best == null)
						{
							Debug.LogError("Action not possible right now. Try again in a minute.");
							return false;
						}

						TNet.DataNode data = GameConfig.GetShipData("Zeppelin");

						if (data == null)
						{
							Debug.LogError("Zeppelin was not found in the config");
							return false;
						}

						// Capture the target town
						UIDialogWindow.Show(Localization.Get("QuestZPL"), Localization.Format("ZPL7", best.name));
						// The town and the buildings near it switch to faction 0 before the ship
						// spawns there.
						best.ChangeFaction(0);

						// Capture all player towers (as we have not done so earlier)
						for (int i = 0; i < GameBuilding.list.size; ++i)
						{
							GameBuilding bld = GameBuilding.list[i];

							if (best.InProximityTo(bld))
								bld.ChangeFaction(0);
						}

						string edimas = Localization.Get("Edimas");
						// canAdvance and the stage 7 check look the ship up by this name.
						target = edimas;

						// Health defaults to 4 times the player's Zeppelin multiplier, then 2.5
						// times more at spawn, so 10 times in total. Damage defaults to 1.25, then
						// 1.2 times more, so 1.5.
						float hpMul = GameConfig.Get<float>("captainHP", 4f) * GamePlayer.me.GetDamageMultiplier("Zeppelin");
						float dmgMul = GameConfig.Get<float>("captainDPS", 1.25f);

						// The level is at least 12 even in easier zones.
						GameShip.Create(edimas, data, 0, best.respawnPos, best.respawnAngle,
							Mathf.Max(12, GameZone.challengeLevel), hpMul * 2.5f, dmgMul * 1.2f, 1);

						stage = 7;
						// Points the player at the town where the ship spawned.
						MyPlayer.target = best;
						return true;
					}
				}
				break;
			}
		}
		// Every failed check breaks out of the switch to here.
		return false;
	}

	/// <summary>
	/// Try to remove resources from the player's cargo.
	/// </summary>

	static bool RemoveCargo (string resName, int needed)
	{
		// Works in two passes: the first totals the resource over all cargo slots and returns
		// false if short, so nothing is removed on failure.
		int cargoSlots = MyPlayer.cargoSlots;
		TNet.DataNode eq = MyPlayer.equipment;
		int amount = 0;

		for (int b = 0; b < cargoSlots; ++b)
		{
			PlayerItem item = eq.GetChild<PlayerItem>("Cargo" + b);
			if (item == null) continue;
			amount += item.GetStat(resName, 0);
		}
		if (amount < needed) return false;

		for (int b = 0; b < cargoSlots; ++b)
		{
			PlayerItem item = eq.GetChild<PlayerItem>("Cargo" + b);
			if (item == null) continue;
			int amt = item.GetStat(resName, 0);

			if (amt == 0) continue;

			// Whole slots are removed, not partial stacks: needing 3 from slots holding 2 and 2
			// removes both.
			eq.RemoveChild("Cargo" + b);

			needed -= amt;
			if (needed < 1) break;
		}
		return true;
	}

	/// <summary>
	/// Track kills.
	/// </summary>

	protected override void OnEnable()
	{
		base.OnEnable();
		// Paired with the unsubscribe in OnDisable, so a disabled quest stops receiving kills.
		GameUnit.onKill += OnKill;
	}

	/// <summary>
	/// Stop tracking kills.
	/// </summary>

	protected override void OnDisable()
	{
		base.OnDisable();
		GameUnit.onKill -= OnKill;
	}

	/// <summary>
	/// Monitor kills.
	/// </summary>

	void OnKill (GameUnit unit)
	{
		// Only the owning instance completes the quest, and only for the tracked target.
		if (unit != null && targetUnit == unit && tno.isMine)
		{
			Complete(true);
		}
	}

	/// <summary>
	/// Quest has finished.
	/// </summary>

	protected override void OnComplete (bool success)
	{
		base.OnComplete(success);

		if (success)
		{
			UIStatusBar.ShowLocalized("ZPL Finished");
			// A failed completion runs only the base handling and unlocks nothing.
			MyPlayer.Unlock("Zeppelin");
		}
	}
}
