/*
 * Keeps one log row per valid Quest component on the player's ship, rebuilt on sync, on skill
 * changes and on localization. Refresh marks every row invalid, then revalidates or creates a row
 * for each live quest. It then destroys the rest and repositions the grid only when rows were
 * added or removed. A half-second timer fades the log out during combat, updates checkmarks
 * otherwise, and clears all rows when there is no ship.
 */
using UnityEngine;
using TNet;

/// <summary>
/// Active quest display
/// </summary>

public class UIQuestLog : MonoBehaviour
{
	static public UIQuestLog instance;

	public UIWidget container;
	public GameObject prefab;
	public UIGrid grid;

	[System.NonSerialized] List<UIQuestLogItem> mList = new List<UIQuestLogItem>();

	void OnEnable ()
	{
		instance = this;
		MyPlayer.onSync += Refresh;
		MyPlayer.onSkillsChanged += Refresh;
	}

	void OnDisable ()
	{
		instance = null;
		MyPlayer.onSync -= Refresh;
		MyPlayer.onSkillsChanged -= Refresh;
	}

	void Start () { InvokeRepeating("CombatCheck", 0.1f, 0.5f); }
	void OnLocalize () { Refresh(); }

	void CombatCheck ()
	{
		GameShip ship = MyPlayer.ship;

		if (ship)
		{
			if (ship.isInCombat)
			{
				if (container.alpha != 0f) TweenAlpha.Begin(container.gameObject, 0.2f, 0f);
			}
			else
			{
				for (int i = 0; i < mList.size; ++i)
					mList[i].UpdateCheckmark();

				if (container.alpha != 1f) TweenAlpha.Begin(container.gameObject, 0.2f, 1f);
			}
		}
		else if (mList.size != 0)
		{
			for (int i = 0; i < mList.size; ++i)
				NGUITools.Destroy(mList[i].gameObject);

			mList.Clear();
		}
	}

	/// <summary>
	/// Refresh the quests.
	/// </summary>

	public void Refresh ()
	{
		if (MyPlayer.ship)
		{
			// We should be able to recycle the quests
			for (int i = 0; i < mList.size; ++i)
				mList[i].isValid = false;

			bool fullRefresh = false;

			var quests = MyPlayer.ship.GetComponents<Quest>();

			for (int i = 0, imax = quests.Length; i < imax; ++i)
			{
				Quest q = quests[i];

				if (q && q.isValid)
				{
					UIQuestLogItem item = GetQuest(q);

					if (item == null)
					{
						fullRefresh = true;
						GameObject go = NGUITools.AddChild(grid.gameObject, prefab);
						item = go.GetComponent<UIQuestLogItem>();
						item.quest = q;
						item.isValid = true;
						item.Refresh();
						mList.Add(item);
					}
					else
					{
						item.isValid = true;
						item.Refresh();
					}
				}
			}

			// The index advances only when a row is kept, since RemoveAt shifts the next row into
			// slot i.
			for (int i = 0; i < mList.size;)
			{
				if (mList[i].quest && mList[i].isValid)
				{
					++i;
				}
				else
				{
					NGUITools.Destroy(mList[i].gameObject);
					mList.RemoveAt(i);
					fullRefresh = true;
				}
			}

			if (fullRefresh) grid.Reposition();
		}
		else if (mList.size != 0)
		{
			for (int i = 0; i < mList.size; ++i)
				NGUITools.Destroy(mList[i].gameObject);

			mList.Clear();
		}
	}

	/// <summary>
	/// Linear search by reference; returns null when no row shows this quest.
	/// </summary>
	UIQuestLogItem GetQuest (Quest q)
	{
		for (int i = 0; i < mList.size; ++i)
			if (mList[i].quest == q) return mList[i];
		return null;
	}
}
