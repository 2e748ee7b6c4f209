using UnityEngine;

/// <summary>
/// Skill bar: one icon per skill of the player's own ship, each with its key binding named after
/// the skill's type. Rebuilt when the skills or the ship change.
/// </summary>

public class UISkillBar : MonoBehaviour
{
	/// <summary>
	/// Whether the bar is being edited, which suspends the skills' key bindings.
	/// </summary>

	static public bool isEditing = false;

	public UIGrid grid;

	/// <summary>
	/// Icon prefab: a UISkillIcon, and a UIGameKeyBinding for its key.
	/// </summary>

	public GameObject iconPrefab;

	[System.NonSerialized] GameShip mShip;

	void OnEnable ()
	{
		MyPlayer.onSkillsChanged += Rebuild;
		Rebuild();
	}

	void OnDisable () { MyPlayer.onSkillsChanged -= Rebuild; }

	void Update () { if (mShip != MyPlayer.ownedShip) Rebuild(); }

	/// <summary>
	/// Create the icons of the own ship's skills.
	/// </summary>

	void Rebuild ()
	{
		mShip = MyPlayer.ownedShip;
		NGUITools.DestroyChildren(grid.transform);
		if (mShip == null) return;

		GameSkill[] skills = mShip.GetComponents<GameSkill>();

		for (int i = 0; i < skills.Length; ++i)
		{
			GameSkill sk = skills[i];
			GameObject go = NGUITools.AddChild(grid.gameObject, iconPrefab);
			go.name = sk.GetType().ToString();
			go.GetComponent<UISkillIcon>().skill = sk;
			UIGameKeyBinding kb = go.GetComponent<UIGameKeyBinding>();
			if (kb != null) kb.bindingName = go.name;
		}
		grid.Reposition();
	}
}
