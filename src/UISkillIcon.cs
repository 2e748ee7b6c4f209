using UnityEngine;
using TNet;

/// <summary>
/// Skill bar button: shows a skill's icon and the seconds of cooldown left; a click (or its key binding)
/// activates the skill, or cancels it while it's being aimed.
/// </summary>

public class UISkillIcon : MonoBehaviour
{
	static List<UISkillIcon> mList = new List<UISkillIcon>();

	public UISprite icon;

	/// <summary>
	/// Seconds of cooldown left, empty when the skill is ready.
	/// </summary>

	public UILabel cooldown;

	/// <summary>
	/// Optional sprite shown while the skill is active (being aimed).
	/// </summary>

	public UISprite highlight;

	/// <summary>
	/// Skill shown by this icon.
	/// </summary>

	[System.NonSerialized] public GameSkill skill;

	void OnEnable () { mList.Add(this); }
	void OnDisable () { mList.Remove(this); }

	/// <summary>
	/// Refresh the icons of the specified skill, as its icon may have changed.
	/// </summary>

	static public void RefreshIcon (GameSkill sk)
	{
		for (int i = 0; i < mList.size; ++i)
			if (mList[i].skill == sk)
				mList[i].Refresh();
	}

	/// <summary>
	/// Show the skill's icon.
	/// </summary>

	public void Refresh ()
	{
		if (skill != null) icon.spriteName = skill.skillIcon;
	}

	void Start () { Refresh(); }

	void Update ()
	{
		if (skill == null) return;
		float left = skill.activeCooldown;
		cooldown.text = (left > 0f) ? Mathf.CeilToInt(left).ToString() : "";
		icon.alpha = (skill.isUsable && left <= 0f) ? 1f : 0.5f;
		if (highlight != null) highlight.enabled = (GameSkill.activeSkill == skill);
	}

	void OnClick ()
	{
		if (skill == null || UICamera.currentTouchID == -2) return;
		if (GameSkill.activeSkill == skill) skill.Deactivate();
		else skill.Activate();
	}
}
