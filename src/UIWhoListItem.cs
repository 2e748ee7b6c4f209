/*
 * Fills one who-list row from a single reply, colouring the name by faction and the version by
 * where it falls against the minimum and current versions.
 */
using UnityEngine;

/// <summary>
/// Row object used in the who list.
/// </summary>

public class UIWhoListItem : MonoBehaviour
{
	public UILabel index;
	public UILabel playerName;
	public UILabel level;
	public UILabel specialization;
	public UILabel region;
	public UILabel version;
	public UILabel ping;

	public void Set (int index, string name, int faction, int level, int spec, int region, int ping, int version, bool obs, bool afk, GameZone.RegionType type)
	{
		// AFK players get an [i] prefix, which NGUI label markup renders as italic.
		playerName.text = afk ? ("[i]" + name) : name;
		this.index.text = index.ToString();

		if (obs) playerName.color = Color.white;
		else playerName.color = (faction == 0) ? Color.grey : GameConfig.GetFactionTextColor(faction);

		this.level.text = GameTools.FormatLevel(level);
		// The specialization appears only above level 25 and when spec is not -1.
		specialization.text = (level > 25 && spec != -1) ? GameTools.GetSpecialization(spec) : string.Empty;

		// Isle rows show the region number, or ?? for -1 to non-admins. Other types show the
		// localized type name, and admins see its first letter plus the number.
		if (type == GameZone.RegionType.Isle)
		{
			if (TNManager.isAdmin) this.region.text = region.ToString();
			else this.region.text = (region == -1) ? "??" : region.ToString();
		}
		else
		{
			string loc = Localization.Get(type.ToString());
			if (TNManager.isAdmin) this.region.text = loc.Substring(0, 1) + " " + region.ToString();
			else this.region.text = loc;
		}

		var pm = playerName.GetComponent<UIPMonClick>();
		if (pm != null) pm.regionID = region;

		this.version.text = UIVersion.Format(version);
		this.ping.text = ping.ToString();

		if (version < GameConfig.minVersion)
		{
			this.version.color = Color.red;
		}
		else if (version > GameConfig.version)
		{
			this.version.color = new Color(0.35f, 1f, 0f);
		}
		else
		{
			this.version.color = Color.white;
		}
	}
}
