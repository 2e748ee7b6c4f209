using UnityEngine;

/// <summary>
/// Window that founds a town at a free town spot: the player names it (a random name is offered)
/// and confirms; the town then belongs to the player's faction and to the player.
/// </summary>

public class UICreateTown : MonoBehaviour
{
	public delegate void OnBuildCallback ();

	/// <summary>
	/// Town's name. A random one is offered.
	/// </summary>

	public UIInput nameInput;
	public UIButton buildButton;

	[System.NonSerialized] ProceduralTowns.TownSpot mSpot;
	[System.NonSerialized] OnBuildCallback mCallback;

	void Awake () { EventDelegate.Set(buildButton.onClick, Build); }

	/// <summary>
	/// Show the window for the town spot at the specified position. Returns false if there is no
	/// free town spot there.
	/// </summary>

	public bool Show (Vector3 pos, OnBuildCallback callback)
	{
		ProceduralTowns pt = ProceduralTowns.instance;
		ProceduralTowns.TownSpot spot = (pt != null) ? pt.FindClosest(pos) : null;
		if (spot == null || GameTools.GetFlatDistance(spot.pos, pos) > 1f || GameTown.IsCloseToTown(spot.pos)) return false;

		mSpot = spot;
		mCallback = callback;
		nameInput.value = GameConfig.GenerateTownName();
		UIWindow.Show(GetComponent<UIPanel>());
		return true;
	}

	/// <summary>
	/// Found the town.
	/// </summary>

	void Build ()
	{
		if (mSpot == null) return;
		string townName = nameInput.value.Trim();
		ProceduralTowns.instance.Create(mSpot, MyPlayer.activeFaction, townName);
		mSpot = null;
		NGUITools.PlaySound(GameAudio.instance.build);
		UIWindow.Close();
		if (mCallback != null) mCallback();
		mCallback = null;
	}
}
