using UnityEngine;
using TNet;

/// <summary>
/// Skill bar button: shows a skill's icon and its remaining cooldown; a click (or its key binding)
/// activates the skill, or cancels it while it's being aimed.
/// </summary>

public class UISkillIcon : MonoBehaviour
{
	static List<UISkillIcon> mList = new List<UISkillIcon>();

	public UISprite icon;

	/// <summary>
	/// Filled sprite over the icon, covering the part of the cooldown that's left.
	/// </summary>

	public UISprite cooldown;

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
		float cd = skill.cooldown;
		cooldown.fillAmount = (cd > 0f) ? Mathf.Clamp01(skill.activeCooldown / cd) : 0f;
		icon.alpha = skill.isUsable ? 1f : 0.5f;
		if (highlight != null) highlight.enabled = (GameSkill.activeSkill == skill);
	}

	void OnClick ()
	{
		if (skill == null || UICamera.currentTouchID == -2) return;
		if (GameSkill.activeSkill == skill) skill.Deactivate();
		else skill.Activate();
	}
}
