using UnityEngine;

/// <summary>
/// End-of-battle summary: one row per player with the damage, repairs, captures, defenses,
/// kills, deaths and reputation recorded during the contest. Rows are refreshed as the values change.
/// The row prefab's labels, in hierarchy order: name, damage, repair, capture, defend, kills, deaths, reputation.
/// </summary>

public class UISummaryScreen : MonoBehaviour
{
	static UISummaryScreen mInst;

	/// <summary>
	/// The summary's panel, shown through UIWindow. It should be a child of this object.
	/// </summary>

	public UIPanel window;
	public UIGrid grid;
	public GameObject rowPrefab;

	void Awake () { mInst = this; }
	void OnDestroy () { if (mInst == this) mInst = null; }

	/// <summary>
	/// Show the summary of all players.
	/// </summary>

	static public void Show ()
	{
		if (mInst == null) return;
		NGUITools.DestroyChildren(mInst.grid.transform);
		for (int i = 0; i < GamePlayer.list.size; ++i) mInst.SetRow(GamePlayer.list[i]);
		mInst.grid.Reposition();
		UIWindow.Show(mInst.window);
	}

	/// <summary>
	/// Refresh the row of the specified player if the summary is shown.
	/// </summary>

	static public void UpdateRow (GamePlayer p)
	{
		if (mInst != null && mInst.window.gameObject.activeInHierarchy)
		{
			mInst.SetRow(p);
			mInst.grid.Reposition();
		}
	}

	/// <summary>
	/// Fill the player's row, creating it if needed.
	/// </summary>

	void SetRow (GamePlayer p)
	{
		if (p == null || p.netPlayer == null) return;
		string rowName = p.name;
		Transform t = grid.transform.Find(rowName);
		GameObject row = (t != null) ? t.gameObject : NGUITools.AddChild(grid.gameObject, rowPrefab);
		row.name = rowName;

		UILabel[] labels = row.GetComponentsInChildren<UILabel>(true);
		labels[0].text = rowName;
		labels[1].text = p.summaryDamage.ToString("N0");
		labels[2].text = p.summaryRepair.ToString("N0");
		labels[3].text = p.summaryCapture.ToString();
		labels[4].text = p.summaryDefend.ToString();
		labels[5].text = p.summaryKills.ToString();
		labels[6].text = p.summaryDeaths.ToString();
		labels[7].text = p.summaryRep.ToString("N0");
	}
}
