using UnityEngine;
using TNet;

/// <summary>
/// World map: one button per zone of the world, laid out on the world's grid and tinted with the
/// owning faction's color. The buttons' UIZoneInfo handle hovering and choosing zones, and write the
/// texts of this map. Refreshed when the world map changes.
/// The zone prefab has a UIZoneInfo, a UISprite and a collider on its root, and child sprites
/// named "Highlight" (the chosen zone) and "Player" (the zone the player is in).
/// </summary>

public class UIWorldMap : MonoBehaviour
{
	static public UIWorldMap instance;

	public GameObject zonePrefab;

	/// <summary>
	/// Distance between two zone buttons.
	/// </summary>

	public float cellSize = 40f;

	/// <summary>
	/// Tint of blocked zones.
	/// </summary>

	public Color blockedColor = new Color(0.2f, 0.2f, 0.2f);

	/// <summary>
	/// Button that accepts the chosen zone (focused on controllers once a zone is chosen).
	/// </summary>

	public GameObject acceptButton;

	public UILabel factionTitle;
	public UILabel factionInfo;
	public UILabel regionTitle;
	public UILabel regionInfo;

	public AudioClip clickSound;
	public AudioClip errorSound;

	[System.NonSerialized] List<UIZoneInfo> mZones = new List<UIZoneInfo>();

	void Awake () { instance = this; }
	void OnDestroy () { if (instance == this) instance = null; }

	void OnEnable ()
	{
		GameWorld.onMapChanged += Refresh;
		Refresh();
	}

	void OnDisable () { GameWorld.onMapChanged -= Refresh; }

	/// <summary>
	/// Create the zone buttons if needed and update their look.
	/// </summary>

	void Refresh ()
	{
		WorldData world = GameWorld.worldMap;
		if (world == null || world.zones == null) return;

		if (mZones.size != world.zones.Length)
		{
			for (int i = 0; i < mZones.size; ++i) NGUITools.Destroy(mZones[i].gameObject);
			mZones.Clear();

			for (int i = 0; i < world.zones.Length; ++i)
			{
				GameObject go = NGUITools.AddChild(gameObject, zonePrefab);
				go.name = "Zone " + i;

				UIZoneInfo zi = go.GetComponent<UIZoneInfo>();
				zi.map = this;
				zi.button = go;
				Transform t = go.transform.Find("Highlight");
				if (t != null) zi.highlight = t.GetComponent<UISprite>();
				t = go.transform.Find("Player");
				if (t != null) zi.player = t.GetComponent<UISprite>();
				mZones.Add(zi);
			}
		}

		float offset = (world.size - 1) * 0.5f;

		for (int i = 0; i < mZones.size; ++i)
		{
			UIZoneInfo zi = mZones[i];
			zi.zone = world.zones[i];
			zi.button.transform.localPosition = new Vector3((zi.zone.x - offset) * cellSize, (zi.zone.y - offset) * cellSize, 0f);
			zi.button.GetComponent<UISprite>().color = zi.zone.isBlocked ? blockedColor : GameConfig.GetFactionColor(zi.zone.dominantFaction);
		}

		UpdatePlayerZone();
		ResetRegionInfo();
	}

	/// <summary>
	/// Mark the zone the player is in and the chosen zone.
	/// </summary>

	static public void UpdatePlayerZone ()
	{
		if (instance == null) return;
		int current = (TNManager.channelID < 10000) ? TNManager.channelID : MyPlayer.regionID;

		for (int i = 0; i < instance.mZones.size; ++i)
		{
			UIZoneInfo zi = instance.mZones[i];
			if (zi.zone == null) continue;
			if (zi.player != null) zi.player.gameObject.SetActive(zi.zone.id == current);
			if (zi.highlight != null) zi.highlight.gameObject.SetActive(zi.zone.id == UIZoneInfo.chosenZoneID);
		}
	}

	/// <summary>
	/// Show the chosen zone's info when no zone is hovered, or nothing if none was chosen.
	/// </summary>

	public void ResetRegionInfo ()
	{
		for (int i = 0; i < mZones.size; ++i)
		{
			UIZoneInfo zi = mZones[i];

			if (zi.zone != null && zi.zone.id == UIZoneInfo.chosenZoneID)
			{
				zi.ShowInfo();
				return;
			}
		}

		regionInfo.text = "";
		if (regionTitle != null) regionTitle.text = "";
	}
}
