/*
 * Builds four aligned columns (stat name, full value, base value and bonus) for the player's ship,
 * plus a resistance summary and divider lines between rows. Refresh runs on enable, on each
 * MyPlayer.onStatsChanged and on percent toggle changes, and it records the shown stat names in
 * mStats in row order. Hovering the name column starts WatchMovement, which turns the pointer
 * height into a row index into mStats and shows that stat's tooltip.
 */
using UnityEngine;
using TNet;
using System.Text;
using System.Collections;

/// <summary>
/// Manages the UI for the list of player stats.
/// </summary>

public class UIPlayerStats : MonoBehaviour
{
	public static UIPlayerStats instance;
	public UILabel statName;
	public UILabel fullStat;
	public UILabel baseStat;
	public UILabel bonusStat;
	public GameObject lineBreak;
	public UIToggle percentToggle;
	public UILabel resists;

	/// <summary>
	/// Divider objects, one fewer than the rows, kept and reused across refreshes.
	/// </summary>
	List<GameObject> mLines = new List<GameObject>();
	List<string> mStats = new List<string>();
	/// <summary>
	/// Last hovered row; -1 makes the next hover show the tooltip again.
	/// </summary>
	int mLastIndex = -1;

	void Awake () { MyPlayer.onStatsChanged += Refresh; }

	void Start ()
	{
		UIEventListener.Get(statName.gameObject).onTooltip = OnStatTooltip;

		if (percentToggle != null)
			EventDelegate.Add(percentToggle.onChange, Refresh);
	}

	void OnDestroy () { MyPlayer.onStatsChanged -= Refresh; }
	void OnEnable () { instance = this; Refresh(); }
	void OnDisable () { instance = null; }

	void OnStatTooltip (GameObject go, bool show)
	{
		if (show)
		{
			StartCoroutine("WatchMovement");
		}
		else
		{
			StopCoroutine("WatchMovement");
			UIGameTooltip.Hide();
			mLastIndex = -1;
		}
	}

	/// <summary>
	/// Shows a value as a percentage of the base stat value, dark red below base and green
	/// otherwise; with base 100 and current 150, the detailed form is "150 / 100 (" then the green
	/// 150% part.
	/// </summary>
	static string FormatStat (int current, bool detailed = true)
	{
		int baseVal = Mathf.RoundToInt(GameTools.baseStatValue);

		StringBuilder sb = new StringBuilder();

		if (detailed)
		{
			sb.Append(current);
			sb.Append(" / ");
			sb.Append(baseVal);
			sb.Append(" (");
		}

		sb.Append((current < baseVal) ? "[c][552200]" : "[c][225500]");
		sb.Append(Mathf.RoundToInt((float)current / (float)baseVal * 100f));

		if (detailed) sb.Append("%[/c][-])");
		else
		{
			sb.Append(" [/c][-][88]%[ff]");
		}
		return sb.ToString();
	}

	IEnumerator WatchMovement ()
	{
		while (UICamera.hoveredObject == statName.gameObject)
		{
			Vector3 lp = statName.cachedTransform.InverseTransformPoint(UICamera.lastWorldPosition);
			// A row is font size plus spacing tall, and local y falls downward; e.g. size 18,
			// spacing 2, y -45 gives floor(2.25) = 2, the third row.
			int index = Mathf.FloorToInt(-lp.y / (statName.fontSize + statName.spacingY));

			if (mLastIndex != index)
			{
				mLastIndex = index;

				// Rows outside mStats hide the tooltip.
				if (index > -1 && index < mStats.size)
				{
					string s = mStats[index];
					string stat = Localization.Get(s);
					string statInfo = Localization.Get(s + " Info");
					string cap = null;
					GameShip ship = MyPlayer.ship;

					// Without a ship the tooltip has only the name and description, with no value
					// line.
					if (ship != null)
					{
						int st = ship.GetStat(s);
						cap = FormatStat(st);

						if (s == GameTools.statArmor)
						{
							statInfo += "\n\n" + Localization.Format("Defense detail", 100f * GameTools.GetDamageReduction(st));
						}
						else if (s == GameTools.statCrit)
						{
							statInfo += "\n\n" + Localization.Format("Crit detail", 100f * ship.critChance);
						}
						else if (s == GameTools.statRange)
						{
							statInfo += "\n\n" + Localization.Format("Range detail", 100f * GameTools.GetRangeMultiplier(st));
						}
						else if (s == GameTools.statDiplomacy)
						{
							// Diplomacy adds the price discount percentage and a healing line with
							// its support scale.
							statInfo += "\n\n" + Localization.Format("Diplomacy detail", 100f * (1f - GameTools.GetPriceReduction(st)))
									+ "\n(+) " + Mathf.RoundToInt(SkillWater.GetHealing(ship.maxSupport)) + " (" + Mathf.RoundToInt(ship.scaleSupport * 100f) + "%)";
						}
						else if (s == GameTools.statMobility)
						{
							statInfo += "\n\n" + Localization.Format("Mobility detail", ship.mobility * 180f, ship.acceleration * 100f)
									+ " (" + Mathf.RoundToInt(ship.scaleMobility * 100f) + "%)";
						}
						else if (s == GameTools.statSpeed)
						{
							statInfo += "\n\n" + Localization.Format("Speed detail", ship.maximumSpeed)
									+ " (" + Mathf.RoundToInt(ship.scaleSpeed * 100f) + "%)";
						}
						else if (s == GameTools.statAccuracy)
						{
							statInfo += "\n\n" + Localization.Format("Accuracy detail", GameTools.GetDeviationAngle(st));
						}
						else if (s == GameTools.statHull)
						{
							statInfo += "\n\n(H) " + Mathf.RoundToInt(ship.maxHealth) + " (" + Mathf.RoundToInt(ship.scaleDefense * 100f) + "%)";
						}
						else if (s == GameTools.statSails)
						{
							statInfo += "\n\n(H) " + Mathf.RoundToInt(ship.maxSailHealth) + " (" + Mathf.RoundToInt(ship.scaleDefense * 100f) + "%)";
						}
						else if (s == GameTools.statDamage)
						{
							statInfo += "\n\n(D) " + Mathf.RoundToInt(SkillMortar.GetDamage(ship.maxDamage)) + " (" + Mathf.RoundToInt(ship.scaleOffense * 100f) + "%)";
						}
					}
					UIGameTooltip.Show("Item - Scroll", Color.white, stat, cap, statInfo);
				}
				else
				{
					UIGameTooltip.Hide();
				}
			}
			// Runs again each frame and ends once the pointer leaves the name label.
			yield return null;
		}
	}

	/// <summary>
	/// Positive values may get green colour and a plus sign, negatives are always dark red and zero
	/// prints "0"; e.g. a bonus of 7 gives "[c][237420]+7[-][/c]".
	/// </summary>
	void Append (StringBuilder sb, int val, bool plusSign = false, bool percent = true, bool coloredPositive = false)
	{
		if (val > 0)
		{
			if (coloredPositive)
			{
				if (plusSign) sb.Append("[c][237420]+");
				else sb.Append("[c][237420]");
			}

			sb.Append(val);
			if (percent) sb.Append("%");
			if (coloredPositive) sb.Append("[-][/c]");
		}
		else if (val < 0)
		{
			sb.Append("[c][990000]");
			sb.Append(val);
			if (percent) sb.Append("%");
			sb.Append("[-][/c]");
		}
		else sb.Append("0");
	}

	void AppendResist (StringBuilder sb, string prefix, int val)
	{
		if (val != 0)
		{
			// Zero values are omitted, and a newline goes only between entries.
			if (sb.Length != 0) sb.Append("\n");
			sb.Append(prefix);
			Append(sb, val, false);
		}
	}

	public void Refresh ()
	{
		GameShip ship = MyPlayer.ship;
		if (ship == null) return;

		StringBuilder sbNames = new StringBuilder();
		StringBuilder sbFullStats = new StringBuilder();
		StringBuilder sbBaseStats = new StringBuilder();
		StringBuilder sbBonuses = new StringBuilder();

		// List of stats that will be displayed
		List<NamedInt> toDisplay = new List<NamedInt>();
		toDisplay.Add(new NamedInt(GameTools.statHull, 0));
		toDisplay.Add(new NamedInt(GameTools.statSails, 0));
		toDisplay.Add(new NamedInt(GameTools.statDamage, 0));
		toDisplay.Add(new NamedInt(GameTools.statDiplomacy, 0));
		toDisplay.Add(new NamedInt(GameTools.statSpeed, 0));
		toDisplay.Add(new NamedInt(GameTools.statMobility, 0));
		toDisplay.Add(new NamedInt(GameTools.statAccuracy, 0));
		// Crit gets a bonus equal to the kill count, capped at 10, on top of the ship stat; every
		// other stat adds 0.
		toDisplay.Add(new NamedInt(GameTools.statCrit, Mathf.Min(10, ship.killCount)));
		toDisplay.Add(new NamedInt(GameTools.statPiercing, 0));
		toDisplay.Add(new NamedInt(GameTools.statArmor, 0));
		toDisplay.Add(new NamedInt(GameTools.statRange, 0));

		// Update just the resistances first
		if (resists != null)
		{
			var sbRes = new System.Text.StringBuilder();

			// Armor is shown as the share of damage still taken, e.g. reduction 0.2 gives 80; each
			// element is its stat times 5, e.g. 3 gives 15%.
			AppendResist(sbRes, "(D) ", Mathf.RoundToInt(100f * (1f - GameTools.GetDamageReduction(ship.GetStat(GameTools.statArmor)))));
			AppendResist(sbRes, "(ResHeat) ", ship.GetStat(GameTools.statResHeat) * 5);
			AppendResist(sbRes, "(ResCold) ", ship.GetStat(GameTools.statResCold) * 5);
			AppendResist(sbRes, "(ResAcid) ", ship.GetStat(GameTools.statResAcid) * 5);
			AppendResist(sbRes, "(ResEle) ", ship.GetStat(GameTools.statResEle) * 5);
			AppendResist(sbRes, "(ResNether) ", ship.GetStat(GameTools.statResNether) * 5);

			if (sbRes.Length == 0)
			{
				// With no resistances the label is only faded out and keeps its old text.
				resists.alpha = 0f;
			}
			else
			{
				resists.text = sbRes.ToString();
				resists.alpha = 1f;
				resists.BroadcastMessage("UpdateAnchors", SendMessageOptions.DontRequireReceiver);
			}
		}

		// Display the actual stats
		int statDisplayed = 0;
		mStats.Clear();

		for (int i = 0, imax = toDisplay.size; i < imax; ++i)
		{
			NamedInt ni = toDisplay[i];
			int current = ship.GetStat(ni.name) + ni.value;
			// Stats that total zero get no row and no mStats entry.
			if (current == 0) continue;

			// Set the basic stat
			int basic = GameTools.GetStat(ship.baseStats, ni.name);
			mStats.Add(ni.name);

			// Give it room for the new stat
			if (sbNames.Length != 0)
			{
				// All four columns break lines together so their rows stay aligned.
				sbNames.Append('\n');
				sbFullStats.Append('\n');
				sbBaseStats.Append('\n');
				sbBonuses.Append('\n');
			}
			++statDisplayed;

			sbNames.Append(Localization.Get(ni.name));
			sbBaseStats.Append(basic);

			if (percentToggle != null && percentToggle.value)
			{
				sbFullStats.Append(FormatStat(current, false));
			}
			else sbFullStats.Append(current);

			// Finally, append the bonus
			int bonus = current - basic;
			// The bonus is the total minus the base, so it includes the crit kill bonus.
			Append(sbBonuses, bonus, true, false, true);
		}

		statName.text = sbNames.ToString();
		fullStat.text = sbFullStats.ToString();
		baseStat.text = sbBaseStats.ToString();
		bonusStat.text = sbBonuses.ToString();

		if (lineBreak != null)
		{
			// n rows need n-1 dividers; with no rows this is -1, and the loop below then removes
			// every divider.
			int linesNeeded = statDisplayed - 1;

			if (mLines.size != linesNeeded)
			{
				for (int i = mLines.size; i < linesNeeded; ++i)
				{
					var go = NGUITools.AddChild(statName.gameObject, lineBreak);
					mLines.Add(go);
					go.SetActive(true);
					// New divider i sits at y = -i times the row height, e.g. 0, -20, -40 for
					// 20-pixel rows; existing dividers are not moved.
					go.transform.localPosition = new Vector3(-2f, -i * (statName.fontSize + statName.spacingY), 0f);
				}

				while (mLines.size > linesNeeded)
				{
					// Removing at index linesNeeded again and again trims the list from the end.
					NGUITools.Destroy(mLines[linesNeeded]);
					mLines.RemoveAt(linesNeeded);
				}
			}
		}
	}
}
