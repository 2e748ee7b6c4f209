// Stand-in for TNet's TNLobbyClient: the list of known servers, which here is the local server only.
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

	void OnEnable ()
	{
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
