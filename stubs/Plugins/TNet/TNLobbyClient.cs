// Stand-in for TNet's TNLobbyClient: the list of known servers, which here is the open-port server of this
// process only. As a real lobby does, it answers on a later frame (the first Update after it is enabled).
using System.Net;
using UnityEngine;
using TNet;

/// <summary>
/// Server list client. Knows only the server hosted by this process.
/// </summary>

public class TNLobbyClient : MonoBehaviour
{
	public delegate void OnListChange ();

	/// <summary>Known servers.</summary>
	static public ServerList knownServers = new ServerList();

	/// <summary>Called when the list changes.</summary>
	static public OnListChange onChange;

	/// <summary>Whether the list is still to be answered (it was asked for when enabled).</summary>
	bool mAnswer = false;

	void OnEnable () { mAnswer = true; }

	void Update ()
	{
		if (!mAnswer) return;
		mAnswer = false;

		lock (knownServers.list)
		{
			knownServers.list.Clear();

			if (TNServerInstance.isActive && !TNServerInstance.isLocal)
			{
				ServerList.Entry ent = new ServerList.Entry();
				ent.name = TNManager.playerName;
				ent.playerCount = TNServerInstance.playerCount;
				ent.externalAddress = new IPEndPoint(Tools.externalAddress, 5127);
				ent.internalAddress = new IPEndPoint(Tools.localAddress, 5127);
				knownServers.list.Add(ent);
			}
		}
		if (onChange != null) onChange();
	}
}
