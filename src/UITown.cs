using UnityEngine;
using TNet;

/// <summary>
/// Town window, shown while the player's ship is docked in a town: the town's trade (shipments of
/// the goods it has in abundance can be bought, and those it lacks sold), its ship shop
/// (UIShipItem rows) and the quests it offers (UIQuestListing rows). It closes when the ship leaves.
/// The trade row prefab has a label for the good and a UIButton whose label shows the action and price.
/// </summary>

public class UITown : MonoBehaviour
{
	static public UITown instance;

	public UILabel title;
	public UILabel info;

	/// <summary>
	/// Number of items in the player's vault.
	/// </summary>

	public UILabel vaultCount;

	public UIGrid tradeGrid;
	public GameObject tradePrefab;
	public UIGrid shipGrid;
	public GameObject shipPrefab;
	public UIGrid questGrid;
	public GameObject questPrefab;

	[System.NonSerialized] GameTown mTown;
	[System.NonSerialized] List<GameTown.QuestEntry> mQuests = new List<GameTown.QuestEntry>();

	/// <summary>
	/// Whether the town window is shown.
	/// </summary>

	static public bool isVisible { get { return instance != null && instance.gameObject.activeInHierarchy; } }

	void Awake () { instance = this; }
	void OnDestroy () { if (instance == this) instance = null; }

	/// <summary>
	/// Show the specified town.
	/// </summary>

	public void Show (GameTown town)
	{
		instance = this;
		mTown = town;

		title.text = town.name;
		if (info != null) info.text = string.Format(Localization.Get("Town Info"), Localization.Get("Fac" + town.factionID), town.townSize);
		vaultCount.text = Mathf.Max(0, MyPlayer.vault.children.size - 3).ToString();

		RefreshTrade();

		NGUITools.DestroyChildren(shipGrid.transform);
		DataNode ships = GameConfig.ships;

		if (ships != null)
		{
			for (int i = 0; i < ships.children.size; ++i)
			{
				GameObject go = NGUITools.AddChild(shipGrid.gameObject, shipPrefab);
				if (!go.GetComponent<UIShipItem>().Set(town, ships.children[i])) NGUITools.Destroy(go);
			}
		}
		shipGrid.Reposition();

		RefreshQuests();
		UIWindow.Show(GetComponent<UIPanel>());
	}

	/// <summary>
	/// The window closes once the ship is no longer docked in the town, and follows the town's offers.
	/// </summary>

	void Update ()
	{
		if (mTown == null || MyPlayer.dockedTown != mTown) UIWindow.Hide(GetComponent<UIPanel>());
		else if (questsChanged) RefreshQuests();
	}

	/// <summary>
	/// Whether the town's offers differ from the listed ones.
	/// </summary>

	bool questsChanged
	{
		get
		{
			if (mQuests.size != mTown.quests.size) return true;
			for (int i = 0; i < mQuests.size; ++i) if (mQuests[i] != mTown.quests[i]) return true;
			return false;
		}
	}

	/// <summary>
	/// List the quests the town offers, keeping a copy of the list to notice when it changes.
	/// </summary>

	void RefreshQuests ()
	{
		NGUITools.DestroyChildren(questGrid.transform);
		mQuests.Clear();

		for (int i = 0; i < mTown.quests.size; ++i)
		{
			mQuests.Add(mTown.quests[i]);
			NGUITools.AddChild(questGrid.gameObject, questPrefab).GetComponent<UIQuestListing>().Set(mTown, mTown.quests[i]);
		}
		questGrid.Reposition();
	}

	/// <summary>
	/// Price at which the town sells a shipment of the good.
	/// </summary>

	int GetBuyPrice (TownResource res)
	{
		return Mathf.RoundToInt(GameConfig.GetResourcePrice(res.name) * MyPlayer.GetPriceModifier(mTown.factionID));
	}

	/// <summary>
	/// Price the town pays for a shipment of the good: more the greater its shortage.
	/// </summary>

	int GetSellPrice (TownResource res)
	{
		return Mathf.RoundToInt(GameConfig.GetResourcePrice(res.name) * (1f + 0.25f * res.count));
	}

	/// <summary>
	/// List the goods that can be bought, and those that can be sold.
	/// </summary>

	void RefreshTrade ()
	{
		NGUITools.DestroyChildren(tradeGrid.transform);

		foreach (TownResource res in mTown.production)
		{
			if (res.count < 1) continue;
			TownResource r = res;
			AddTradeRow(r, Localization.Get("Buy") + " " + GameTools.FormatGold(GetBuyPrice(r), false, true), delegate () { BuyShipment(r); });
		}

		foreach (TownResource res in mTown.demand)
		{
			if (res.count < 1 || MyPlayer.FindShipmentItem(res.name) == null) continue;
			TownResource r = res;
			AddTradeRow(r, Localization.Get("Sell") + " " + GameTools.FormatGold(GetSellPrice(r), false, true), delegate () { SellShipment(r); });
		}
		tradeGrid.Reposition();
	}

	void AddTradeRow (TownResource res, string action, EventDelegate.Callback onClick)
	{
		GameObject go = NGUITools.AddChild(tradeGrid.gameObject, tradePrefab);
		UILabel[] labels = go.GetComponentsInChildren<UILabel>(true);
		labels[0].text = Localization.Get(res.name);
		UIButton btn = go.GetComponentInChildren<UIButton>(true);
		btn.GetComponentInChildren<UILabel>(true).text = action;
		EventDelegate.Set(btn.onClick, onClick);
	}

	/// <summary>
	/// Buy a shipment of the good, which takes a cargo slot.
	/// </summary>

	void BuyShipment (TownResource res)
	{
		if (MyPlayer.FindEmptyCargoSlot() == null)
		{
			NGUITools.PlaySound(GameAudio.instance.error);
			UIStatusBar.ShowLocalized("No cargo space");
			return;
		}

		if (!MyPlayer.Buy(GetBuyPrice(res))) return;

		PlayerItem it = new PlayerItem();
		it.name = Localization.Get(res.name);
		it.type = "Shipment";
		it.SetStat(res.name, 1);
		MyPlayer.AddItem(it);
		MyPlayer.Sync();
		Steam.IncrementStat("trades");
		NGUITools.PlaySound(GameAudio.instance.build);
		RefreshTrade();
	}

	/// <summary>
	/// Sell a shipment of the good the town lacks.
	/// </summary>

	void SellShipment (TownResource res)
	{
		PlayerItem it = MyPlayer.FindShipmentItem(res.name);
		if (it == null || !MyPlayer.RemoveItem(it)) return;
		MyPlayer.ModifyResource("gold", GetSellPrice(res), true);
		MyPlayer.Sync();
		Steam.IncrementStat("trades");
		NGUITools.PlaySound(GameAudio.instance.build);
		RefreshTrade();
	}
}
