/*
 * Routes notifications, global, local, team, admin, private and who messages through the network
 * object of one registered instance. Each static Send method checks for that instance, and most
 * rate-limit through CheckTimer and rewrite links before sending an RFC. The receiving RFC filters
 * by faction, anonymity or admin status and then invokes the matching static callback, which other
 * code subscribes to. Unity log output other than plain Log messages is filtered, shown through
 * onError and written to a log file. Destroying the registered instance clears the callbacks.
 */
using UnityEngine;
using TNet;
using System.Net;
using System.IO;

/// <summary>
/// All communications are handled through GameChat.
/// </summary>

public class GameChat : TNBehaviour
{
	public delegate void Callback (string playerName, int playerID, int factionID, string text);
	public delegate void ErrorCallback (string playerName);
	public delegate void WhoCallback (string name, int faction, int level, int spec, int region, int ping, int version, bool obs, bool afk, GameZone.RegionType type);

	static public Callback onNotification;
	static public Callback onGlobal;
	static public Callback onLocal;
	static public Callback onTeam;
	static public Callback onGlobalTeam;
	static public Callback onAdminPublic;
	static public Callback onAdminPrivate;
	static public Callback onPM;

	static public ErrorCallback onError;
	static public WhoCallback onWho;

	static public string lastPlayerPM = null;
	static public bool hideLogMessages = false;

	// Timer check for spam prevention
	static float mNextMessage = 0f;
	/// <summary>
	/// Non-admins may send one message per half second. A message sent sooner disconnects and quits
	/// the application instead of being dropped. Each accepted call moves the limit forward: a send
	/// at 10.0 s allows the next one at 10.5 s.
	/// </summary>
	static bool CheckTimer ()
	{
		if (!TNManager.isAdmin && mNextMessage > Time.time)
		{
			TNManager.Disconnect();
			Application.Quit();
			return false;
		}
		mNextMessage = Time.time + 0.5f;
		return true;
	}

	// Only active instance of GameChat
	static GameChat mInst = null;

	/// <summary>
	/// Register as the active instance.
	/// </summary>

	void Awake () { if (mInst == null) { mInst = this; } }

	/// <summary>
	/// Hook up the packet listeners.
	/// </summary>

	void Start ()
	{
		// A forwarded packet addressed to a player name that does not exist comes back as
		// ForwardTargetNotFound; the handler reads that name and shows it as an error.
		TNManager.SetPacketHandler(Packet.ForwardTargetNotFound, OnPMFailed);
		// A global registration, so every Unity log message passes through OnUnityError.
		Application.RegisterLogCallback(OnUnityError);
	}

	void OnDestroy ()
	{
		// Only the registered instance clears the static callbacks; a second GameChat that never
		// registered leaves them in place.
		if (mInst == this)
		{
			mInst = null;
			onNotification = null;
			onGlobal = null;
			onLocal = null;
			onTeam = null;
			onGlobalTeam = null;
			onPM = null;
			onError = null;
			onWho = null;
			onAdminPublic = null;
			onAdminPrivate = null;
		}
	}

	/// <summary>
	/// We did not find the target for forwarding (Forward-type packets).
	/// </summary>

	static void OnPMFailed (Packet response, BinaryReader reader, IPEndPoint source)
	{
		ShowError(Localization.Format("Player not found", reader.ReadString()));
	}

	static void OnUnityError (string condition, string stacktrace, LogType type)
	{
		// Error messages will be pushed to the log
		if (type != LogType.Log)
		{
			// These messages are dropped completely: they are neither shown in chat nor written to
			// the log file.
			if (condition == "Invalid parameter because it was infinity or nan.") return;
			if (condition.Contains("PhysicsSDK")) return;
			if (condition.Contains("invalid object handle")) return;
			if (condition.Contains("DSP")) return;
			if (condition.Contains("this message is harmless")) return;
			if (condition.Contains("view frustum")) return;
			if (condition.Contains("collision failed")) return;

			// hideLogMessages only hides the chat display; the file log is still written.
			if (!hideLogMessages) ShowError(type + ": " + condition);
			GameTools.Log(condition + "\n" + stacktrace, "Debug/wwlog.txt");
		}
	}

	/// <summary>
	/// A channel of -1 asks every channel; a username narrows the replies to matching players.
	/// </summary>
	static public void SendWho (int channelID = -1, string username = null) { if (mInst != null) mInst.tno.Send("OnWho", Target.Broadcast, channelID, TNManager.playerID, username); }

	[RFC] protected void OnWho (int channelID, int playerID, string username)
	{
		// Channel 10000 never answers, and -1 matches whatever channel this client is in.
		if (GamePlayer.me != null && channelID != 10000)
		{
			if (channelID == -1 || (TNManager.channelID == channelID))
			{
				bool detail = false;

				if (!string.IsNullOrEmpty(username))
				{
					// A player matches on an exact name or a case-insensitive substring. A
					// non-empty username also sets detail, so the requester prints extended
					// information.
					if (TNManager.playerName != username && TNManager.playerName.IndexOf(username, System.StringComparison.CurrentCultureIgnoreCase) == -1) return;
					detail = true;
				}

				// When no local server instance is running, a player above level 250 records an
				// infraction and sends no reply.
				if (!TNServerInstance.isActive && MyPlayer.level > 250)
				{
					GamePlayer.IncreaseInfraction("Active trainer outside of single player", false);
					return;
				}

				// The reply goes back to the requesting player ID. The region type is sent only
				// for channel IDs of 10000 and above, otherwise 0.
				tno.Send("OnWhoRP2", playerID, TNManager.playerName, MyPlayer.activeFaction, TNManager.channelID, TNManager.ping,
					MyPlayer.talentPoints, GamePlayer.me.specialization, GameConfig.version, MyPlayer.isAnonymous, MyPlayer.isObserver,
					GamePlayer.me.isAFK, Steam.steamID, Steam.username, detail, (TNManager.channelID < 10000 ? (byte)0 : (byte)GameZone.regionType));
			}
		}
	}

	[RFC] protected void OnWhoRP2 (string name, int faction, int channelID, int ping, int level, int spec, int version, bool anon, bool obs, bool afk,
		string steamID, string steamName, bool detail, byte type)
	{
		// Replies from anonymous players are dropped for non-admins before either the detail line
		// or onWho.
		if (anon && !TNManager.isAdmin) return;

		if (detail)
		{
			string info = NGUIText.StripSymbols(name) + " (" + steamName + "): " + GameTools.GetLinkToSteamProfile(steamID) + " in " + ((GameZone.RegionType)type) + " region " + channelID;
			UIGameChat.AddCurrent(info, Color.yellow);
		}
		if (onWho != null) onWho(name, faction, level, spec, channelID, ping, version, obs, afk, (GameZone.RegionType)type);
	}

	/// <summary>
	/// Notifications skip CheckTimer. The faction argument is -1 for everyone or the sender's
	/// active faction for team-only, and OnNoti filters on it at each receiver.
	/// </summary>
	static public void SendNotification (string text, bool teamOnly = false)
	{
		if (mInst != null)
		{
			GameTools.ReplaceLinks(ref text);
			mInst.tno.Send("OnNoti", Target.All, TNManager.playerName, TNManager.playerID, teamOnly ? MyPlayer.activeFaction : -1, text);
		}
	}

	[RFC] protected void OnNoti (string playerName, int playerID, int factionID, string text)
	{
		if (factionID == -1 || MyPlayer.activeFaction == factionID)
			if (onNotification != null) onNotification(playerName, playerID, factionID, text);
	}

	static public void SendGlobal (string text, bool teamOnly = false)
	{
		if (mInst != null && CheckTimer())
		{
			GameTools.ReplaceLinks(ref text);

			// The text is translated before sending, so every receiver sees the same translated
			// text.
			if (MyPlayer.factionID == 0 || MyPlayer.GetOption("pirateSpeak", false) || TNManager.GetServerOption<bool>("pirateSpeak"))
				text = PirateTranslator.Translate(text);

			// Team messages carry the active faction for receiver filtering. Open global messages
			// carry the saved faction, which is only passed on to the callback.
			if (teamOnly)
			{
				mInst.tno.Send("OnGbl2", Target.Broadcast, TNManager.playerName, TNManager.playerID, MyPlayer.activeFaction, text);
			}
			else
			{
				mInst.tno.Send("OnGbl", Target.Broadcast, TNManager.playerName, TNManager.playerID, MyPlayer.savedFaction, text);
			}
		}
	}

	[RFC] protected void OnGbl (string playerName, int playerID, int factionID, string text)
	{
		if (onGlobal != null) onGlobal(playerName, playerID, factionID, text);
	}

	[RFC] protected void OnGbl2 (string playerName, int playerID, int factionID, string text)
	{
		if (MyPlayer.activeFaction == factionID)
			if (onGlobalTeam != null) onGlobalTeam(playerName, playerID, factionID, text);
	}

	static public void SendLocal (string text, bool teamOnly = false)
	{
		if (mInst != null && CheckTimer())
		{
			GameTools.ReplaceLinks(ref text);

			if (MyPlayer.factionID == 0 || MyPlayer.GetOption("pirateSpeak", false) || TNManager.GetServerOption<bool>("pirateSpeak"))
				text = PirateTranslator.Translate(text);

			// When the player list is empty nothing is sent, and a local "No one here" line is
			// raised with a null name.
			if (TNManager.players.size == 0)
			{
				if (onLocal != null) onLocal(null, 0, 0, Localization.Get("No one here"));
			}
			else if (teamOnly)
			{
				mInst.tno.Send("OnMsg2", Target.All, TNManager.playerName, TNManager.playerID, MyPlayer.activeFaction, text);
			}
			else
			{
				mInst.tno.Send("OnMsg", Target.All, TNManager.playerName, TNManager.playerID, MyPlayer.activeFaction, text);
			}
		}
	}

	[RFC]
	protected void OnMsg (string playerName, int playerID, int factionID, string text)
	{
		GamePlayer p = GamePlayer.Find(playerID);

		if (p != null)
		{
			// Anonymous senders are hidden from the local chat callback but still get a speech
			// bubble. The bubble lasts 2 s plus one second per 15 characters, so a 30-character
			// message shows for 4 s.
			if (onLocal != null && p.isAnonymous == false) onLocal(playerName, playerID, factionID, text);

			GameShip ship = GameShip.Find(p);
			if (ship != null && ship.hudText != null)
				ship.hudText.Add("\"" + text + "\"", Color.white, 2f + text.Length / 15f);
		}
	}

	[RFC]
	protected void OnMsg2 (string playerName, int playerID, int factionID, string text)
	{
		GamePlayer g = GamePlayer.Find(playerID);

		if (g != null)
		{
			// Team local messages, including the bubble, are shown only to players in the same
			// active faction.
			if (MyPlayer.activeFaction == factionID)
			{
				if (onTeam != null) onTeam(playerName, playerID, factionID, text);

				GameShip ship = GameShip.Find(g);
				if (ship != null && ship.hudText != null)
					ship.hudText.Add("\"" + text + "\"", Color.white, 2f + text.Length / 15f);
			}
		}
	}

	static public void SendAdminMsg (string text, bool teamOnly = false)
	{
		if (mInst != null && CheckTimer())
		{
			GameTools.ReplaceLinks(ref text);

			if (teamOnly)
			{
				// Private admin messages go to admins, and OnAdminPrivate checks isAdmin again at
				// the receiver.
				mInst.tno.Send("OnAdminPrivate", Target.Admin, TNManager.playerName, TNManager.playerID, text);
			}
			else
			{
				mInst.tno.Send("OnAdminPublic", Target.Broadcast, TNManager.playerName, TNManager.playerID, text);
			}
		}
	}

	[RFC] protected void OnAdminPublic (string playerName, int playerID, string text)
	{
		if (onAdminPublic != null) onAdminPublic(playerName, playerID, 0, text);
	}

	[RFC] protected void OnAdminPrivate (string playerName, int playerID, string text)
	{
		if (TNManager.isAdmin && onAdminPrivate != null) onAdminPrivate(playerName, playerID, 0, text);
	}

	static public void SendPM (string playerName, string text)
	{
		if (mInst != null && CheckTimer())
		{
			// The message is addressed by player name; an unknown name comes back through
			// OnPMFailed.
			mInst.tno.Send("OnPM", playerName, TNManager.playerName, TNManager.playerID, MyPlayer.activeFaction, text);
		}
	}

	[RFC] protected void OnPM (string playerName, int playerID, int factionID, string text)
	{
		// Stores the sender's name so a reply can be addressed to the last private message.
		lastPlayerPM = playerName;
		if (onPM != null) onPM(playerName, playerID, factionID, text);
	}

	/// <summary>
	/// With no subscriber the message is dropped.
	/// </summary>
	static public void ShowError (string msg) { if (onError != null) onError(msg); }
}
