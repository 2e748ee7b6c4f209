using UnityEngine;
using TNet;

/// <summary>
/// Modal dialog window: a title, a text, an optional list of rewards and an optional item.
/// With a 'yes' callback it asks for a confirmation (yes and no buttons); without one it only
/// informs, and its single button runs the 'no' callback, if any. It opens as a UIWindow, so
/// closing it brings back the window it covered.
/// </summary>

public class UIDialogWindow : MonoBehaviour
{
	public delegate void Callback ();

	static UIDialogWindow mInst;

	/// <summary>
	/// The dialog's panel, shown through UIWindow. It should be a child of this object.
	/// </summary>

	public UIPanel window;
	public UILabel title;
	public UILabel text;

	/// <summary>
	/// Lists the rewards, one per line. Hidden when there are none.
	/// </summary>

	public UILabel rewards;

	/// <summary>
	/// Object showing the item (icon and name). Hidden when there is none.
	/// </summary>

	public GameObject item;
	public UISprite itemIcon;
	public UILabel itemName;

	/// <summary>
	/// Confirmation button (also the 'OK' button of an informative dialog), and the refusal button.
	/// </summary>

	public UIButton yesButton;
	public UIButton noButton;

	[System.NonSerialized] Callback mYes;
	[System.NonSerialized] Callback mNo;

	/// <summary>
	/// Whether the dialog is currently shown.
	/// </summary>

	static public bool isVisible { get { return mInst != null && mInst.window.gameObject.activeInHierarchy; } }

	void Awake ()
	{
		mInst = this;
		EventDelegate.Set(yesButton.onClick, OnYes);
		if (noButton != null) EventDelegate.Set(noButton.onClick, OnNo);
	}

	void OnDestroy () { if (mInst == this) mInst = null; }

	/// <summary>
	/// Show an informative dialog.
	/// </summary>

	static public void Show (string title, string text) { Show(title, text, null, null, null, null); }

	/// <summary>
	/// Show a dialog. Without a 'yes' callback it's informative, and closing it runs 'no'.
	/// </summary>

	static public void Show (string title, string text, Callback yes, Callback no) { Show(title, text, null, null, yes, no); }

	/// <summary>
	/// Show a dialog listing the specified rewards and item.
	/// </summary>

	static public void Show (string title, string text, DataNode rewards, PlayerItem item, Callback yes = null, Callback no = null)
	{
		if (mInst == null) return;
		mInst.Set(title, text, rewards, item, yes, no);
		UIWindow.Show(mInst.window);
	}

	/// <summary>
	/// Fill the widgets.
	/// </summary>

	void Set (string titleText, string bodyText, DataNode rewardList, PlayerItem it, Callback yes, Callback no)
	{
		mYes = yes;
		mNo = no;

		title.text = titleText;
		text.text = bodyText;

		if (rewards != null)
		{
			var sb = new System.Text.StringBuilder();

			if (rewardList != null)
			{
				for (int i = 0; i < rewardList.children.size; ++i)
				{
					DataNode dn = rewardList.children[i];
					int amount = Mathf.RoundToInt(dn.Get<float>());
					if (amount == 0) continue;
					if (sb.Length != 0) sb.Append("\n");
					sb.Append(GameTools.GetResourceSymbol(dn.name));
					sb.Append(' ');
					sb.Append(amount.ToString("N0"));
				}
			}
			rewards.text = sb.ToString();
			rewards.gameObject.SetActive(sb.Length != 0);
		}

		if (item != null)
		{
			if (it != null)
			{
				if (itemIcon != null) itemIcon.spriteName = it.icon;
				if (itemName != null)
				{
					itemName.text = it.name;
					itemName.color = it.color;
				}
			}
			item.SetActive(it != null);
		}

		if (noButton != null) noButton.gameObject.SetActive(yes != null);
	}

	/// <summary>
	/// Close the dialog, then run the callback (which may open another window).
	/// </summary>

	void Close (Callback cb)
	{
		mYes = null;
		mNo = null;
		UIWindow.Hide(window);
		if (cb != null) cb();
	}

	void OnYes () { Close(mYes ?? mNo); }
	void OnNo () { Close(mNo); }
}
