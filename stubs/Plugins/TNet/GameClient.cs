// Stand-in for TNet's GameClient: the client side the game talks to (server options, file lists).
using System.IO;
using System.Net;

namespace TNet
{
/// <summary>
/// The client's view of the server: options and server-side files.
/// </summary>

public class GameClient
{
	public delegate void OnSetServerOption (DataNode node);
	public delegate void OnGetFiles (string path, string[] files);
	public delegate void OnLoadFile (string filename, byte[] data);
	public delegate void OnPacket (Packet response, BinaryReader reader, IPEndPoint source);

	/// <summary>
	/// Raised after each server option change with the option's node.
	/// </summary>

	public OnSetServerOption onServerOption;

	/// <summary>
	/// Handlers of the server's packets, by packet kind (TNManager.SetPacketHandler).
	/// </summary>

	public System.Collections.Generic.Dictionary<byte, OnPacket> packetHandlers = new System.Collections.Generic.Dictionary<byte, OnPacket>();

	/// <summary>
	/// The server's options (one child per option).
	/// </summary>

	public DataNode serverOptions { get { return TNServerInstance.options; } }

	/// <summary>
	/// List the server's files in the folder (paths relative to the server's folder); null if none.
	/// </summary>

	public void GetFiles (string path, OnGetFiles callback)
	{
		string[] files = Tools.GetFiles(Tools.GetDocumentsPath(path), false);

		if (files != null)
		{
			string root = Tools.GetDocumentsPath().Replace('\\', '/').TrimEnd('/') + "/";

			for (int i = 0; i < files.Length; ++i)
			{
				string f = files[i].Replace('\\', '/');
				files[i] = f.StartsWith(root) ? f.Substring(root.Length) : f;
			}
		}
		if (callback != null) callback(path, files);
	}
}
}
