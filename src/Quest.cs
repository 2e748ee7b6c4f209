/*
 * Base of all quests. A quest is attached to a ship, usually for a "Shipment" item whose quest node
 * holds its state (source, target, time, stage, rewards and anything set with Set); quests added by
 * code without an item keep that state in a local node. OnInit runs once in Start, after the item
 * and target have been set. Complete(success) runs OnComplete once: on success the owner receives
 * the rewards (more with achieved bonuses), the reward item and reputation with the source town's
 * faction. The quest then becomes invalid and its item is removed, or the component destroyed
 * when there is no item. By default, the owner's ship entering the target town completes the quest.
 */
using TNet;
using UnityEngine;

/// <summary>
/// Base class for quests attached to the player's ship.
/// </summary>

public abstract class Quest : Attachable
{
	/// <summary>
	/// Optional objectives offered with a quest (the localization keys are the bonus name and the name plus " Info").
	/// </summary>

	public enum Bonus
	{
		Aggressive,
		Pacifist,
		Salvage,
		Stealthy,
	}

	[System.NonSerialized] protected GameUnit mTargetUnit;
	[System.NonSerialized] protected PlayerItem rewardItem;
	[System.NonSerialized] bool mValid = true;
	[System.NonSerialized] DataNode mData;
	[System.NonSerialized] DataNode mRewards;

	/// <summary>
	/// Unit carrying the quest.
	/// </summary>

	public GameUnit unit { get { return mUnit; } }

	/// <summary>
	/// Node holding the quest's state: the item's quest node, or a local one for quests without an item.
	/// </summary>

	DataNode data
	{
		get
		{
			if (item != null && item.quest != null) return item.quest;
			if (mData == null) mData = new DataNode("Quest", GetType().ToString());
			return mData;
		}
	}

	/// <summary>
	/// Whether the quest is still in progress.
	/// </summary>

	public bool isValid { get { return mValid; } set { mValid = value; } }

	/// <summary>
	/// Quest progress. -1 means the quest has just started.
	/// </summary>

	public int stage { get { return data.GetChild<int>("stage", -1); } set { data.SetChild("stage", value); } }

	/// <summary>
	/// Name of the town that gave out the quest.
	/// </summary>

	public string source { get { return data.GetChild<string>("source"); } set { data.SetChild("source", value); } }

	/// <summary>
	/// Name of the quest's target: a town or a ship. Changing it forgets the cached target unit.
	/// </summary>

	public string target
	{
		get
		{
			return data.GetChild<string>("target");
		}
		set
		{
			data.SetChild("target", value);
			mTargetUnit = null;
		}
	}

	/// <summary>
	/// Unit the target name refers to, if it can be found.
	/// </summary>

	public GameUnit targetUnit
	{
		get
		{
			if (mTargetUnit == null)
			{
				string t = target;
				if (!string.IsNullOrEmpty(t)) mTargetUnit = GameUnit.Find(t);
			}
			return mTargetUnit;
		}
		set
		{
			target = (value != null) ? value.name : null;
			mTargetUnit = value;
		}
	}

	/// <summary>
	/// Rewards given on success: resource name = amount ("xp" is experience).
	/// </summary>

	protected DataNode rewards
	{
		get
		{
			if (item != null && item.quest != null) return item.quest.GetChild("rewards", true);
			if (mRewards == null) mRewards = new DataNode("rewards");
			return mRewards;
		}
	}

	/// <summary>
	/// Quest's description, shown in the quest log.
	/// </summary>

	public virtual string description { get { return FormatDescription(GetType().ToString(), source, target, null); } }

	/// <summary>
	/// Short objective, shown as the quest log's title.
	/// </summary>

	public string objectiveText { get { return FormatObjective(GetType().ToString(), source, target); } }

	/// <summary>
	/// Whether the quest's item is lost when the ship sinks.
	/// </summary>

	public virtual bool lostOnDeath { get { return true; } }

	/// <summary>
	/// Whether the quest can be advanced by hand from the quest log.
	/// </summary>

	public virtual bool canAdvance { get { return false; } }

	/// <summary>
	/// Unit the player should head to.
	/// </summary>

	public virtual GameUnit destination { get { return targetUnit; } }

	/// <summary>
	/// Extra text added to the item's tooltip in the quest log.
	/// </summary>

	public virtual string extraTooltipText { get { return null; } }

	/// <summary>
	/// Advance the quest by hand. Returns whether it advanced.
	/// </summary>

	public virtual bool Advance () { return false; }

	/// <summary>
	/// Value stored with the quest.
	/// </summary>

	public T Get<T> (string key) { return data.GetChild<T>(key); }

	/// <summary>
	/// Store a value with the quest.
	/// </summary>

	public void Set (string key, object val) { data.SetChild(key, val); }

	/// <summary>
	/// Make the quest's destination the player's target.
	/// </summary>

	public void Track () { MyPlayer.target = destination; }

	/// <summary>
	/// Item, source and target are set by now.
	/// </summary>

	void Start () { OnInit(); }

	/// <summary>
	/// Called once, after the item and the target have been set.
	/// </summary>

	protected virtual void OnInit () { }

	/// <summary>
	/// Subclasses unsubscribe here.
	/// </summary>

	protected virtual void OnDisable () { }

	/// <summary>
	/// Finish the quest. Only the first call counts.
	/// </summary>

	public void Complete (bool success)
	{
		if (mValid) OnComplete(success);
	}

	/// <summary>
	/// Give out the rewards on success, then end the quest.
	/// </summary>

	protected virtual void OnComplete (bool success)
	{
		mValid = false;
		bool mine = (MyPlayer.ownedShip != null && MyPlayer.ownedShip == mUnit);

		if (mine)
		{
			if (MyPlayer.target != null && MyPlayer.target == targetUnit) MyPlayer.target = null;

			// The quest item leaves the cargo first, making room for the reward item
			if (item != null) MyPlayer.RemoveItem(item);

			if (success)
			{
				float mul = 1f + 0.5f * CountAchievedBonuses();
				DataNode rw = rewards;
				NamedInt[] list = new NamedInt[rw.children.size];

				for (int i = 0; i < list.Length; ++i)
				{
					DataNode child = rw.children[i];
					list[i] = new NamedInt(child.name, Mathf.RoundToInt(child.Get<float>() * mul));
				}

				MyPlayer.AddResources(list);
				Steam.IncrementStat("quests");
				if (rewardItem != null) MyPlayer.AddItem(rewardItem, true, false, item == null);

				GameTown town = string.IsNullOrEmpty(source) ? null : GameTown.Find(source);

				if (town != null)
				{
					DataNode cfg = GameConfig.GetQuest(GetType().ToString());
					float rep = (cfg != null) ? cfg.GetChild<float>("reputation", 10f) : 10f;
					MyPlayer.AdjustReputation(town.factionID, rep);
				}

				NGUITools.PlaySound(GameAudio.instance.questComplete);
			}

			if (item != null) MyPlayer.Sync();
		}

		if (item == null) Destroy(this);
		if (UIQuestLog.instance != null) UIQuestLog.instance.Refresh();
	}

	/// <summary>
	/// Record the outcome of a bonus objective. Returns 'true' if the quest carries that bonus.
	/// Bonuses are children of the quest node's "Bonus" child, named after the bonus: 0 while open,
	/// 1 once achieved, -1 once failed (a failed bonus stays failed).
	/// </summary>

	public bool CompleteBonus (Bonus bonus, bool success)
	{
		if (!mValid) return false;
		DataNode node = data.GetChild("Bonus");
		if (node != null) node = node.GetChild(bonus.ToString());
		if (node == null) return false;
		if (node.Get<int>() != -1) node.value = success ? 1 : -1;
		return true;
	}

	/// <summary>
	/// Number of bonuses achieved. Pacifist and Stealthy count unless they failed; the rest only once achieved.
	/// </summary>

	int CountAchievedBonuses ()
	{
		DataNode node = data.GetChild("Bonus");
		if (node == null) return 0;
		int count = 0;

		for (int i = 0; i < node.children.size; ++i)
		{
			DataNode b = node.children[i];
			int state = b.Get<int>();
			bool avoid = (b.name == Bonus.Pacifist.ToString() || b.name == Bonus.Stealthy.ToString());
			if (avoid ? state >= 0 : state > 0) ++count;
		}
		return count;
	}

	/// <summary>
	/// Default trigger: the owner's ship entering the target town completes the quest, unless it advances by hand.
	/// </summary>

	void OnTriggerEnter (Collider col)
	{
		if (mValid && MyPlayer.ownedShip == mUnit && !canAdvance)
		{
			GameTown town = col.GetComponentInParent<GameTown>();
			if (town != null && town.name == target) Complete(true);
		}
	}

	/// <summary>
	/// Localized objective: the key's text with {0} = source and {1} = target.
	/// </summary>

	static public string FormatObjective (string key, string src, string tgt)
	{
		return Localization.Format(key, src, tgt);
	}

	/// <summary>
	/// Localized description: the info key's text (or the key plus " Detail" without one) with {0} = source and {1} = target.
	/// </summary>

	static public string FormatDescription (string key, string src, string tgt, string infoKey)
	{
		return Localization.Format(string.IsNullOrEmpty(infoKey) ? key + " Detail" : infoKey, src, tgt);
	}
}
