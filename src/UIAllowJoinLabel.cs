/*
 * Sets the label to one of two localized friend-join texts, chosen by a static active flag, on
 * enable and whenever OnLocalize is called.
 */
using UnityEngine;

[RequireComponent(typeof(UILabel))]
public class UIAllowJoinLabel : MonoBehaviour
{
	UILabel mLabel;

	void Awake () { mLabel = GetComponent<UILabel>(); }
	void OnEnable () { OnLocalize(); }

	void OnLocalize ()
	{
		mLabel.text = Localization.Get(Steam.isActive ? "Allow friends info" : "Allow friends info 2");
	}
}
