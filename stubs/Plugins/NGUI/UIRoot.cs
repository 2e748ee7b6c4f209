// Stand-in for NGUI's UIRoot: the top of a UI hierarchy.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// UI root. Keeps the list of active roots.
/// </summary>

public class UIRoot : MonoBehaviour
{
	/// <summary>
	/// Active roots, first enabled first.
	/// </summary>

	static public List<UIRoot> list = new List<UIRoot>();

	/// <summary>
	/// Send the message to every object under every active root.
	/// </summary>

	static public void Broadcast (string funcName)
	{
		for (int i = 0; i < list.Count; ++i)
			if (list[i] != null) list[i].BroadcastMessage(funcName, SendMessageOptions.DontRequireReceiver);
	}

	void OnEnable () { list.Add(this); }
	void OnDisable () { list.Remove(this); }
}
