/*
 * Drives a boss unit from the health changes of its sibling GameShip. The onSetHP handler fires
 * events and loot drops when health falls past 75%, 50% and 25%, and it may curse a player in
 * sight. Each event spawns a random wave of escorts, plus a dragon when enabled, and hands the
 * farthest town to the boss's faction. Flags stored on the unit with Set and Get stop events and
 * drops from repeating. A static helper builds a screen health bar whose update delegate tracks a
 * qualifying boss and removes the bar once none remains.
 */
using UnityEngine;
using TNet;

/// <summary>
/// Boss behaviour: health threshold events, loot drops, curses on nearby players and a boss health bar.
/// </summary>

[RequireComponent(typeof(GameShip))]
public class AIBoss : TNBehaviour
{
	public bool dragonAdds = false;

	/// <summary>
	/// Assigned in OnEnable, which Unity runs before Start, so Start can already read it.
	/// </summary>
	GameShip mUnit;

	/// <summary>
	/// Time.time before which no curse is tried; 0 allows the first try as soon as health dips
	/// below 90%.
	/// </summary>
	float mNextCurse = 0f;

	void Start ()
	{
		// Only factionless bosses above tier 3 get the bar, the same filter the bar's update loop
		// uses to find its ship.
		if (mUnit.bossTier > 3 && mUnit.factionID == 0) AddBossHP();
	}

	protected override void OnEnable ()
    {
		base.OnEnable();
		mUnit = GetComponent<GameShip>();
		// Paired with the unsubscribe in OnDisable so handlers don't pile up across enable cycles.
		mUnit.onSetHP += OnChange;
	}

	void OnDisable ()
    {
		if (mUnit) mUnit.onSetHP -= OnChange;
	}

	/// <summary>
	/// Drop some loot.
	/// </summary>

	[RFC]
	protected void DropLoot ()
	{
		// Every non-observer client that receives this RFC rolls its own item.
		if (MyPlayer.isObserver == false)
		{
			PlayerItem pi = GameConfig.GenerateRandomItem(GameZone.lootLevel, false, 15, mUnit);
			// Subtracting Vector3.down raises the spawn point half a unit above the boss.
			FloatingLoot.Create(mUnit.position - Vector3.down * 0.5f, pi);
		}
	}

	/// <summary>
	/// Health change handler.
	/// </summary>

	void OnChange (float old0, float old1, float new0, float new1)
	{
		// Player ships will get them from ClassAI
		if (mUnit.player != null) return;

		if (mUnit.bossTier > 4)
		{
			if (new0 > 0f)
			{
				// A threshold trips only on the change that crosses it downward: 0.8 to 0.7 fires
				// the 75% event, while one hit from 0.8 to 0.2 fires all three in the same call.
				if (old0 >= 0.75f && new0 < 0.75f && !mUnit.Get<bool>("ev75"))
				{
					mUnit.Set("ev75", true);
					RandomEvent();

					// Nothing here clears the lt flags, so even when an ev flag is reset and its
					// event fires again, loot for that threshold is not sent again.
					if (!mUnit.Get<bool>("lt75"))
					{
						mUnit.Set("lt75", true);
						tno.Send("DropLoot", Target.All);
					}
				}
				if (old0 >= 0.5f && new0 < 0.5f && !mUnit.Get<bool>("ev50"))
				{
					mUnit.Set("ev50", true);
					RandomEvent();

					if (!mUnit.Get<bool>("lt50"))
					{
						mUnit.Set("lt50", true);
						tno.Send("DropLoot", Target.All);
					}
				}
				if (old0 >= 0.25f && new0 < 0.25f && !mUnit.Get<bool>("ev25"))
				{
					mUnit.Set("ev25", true);
					RandomEvent();

					if (!mUnit.Get<bool>("lt25"))
					{
						mUnit.Set("lt25", true);
						tno.Send("DropLoot", Target.All);
					}
				}
			}

			// Automatically reset the flags back to allow event re-triggers
			if (old0 < 0.5f && new0 >= 0.5f && mUnit.Get<bool>("ev25")) mUnit.Set("ev25", false);
			// Re-arming lags one step: the 25% event re-arms once health climbs back to 50%, the
			// 50% event at 75%, and the 75% event at full health.
			if (old0 < 0.75f && new0 >= 0.75f && mUnit.Get<bool>("ev50")) mUnit.Set("ev50", false);
			if (old0 < 1f && new0 >= 1f && mUnit.Get<bool>("ev75")) mUnit.Set("ev75", false);
		}

		// Curse attempt
		float time = Time.time;

		if (new0 < 0.9f && mNextCurse < time)
		{
			List<GameUnit> ships = mUnit.sightRangeList;
			// mPlayers is reused scratch storage, so it must be emptied before each scan.
			mPlayers.Clear();

			for (int i = 0; i < ships.size; ++i)
			{
				GameShip ship = ships[i] as GameShip;
				if (ship != null && ship.player != null && !ship.HasBuff<DebuffCurse>() && !ship.HasBuff<BuffFlawless>())
					mPlayers.Add(ship);
			}

			// At least two eligible players must be in sight, and the 15 to 20 second cooldown
			// restarts only when a curse is applied.
			if (mPlayers.size > 1)
			{
				mNextCurse = time + Random.Range(15, 20f);
				GameShip ship = mPlayers[GameConfig.random.Range(0, mPlayers.size)];
				ship.AddBuff("DebuffCurse", 1f, 12f, mUnit);
			}
		}
	}

	void RandomEvent ()
	{
		Vector3 pos;
		float dir;

		float val = GameConfig.random.value;

		// The dragon comes in addition to one of the three random waves below, not instead of one.
		if (mUnit.bossTier > 4 && dragonAdds)
		{
			int tier = 4;

			string[] dragonNames = new string[] { "Crimdrac", "Yshazithar", "Fraezulenath", "Sharazzi" };
			string[] dragonTypes = new string[] { "Dragon01", "Dragon02", "Dragon03", "Dragon04" };

			// With the defaults, hpMul is 4 * 4 = 16 and dmgMul is 0.5 * 1.25 = 0.625.
			float hpMul = 4f * GameConfig.Get<float>("captainHP", 4f);
			float dmgMul = 0.5f * GameConfig.Get<float>("captainDPS", 1.25f);

			// One index picks from both arrays, which keeps each dragon's name paired with its
			// model.
			int index = GameConfig.random.Range(dragonNames.Length);

			if (GameShip.GetRandomSpawnPosition(out pos, out dir, true, false))
			{
				GameShip.Create(
					Localization.Format("Enslaved X", dragonNames[index]),
					dragonTypes[index],
					mUnit.factionID,
					pos, dir,
					GameZone.challengeLevel,
					hpMul,
					dmgMul,
					tier);
			}
		}

		// val splits into rough thirds that spawn ten, four or two ships; a failed spawn position
		// skips that ship without retrying.
		if (val < 0.334f)
		{
			for (int i = 0; i < 10; ++i)
			{
				if (GameShip.GetRandomSpawnPosition(out pos, out dir, true, false))
				{
					// Half the challenge level, capped: level 7 gives 3, and level 12 gives 5.
					int offset = Mathf.Min(GameZone.challengeLevel / 2, 5);
					GameShip.CreateRandom(pos, dir, mUnit.factionID, 1, offset, true, Localization.Format("Wyrm0", GameConfig.GenerateRandomName(null)));
				}
			}
		}
		else if (val < 0.667f)
		{
			for (int i = 0; i < 4; ++i)
			{
				if (GameShip.GetRandomSpawnPosition(out pos, out dir, true, false))
				{
					int offset = Mathf.Min(GameZone.challengeLevel / 2, 5);
					GameShip.CreateRandom(pos, dir, mUnit.factionID, 2, offset, true, Localization.Format("Wyrm1", GameConfig.GenerateRandomName(null)));
				}
			}
		}
		else
		{
			for (int i = 0; i < 2; ++i)
			{
				if (GameShip.GetRandomSpawnPosition(out pos, out dir, true, false))
				{
					int offset = Mathf.Min(GameZone.challengeLevel / 2, 5);
					GameShip.CreateRandom(pos, dir, mUnit.factionID, 3, offset, true, Localization.Format("Wyrm2", GameConfig.GenerateRandomName(null)));
				}
			}
		}

		// Take over the farthest town
		GameTown best = null;
		// MinValue lets the first town win the first comparison; squared distances order the towns
		// the same way as real ones.
		float dist = float.MinValue;

		pos = mUnit.position;

		for (int i = 0; i < GameTown.list.size; ++i)
		{
			GameTown town = GameTown.list[i];
			float d = GameTools.GetFlatSqrDistance(town.dockPos, pos);

			if (dist < d)
			{
				dist = d;
				best = town;
			}
		}

		// If the farthest town already belongs to the boss, nothing is taken, even when nearer
		// towns are not the boss's.
		if (best != null && best.factionID != mUnit.factionID)
		{
			best.ChangeFaction(mUnit.factionID);

			for (int i = 0; i < GameBuilding.list.size; ++i)
			{
				GameBuilding b = GameBuilding.list[i];
				if (best.InProximityTo(b)) b.ChangeFaction(0);
			}
		}
	}

	List<GameShip> mPlayers = new List<GameShip>();

	/// <summary>
	/// Create a boss hit point visualization.
	/// </summary>

	static public void AddBossHP ()
	{
		UISprite fg = NGUITools.Draw<UISprite>("fg", delegate(UISprite sp)
		{
			sp.depth = 1;
			sp.atlas = Resources.Load<UIAtlas>("UI/Atlas - Windward");
			sp.spriteName = "Flat";
			sp.type = UIBasicSprite.Type.Sliced;
			sp.color = new Color(0.25f, 1f, 0f, 1f);
			sp.pivot = UIWidget.Pivot.TopLeft;
			// Anchored 280 pixels wide and 24 tall, with its top 40 pixels below the top of the
			// screen; the sprite itself serves as the slider fill.
			sp.SetAnchor(0.5f, -140, 1f, -64, 0.5f, 140, 1f, -40);

			UISprite bg = NGUITools.AddWidget<UISprite>(sp.gameObject, 0);
			bg.atlas = sp.atlas;
			bg.spriteName = "Flat";
			bg.type = UIBasicSprite.Type.Sliced;
			bg.color = new Color(0.5f, 0.1f, 0.1f, 0.8f);
			bg.pivot = UIWidget.Pivot.TopLeft;
			bg.SetAnchor(0f, 0, 0f, 0, 1f, 0, 1f, 0);

			UILabel lbl = NGUITools.AddWidget<UILabel>(sp.gameObject, 2);

			lbl.name = "Name";
			lbl.pivot = UIWidget.Pivot.Left;
			lbl.bitmapFont = Resources.Load<UIFont>("UI/Font - Qlassik22");
			// Integer division runs first, so a default size of 22 gives 22 / 6 = 3, then 15.
			lbl.fontSize = lbl.bitmapFont.defaultSize / 6 * 5;
			lbl.effectStyle = UILabel.Effect.Shadow;
			lbl.gradientBottom = new Color(0.5f, 0.5f, 0.5f, 1f);
			lbl.SetAnchor(0f, 6, 0f, 0, 1f, -6, 1f, 0);

			lbl = NGUITools.AddWidget<UILabel>(sp.gameObject, 3);

			lbl.name = "Percent";
			lbl.pivot = UIWidget.Pivot.Right;
			lbl.bitmapFont = Resources.Load<UIFont>("UI/Font - Qlassik22");
			lbl.fontSize = lbl.bitmapFont.defaultSize / 6 * 5;
			lbl.effectStyle = UILabel.Effect.Shadow;
			lbl.gradientBottom = new Color(0.5f, 0.5f, 0.5f, 1f);
			lbl.SetAnchor(0f, 6, 0f, 0, 1f, -6, 1f, 0);

			UISlider s = sp.gameObject.AddComponent<UISlider>();
			s.backgroundWidget = bg;
			s.foregroundWidget = sp;
		});

		// Each frame the bar follows the first active ship in GameShip.list that passes the boss
		// filter; if none is found, the bar is destroyed and the delegate clears itself.
		RuntimeBehaviour.Create("HP").onUpdate = delegate(RuntimeBehaviour rb)
		{
			if (UILoadingScreen.isVisible) return;

			UISlider s = fg.GetComponent<UISlider>();

			for (int i = 0; i < GameShip.list.size; ++i)
			{
				GameShip ship = GameShip.list[i];

				if (ship != null && ship.isActive && ship.bossTier > 3 && ship.factionID == 0)
				{
					s.value = ship.health;
					var trans = s.transform.FindChild("Name");

					if (trans != null)
					{
						var lbl = trans.GetComponent<UILabel>();
						if (lbl != null) lbl.text = ship.name;
					}

					trans = s.transform.FindChild("Percent");

					if (trans != null)
					{
						var lbl = trans.GetComponent<UILabel>();
						// Health 0.456 shows as 46%.
						if (lbl != null) lbl.text = Mathf.RoundToInt(ship.health * 100f) + "%";
					}
					return;
				}
			}

			Destroy(fg.gameObject);
			rb.onUpdate = null;
		};
	}
}
