using UnityEngine;
using TNet;

/// <summary>
/// Shows the item held in one slot of the player's equipment, inventory or vault.
/// The slot is named like its data node: "Cargo0", an item type, or a number for the inventory and vault.
/// </summary>

public class UIItemSlot : MonoBehaviour
{
	public enum Container
	{
		Equipment,
		Inventory,
		Vault,
	}

	static List<UIItemSlot> mList = new List<UIItemSlot>();

	public Container container = Container.Equipment;
	public string slotName;

	/// <summary>
	/// Item's icon, hidden while the slot is empty.
	/// </summary>

	public UISprite icon;

	/// <summary>
	/// Optional label with the item's name.
	/// </summary>

	public UILabel label;

	/// <summary>
	/// Data node holding the slot's item.
	/// </summary>

	DataNode node
	{
		get
		{
			switch (container)
			{
				case Container.Inventory: return MyPlayer.inventory;
				case Container.Vault: return MyPlayer.vault;
			}
			return MyPlayer.equipment;
		}
	}

	/// <summary>
	/// Item currently in the slot, if any.
	/// </summary>

	public PlayerItem item
	{
		get
		{
			DataNode dn = node;
			return (dn != null) ? dn.GetChild<PlayerItem>(slotName) : null;
		}
	}

	void OnEnable ()
	{
		mList.Add(this);
		Refresh();
	}

	void OnDisable () { mList.Remove(this); }

	/// <summary>
	/// Clicking an item in the inventory equips it; the item it replaces takes its slot.
	/// </summary>

	void OnClick ()
	{
		PlayerItem it = item;
		if (container != Container.Inventory || it == null || !MyPlayer.CanEquip(it)) return;
		node.GetChild(slotName).value = MyPlayer.EquipItem(it);
		Refresh();
		MyPlayer.Sync();
	}

	/// <summary>
	/// Refresh the slots with the specified name.
	/// </summary>

	static public void UpdateSlot (string name)
	{
		for (int i = 0; i < mList.size; ++i)
			if (mList[i].slotName == name)
				mList[i].Refresh();
	}

	/// <summary>
	/// Show the slot's item.
	/// </summary>

	public void Refresh ()
	{
		PlayerItem it = item;

		if (it != null)
		{
			icon.spriteName = it.icon;
			icon.color = it.color;
		}
		icon.gameObject.SetActive(it != null);
		if (label != null) label.text = (it != null) ? it.name : "";
	}
}
