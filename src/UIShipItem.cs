/*
 * Fills one ship row in the shipment window from the ship's config node and wires its buttons. Set
 * shows up to six stats, the cargo size and the adjusted price. It then shows a town-size
 * requirement, a buy button for locked priced ships, a choose button, or a current-ship note.
 * Buying unlocks the ship and chooses it at once; ChooseShip refuses a ship whose cargo is too
 * small for the items already held.
 */
using UnityEngine;
using TNet;

/// <summary>
/// Entry used within the shipment window.
/// </summary>

public class UIShipItem : MonoBehaviour
{
	public UILabel nameLabel;
	public UILabel statsLabel0;
	public UILabel statsLabel1;
	public UILabel textLabel;
	public UILabel infoLabel;
	public UILabel priceLabel;
	public UILabel cargoLabel;
	public UIButton buyButton;
	public UIButton chooseButton;

	/// <summary>
	/// Fill the UI elements using the specified ship data.
	/// </summary>

	public bool Set (GameTown town, DataNode data)
	{
		nameLabel.text = Localization.Get(data.name);
		textLabel.text = Localization.Get(data.name + " Info");

		var leftSb = new System.Text.StringBuilder();
		var rightSb = new System.Text.StringBuilder();
		DataNode stats = data.GetChild("Stats");

		if (stats != null)
		{
			int count = 0;

			for (int i = 0; i < stats.children.size; ++i)
			{
				DataNode child = stats.children[i];

				if (i > 0)
				{
					leftSb.Append("\n");
					rightSb.Append("\n");
				}
				// Stats are stored as fractions and shown as whole percentages; for example, 0.35
				// shows as 35.
				float f = child.Get<float>();
				leftSb.Append(Mathf.RoundToInt(f * 100f));
				rightSb.Append(Localization.Get(child.name));
				// count reaches 6 on the sixth stat, so at most six lines are written.
				if (++count > 5) break;
			}
		}

		int price = data.GetChild<int>("price");
		int cargo = data.GetChild<int>("cargo");
		// A faction of -1 means none. For example, price 1000 in the ship's own faction town
		// becomes 800, and a reputation modifier of 0.9 then makes it 720.
		int fac = data.GetChild<int>("faction", -1);

		// Faction ships are 20% cheaper
		if (fac != -1 && town.factionID == fac) price = Mathf.RoundToInt(price * 0.8f);

		// Adjust the price based on reputation
		price = Mathf.RoundToInt(price * MyPlayer.GetPriceModifier(town.factionID));

		statsLabel0.text = leftSb.ToString();
		statsLabel1.text = rightSb.ToString();
		cargoLabel.text = Localization.Format("X Cargo", cargo);
		priceLabel.text = GameTools.FormatGold(price, false, true);

		int townSize = data.GetChild<int>("townSize", -1);
		GameZone.RegionType region = GameZone.regionType;

		// The town-size requirement is ignored in Heroic and Raid regions; when it applies, both
		// buttons are hidden and the method returns early.
		if (townSize != -1 && town.townSize < townSize &&
			region != GameZone.RegionType.Heroic &&
			region != GameZone.RegionType.Raid)
		{
			infoLabel.text = Localization.Format("Requires town size", townSize);
			infoLabel.color = NGUIText.ParseColor("990000", 0);
			infoLabel.gameObject.SetActive(true);
			buyButton.gameObject.SetActive(false);
			chooseButton.gameObject.SetActive(false);
			return true;
		}

		// A price of zero or an existing unlock lets the ship be chosen without buying.
		if (price > 0 && !MyPlayer.IsUnlocked(data.name))
		{
			infoLabel.gameObject.SetActive(false);
			buyButton.gameObject.SetActive(true);
			chooseButton.gameObject.SetActive(false);

			EventDelegate.Set(buyButton.onClick, delegate()
			{
				if (MyPlayer.Buy(price))
				{
					// Unlock the ship
					MyPlayer.Unlock(data.name);
					NGUITools.PlaySound(GameAudio.instance.build);
					buyButton.gameObject.SetActive(false);

					// Re-enable the 'choose' button
					chooseButton.gameObject.SetActive(true);
					ChooseShip(data.name);
					EventDelegate.Set(chooseButton.onClick, delegate() { ChooseShip(data.name); });
				}
			});
		}
		else
		{
			buyButton.gameObject.SetActive(false);

			DataNode ds = GamePlayer.me.shipItem;

			// The choose button appears for any ship other than the one in the player's current
			// ship item.
			if (ds == null || ds.name != data.name)
			{
				chooseButton.gameObject.SetActive(true);
				infoLabel.gameObject.SetActive(false);
				EventDelegate.Set(chooseButton.onClick, delegate() { ChooseShip(data.name); });
			}
			else
			{
				infoLabel.text = Localization.Get("Current ship");
				infoLabel.color = NGUIText.ParseColor("006600", 0);
				infoLabel.gameObject.SetActive(true);
				chooseButton.gameObject.SetActive(false);
			}
		}

		return true;
	}

	/// <summary>
	/// Choose the specified ship.
	/// </summary>

	void ChooseShip (string name)
	{
		DataNode shipSet = GameConfig.ships;

		// First, ensure that we have the data for this ship
		if (shipSet == null || shipSet.children.size == 0) return;
		DataNode dn = shipSet.GetChild(name);
		if (dn == null) return;

		// Determine the new cargo space
		int cargo = dn.GetChild<int>("cargo");

		// Ensure that there is enough space for the current items
		DataNode eq = MyPlayer.equipment;

		// Cargo slots are numbered 0 to 4, and any item in a slot at or above the new ship's cargo
		// count blocks the change; for example, cargo 3 requires Cargo3 and Cargo4 to be empty.
		for (int i = cargo; i < 5; ++i)
		{
			PlayerItem pi = eq.GetChild<PlayerItem>("Cargo" + i);
			if (pi != null)
			{
				UIStatusBar.ShowLocalized("Not enough cargo");
				return;
			}
		}

		// Create the new ship
		MyPlayer.ChooseShip(name);
	}
}
