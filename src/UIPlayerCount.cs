/*
 * Sums player counts over all known lobby servers each frame and rewrites the label only when the
 * total changes.
 */
using UnityEngine;

/// <summary>
/// Player count indicator.
/// </summary>

[RequireComponent(typeof(UILabel))]
public class UIPlayerCount : MonoBehaviour
{
	UILabel mLabel;
	/// <summary>
	/// -1 guarantees the first frame writes the label.
	/// </summary>
	int mLast = -1;

	void Awake () { mLabel = GetComponent<UILabel>(); }

	void Update ()
	{
		int count = 0;
		var list = TNLobbyClient.knownServers;

		lock (list.list)
		{
			for (int i = 0; i < list.list.size; ++i)
				count += list.list[i].playerCount;
		}

		if (mLast != count)
		{
			mLast = count;
			mLabel.text = count.ToString();
		}
	}
}
