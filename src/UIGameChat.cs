/*
 * Drives the in-game chat panel. Incoming chat of each kind arrives through GameChat callbacks and
 * is routed into the UIChatFilterTab tabs that accept that kind. Text typed into the input field
 * becomes either local chat or a slash command. OnEnable registers the handlers and the static
 * instance that the static helpers (Show, PM, Invite, Ignore, AddCurrent) rely on; OnDisable
 * clears them, so those helpers do nothing while the panel is disabled. The ignore list is loaded
 * from a client config file on Awake and rewritten on each change, and the window size is kept in
 * PlayerPrefs. Clickable url tags built into chat lines feed back into OnClickLabel, which starts
 * PMs, opens player popups or travels to an invited region.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TNet;
using UnityEngine;

/// <summary>
/// Chat script, attached to the UI chat panel.
/// </summary>

public class UIGameChat : MonoBehaviour
{
	/// <summary>
	/// Set in OnEnable and cleared in OnDisable; the static helpers check it for null and do
	/// nothing while the panel is not enabled.
	/// </summary>
	public static UIGameChat instance;
	
	/// <summary>
	/// Fallback hook for slash commands that no built-in branch matches. OnSubmit passes it the
	/// text after the slash and reports "Invalid command" unless a handler sets handled to true.
	/// </summary>
	public static OnCommandDelegate onCommand;

	/// <summary>
	/// Handlers receive the command text without its leading slash and set handled to true to
	/// suppress the error message.
	/// </summary>
	public delegate void OnCommandDelegate(string msg, ref bool handled);

	public UIInput input;
	public UIWidget window;
	public AudioClip messageSound;

	/// <summary>
	/// Tints for whole chat lines: global and team lines, local lines, and private-message lines.
	/// The speaker's name inside a line carries its own faction color tag on top of these.
	/// </summary>
	public Color globalColor = new Color( 0.7f, 0.7f, 0.7f, 1f );
	public Color localColor = new Color( 0.7f, 0.7f, 0.7f, 1f );
	public Color pmColor = new Color( 0.0f, 1f, 1f);

	/// <summary>
	/// Channel prefix such as "/global " remembered from the last channel command. Re-selecting an
	/// empty input restores it so the player keeps typing in the same channel; sending a plain
	/// message clears it.
	/// </summary>
	string mLastPrefix	= string.Empty;
	/// <summary>
	/// One-shot flag, set just before code selects the input with its own prefilled text, so
	/// OnSelectInput does not overwrite that text with mLastPrefix.
	/// </summary>
	bool mSkipPrefix	= false;
	/// <summary>
	/// Player names the local user ignores, persisted to ClientConfig/ignore.txt. The entry "join"
	/// also suppresses the join and leave notices.
	/// </summary>
	TNet.List<string> mIgnore	= new TNet.List<string>();

	/// <summary>
	/// Initial setup.
	/// </summary>

	void Awake ()
	{
		// Hooks selection of the input so the previous channel prefix can be restored. Turning off
		// select-all on focus keeps a restored prefix from being selected and replaced by the
		// first keystroke.
		UIEventListener.Get(input.gameObject).onSelect = OnSelectInput;
		input.selectAllTextOnFocus = false;
		Tools.LoadList("ClientConfig/ignore.txt", mIgnore);
	}

	/// <summary>
	/// Show the chat window if we have no connecting players.
	/// </summary>

	void OnNetworkJoinChannel (bool success, string msg)
	{
		// Without a window there is nothing to show. The panel opens when no local server instance
		// is running, or when that local server has more than one player.
		if (window != null)
		{
			if (!TNServerInstance.isActive || TNServerInstance.playerCount > 1)
			{
				Show();
			}
		}
	}

	/// <summary>
	/// Chat callbacks.
	/// </summary>

	void OnEnable ()
	{
		// Makes this panel the single receiver of every GameChat channel. These are plain
		// assignments, so a second panel enabled later would take them over.
		instance = this;
		GameChat.onNotification		= OnNotification;
		GameChat.onGlobal		= OnGlobal;
		GameChat.onLocal		= OnLocal;
		GameChat.onTeam			= OnTeam;
		GameChat.onGlobalTeam	= OnGTeam;
		GameChat.onPM			= OnPM;
		GameChat.onError		= OnError;
		GameChat.onAdminPublic	= OnAnnounce;
		GameChat.onAdminPrivate = OnAdminTalk;
	}

    private void Start()
    {
        if (window != null)
        {
            // Restores the saved size into the right and top anchor offsets, falling back to the
            // current width and height when nothing is saved. UpdateAnchors then applies the new
            // offsets.
            window.rightAnchor.absolute = PlayerPrefs.GetInt("ChatWidth",window.width);
            window.topAnchor.absolute = PlayerPrefs.GetInt("ChatHeight",window.height);
            window.UpdateAnchors();
        }
    }

    /// <summary>
    /// Remove all callbacks.
    /// </summary>

    void OnDisable ()
	{
		// Clearing the instance turns the static helpers into no-ops; the channel callbacks below
		// are detached from this panel.
		instance = null;
		GameChat.onGlobal		= null;
		GameChat.onLocal		= null;
		GameChat.onTeam			= null;
		GameChat.onGlobalTeam	= null;
		GameChat.onPM			= null;
		GameChat.onError		= null;
		GameChat.onAdminPublic	= null;
		GameChat.onAdminPrivate = null;
        if (window != null)
        {
            // Saves the current size so Start can restore it the next time the panel is created.
            PlayerPrefs.SetInt("ChatWidth", window.width);
            PlayerPrefs.SetInt("ChatHeight", window.height);
        }
	}

	/// <summary>
	/// Ensure that the current player chat type is maintained.
	/// </summary>

	void OnSelectInput (GameObject go, bool isSelected)
	{
		// Code that has just filled the input itself raised this flag; consume it once and keep
		// that text.
		if (mSkipPrefix)
		{
			mSkipPrefix = false;
			return;
		}

		// Only an empty field gets the prefix, so text the player already typed is never replaced.
		if (isSelected && string.IsNullOrEmpty(input.value) && !string.IsNullOrEmpty(mLastPrefix))
		{
			input.value = mLastPrefix;
		}
	}

	/// <summary>
	/// Process the chat entry with various build-in chat options.
	/// </summary>

	public void OnSubmit ()
	{
		// Reads from UIInput.current, the input that fired the submit, and removes NGUI symbol
		// codes from the typed text before anything else sees it.
		string msg = UIInput.current.value;
		msg = NGUIText.StripSymbols(msg);

		if (!string.IsNullOrEmpty(msg))
		{
			// A leading slash marks a command; anything else is sent as local chat in the final
			// else.
			if (msg[0] == '/')
			{
				msg = msg.Substring(1);

				// Splits at the first space into at most two parts: "/g hello there" gives cmd "g"
				// and the rest "hello there". Removing empty entries means a command followed only
				// by spaces yields one part and is handled by the single-word branches, which
				// compare the whole remaining text.
				var split = msg.Split(new char[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);

				if (split.Length == 2)
				{
					string cmd = split[0].Trim();
					string val = split[1].Trim();

					// Channel commands remember their prefix, so the next time the field is
					// selected empty it starts with the same command.
					if (cmd == "g" || cmd == "global")
					{
						mLastPrefix = "/global ";
						GameChat.SendGlobal(split[1], false);
					}
					else if (cmd == "gt" || cmd == "globalTeam")
					{
						mLastPrefix = "/gt ";
						GameChat.SendGlobal(split[1], true);
					}
					else if (cmd == "t" || cmd == "team")
					{
						mLastPrefix = "/team ";
						GameChat.SendLocal(split[1], true);
					}
					else if (TNManager.isAdmin && cmd == "ad")
					{
						mLastPrefix = "/ad ";
						TNManager.SetAdmin(GameTools.adminKey);
						GameChat.SendAdminMsg(split[1], false);
					}
					else if (TNManager.isAdmin && cmd == "pac")
					{
						mLastPrefix = "/pac ";
						TNManager.SetAdmin(GameTools.adminKey);
						GameChat.SendAdminMsg(split[1], true);
					}
					else if (cmd == "who")
					{
						// "all" maps to -1, a number is passed as an int, and any other text goes
						// to the string overload of ShowWho.
						int i = -1;
						if (val == "all") UIGameWindow.ShowWho(-1);
						else if (int.TryParse(val, out i)) UIGameWindow.ShowWho(i);
						else UIGameWindow.ShowWho(val);
					}
					else if (TNManager.isAdmin && cmd == "admin")
					{
						// Giving someone the admin role
						var gp = GamePlayer.Find(val);

						// A name that matches a known GamePlayer is sent as that player's Steam
						// ID; otherwise the text is sent as typed.
						if (gp != null)
						{
							TNManager.BeginSend(Packet.RequestCreateAdmin).Write(gp.steamID);
							TNManager.EndSend();
						}
						else
						{
							TNManager.BeginSend(Packet.RequestCreateAdmin).Write(val);
							TNManager.EndSend();
						}
					}
					// Other players' stats
					else if (cmd == "stats")
					{
						var gp = GamePlayer.Find(val);
						// Nothing happens when the name matches no player.
						if (gp != null) gp.CheckStats(TNManager.playerID);
					}
					else if (TNManager.isAdmin && cmd == "info")
					{
						// Can be used for admins to get specified player info
						var gp = GamePlayer.Find(val);

						if (gp != null)
						{
							// Builds two lines: identity, then the four resource amounts formatted
							// with group separators (12345 shows as 12,345 in an en-US culture).
							// Both are written to the log and echoed in yellow to the active tabs.
							string info = gp.name + " (" + gp.ipAddress + "), Steam: " + gp.steamUser + " (" + GameTools.GetLinkToSteamProfile(gp.steamID) + ")";
							string money = "(G) " + gp.gold.ToString("N0") + ", (W) " + gp.wood.ToString("N0") + ", (S) " + gp.stone.ToString("N0") + ", (P) " + gp.powder.ToString("N0");
							Tools.Log(info + " -- " + money, true);
							AddCurrent(info, Color.yellow);
							AddCurrent(money, Color.yellow);
						}
					}
					else if (TNManager.isAdmin && cmd == "kick")
					{
						// Commanding the server to kick a player from the game
						var gp = GamePlayer.Find(val);
						// The packet is begun before the lookup result is used. A found player is
						// kicked by network player ID; otherwise an ID of 0 is written followed by
						// the typed text.
						var bw = TNManager.BeginSend(Packet.RequestKick);

						if (gp != null)
						{
							bw.Write(gp.netPlayer.id);
							TNManager.EndSend();
							AddCurrent("Kicking " + gp.name + " (" + gp.ipAddress + ")", Color.yellow);
						}
						else
						{
							bw.Write(0);
							bw.Write(val);
							TNManager.EndSend();
							AddCurrent("Kicking " + val, Color.yellow);
						}
					}
					else if (cmd == "report")
					{
						var gp = GamePlayer.Find(val);
						// The region prefix is built first, but when the name matches a player the
						// text becomes that player's name and Steam ID. It is then sent to admins,
						// logged and echoed.
						val = "[Region " + TNManager.channelID + "]: " + val;
						val = gp != null ? gp.name + " (" + gp.steamID + ")" : val;
						GameConfig.instance.tno.Send("Report", Target.Admin, TNManager.playerName, val);
						TNManager.Log("REPORT: " + val);
						AddCurrent(val, Color.yellow);
					}
					else if (cmd == "bug")
					{
						// Bug reports go to admins with the region ID prefixed, for example
						// "[Region 12]: text".
						val = "[Region " + TNManager.channelID + "]: " + val;
						GameConfig.instance.tno.Send("Bug", Target.Admin, TNManager.playerName, val);
						TNManager.Log("BUG: " + val);
						AddCurrent(val, Color.yellow);
					}
					else if (cmd == "log")
					{
						val = "[Region " + TNManager.channelID + "]: " + val;
						// Unlike report and bug, this only writes to a local log.txt and echoes
						// the line.
						GameTools.Log(val, "log.txt");
						AddCurrent(val, Color.yellow);
					}
					else if (cmd == "ban")
					{
						var gp = GamePlayer.Find(val);

						// Admins send two ban requests for a found player: first a 0 ID plus the
						// Steam ID, then the network player ID. For an unknown name the text
						// follows a 0 ID. A non-admin instead starts a ban vote against a found
						// player other than themself.
						if (TNManager.isAdmin)
						{
							BinaryWriter bw = TNManager.BeginSend(Packet.RequestBan);

							if (gp != null)
							{
								bw.Write(0);
								bw.Write(gp.steamID);
								TNManager.EndSend();
								
								bw = TNManager.BeginSend(Packet.RequestBan);
								bw.Write(gp.netPlayer.id);
								TNManager.EndSend();
								
								AddCurrent("Banning " + gp.name + " (" + gp.steamUser + ", " + gp.steamID + ")", Color.yellow);
							}						
							else
							{
								bw.Write(0);
								bw.Write(val);
								TNManager.EndSend();
								AddCurrent("Banning " + val, Color.yellow);
							}
						}
						else if (gp != null && gp != GamePlayer.me) GameZone.BeginBanVote(gp.netPlayer.id);
					}
					else if (TNManager.isAdmin && cmd == "unban")
					{
						BinaryWriter bw = TNManager.BeginSend(Packet.RequestUnban);
						bw.Write(val);
						TNManager.EndSend();
						AddCurrent("Unbanning " + val, Color.yellow);
					}
					else if (TNManager.isAdmin && cmd == "rename")
					{
						// Picks the target in order: the ship the local player controls, then the
						// owner of the observed ship, then a player found by name. That last
						// player gets a random "WSS " name rather than val.
						if (MyPlayer.controlledShip != null)
						{
							MyPlayer.controlledShip.Rename(val);
						}
						else if (GameObserver.target != null && GameObserver.target.ship != null && GameObserver.target.ship.player != null)
						{
							GameObserver.target.ship.player.tno.Send( "RenameSelf", GameObserver.target.ship.player.netPlayer.id, val.Trim() );
						}
						else
						{
							GamePlayer gp = GamePlayer.Find(val);

							if (gp != null)
							{								
								gp.tno.Send( "RenameSelf", gp.netPlayer.id, "WSS " + GameConfig.GenerateRandomName() );
							}
						}
					}
					else if (cmd == "r" || cmd == "reply")
					{
						// Needs a previous PM partner in GameChat.lastPlayerPM; without one the
						// error sound plays. The outgoing line is echoed locally into private tabs
						// and the active tab before it is sent.
						if (!string.IsNullOrEmpty(GameChat.lastPlayerPM))
						{
							GameTools.ReplaceLinks(ref val);
							msg = Localization.Format("Chat To", GameChat.lastPlayerPM, val);
							for (int i = 0; i < UIChatFilterTab.list.Count; ++i)
							{
								UIChatFilterTab tab = UIChatFilterTab.list[i];
								if (tab.privateChat || tab.isActive)
								{
									tab.Add(msg, pmColor);
								}
							}
							GameChat.SendPM(GameChat.lastPlayerPM, val);
						}
						else NGUITools.PlaySound(GameAudio.instance.error);
					}
					else if (cmd == "pm" || cmd == "w" || cmd == "whisper")
					{
						// Splits at the first colon: "/pm Bob: hi" gives target "Bob" and text "
						// hi". With no colon, or nothing on one side of it, fewer than two parts
						// remain and the command is invalid.
						split = val.Split(new char[] { ':' }, 2, StringSplitOptions.RemoveEmptyEntries);

						if (split.Length == 2)
						{
							GameTools.ReplaceLinks(ref split[1]);

							// The text is run through PirateTranslator when the player's faction
							// is 0, when their pirateSpeak option is on, or when the server option
							// forces it.
							if (MyPlayer.factionID == 0 || MyPlayer.GetOption("pirateSpeak", false) || TNManager.GetServerOption<bool>("pirateSpeak"))
							{
								split[1] = PirateTranslator.Translate(split[1]);
							}

							msg = Localization.Format("Chat To", split[0], split[1]);
							for (int i = 0; i < UIChatFilterTab.list.Count; ++i)
							{
								UIChatFilterTab tab = UIChatFilterTab.list[i];
								if (tab.privateChat || tab.isActive)
								{
									tab.Add(msg, pmColor);
								}
							}
							GameChat.SendPM(split[0], split[1]);
						}
						else Error("Invalid command");
					}
					else if (cmd == "duel") MyPlayer.Duel( val, false );
					else if (cmd == "invite") Invite( val );
					else if (cmd == "observe" || cmd == "obs")
					{
						int i = -1;

						if (int.TryParse(val, out i))
						{
							MyPlayer.Observe( i );
						}
						else Error("Invalid command");
					}
					else if (cmd == "award2") MyPlayer.GiveAward(val, Item.Award2);
					else if (cmd == "award3") MyPlayer.GiveAward(val, Item.Award3);
					else if (cmd == "award4") MyPlayer.GiveAward(val, Item.Award4);
					else if (cmd == "award5") MyPlayer.GiveAward(val, Item.Award5);
					else if (cmd == "summon0") { int i = 0; int.TryParse( val, out i ); MyPlayer.SummonShip(0, i); }
					else if (cmd == "summon1") { int i = 0; int.TryParse( val, out i ); MyPlayer.SummonShip(1, i); }
					else if (cmd == "summon2") { int i = 0; int.TryParse( val, out i ); MyPlayer.SummonShip(2, i); }
					else if (cmd == "summon3") { int i = 0; int.TryParse( val, out i ); MyPlayer.SummonShip(3, i); }
					else if (cmd == "uploadSymbol")
					{
						// Only prints a hint that points to /upload with a path under Symbols/.
						var symName = "Symbols/" + val + ".png";
						AddCurrent("Use /upload " + symName + " instead", Color.yellow);
					}
					else if (TNManager.isAdmin && cmd == "upload")
					{
						// A null result means the file was not found; otherwise the byte count is
						// reported with group separators.
						var bytes = ResourceLoader.Upload(val);

						if (bytes != null)
						{
							AddCurrent("Uploaded " + val + " (" + bytes.Length.ToString("N0") + " bytes)", Color.yellow);
						}
						else AddCurrent("Unable to find " + val, Color.yellow);
					}
					else if (cmd == "uploadSteam")
					{
						AddCurrent("Uploading " + val + "...");
						// The result line is added from the callback once the upload finishes, not
						// here.
						Steam.UploadToWorkshop(val, (success, err) => {
							AddCurrent("Result: " + success + " (" + err + ")");
						});
					}
					else if (TNManager.isAdmin && cmd == "createSymbol")
					{
						// Creates a random symbol item carrying val as its info and a gold value
						// of 0, then adds it to the local player's items.
						var symbol = GameConfig.GenerateRandomSymbol();
						symbol.info = val;
						symbol.gold = 0;
						MyPlayer.AddItem(symbol);
					}
					else if (TNManager.isAdmin && cmd == "createPennant")
					{
						MyPlayer.AddItem(new PlayerItem { name = Localization.Get("Pennant"), info = val, type = "Flag", gold = 0, icon = "Item - White Flag" });
					}
					else if (TNManager.isAdmin && cmd == "allowMod")
					{
						if (GlobalManager.AllowMod(val))
						{
							AddCurrent("The mod [ " + val + " ] is now allowed on the server.", Color.yellow);
						}
						else AddCurrent("The mod [ " + val + " ] must be active in order to allow it.", Color.yellow);
					}
					else if (TNManager.isAdmin && cmd == "disallowMod")
					{
						if (GlobalManager.DisallowMod(val))
						{
							AddCurrent("The mod [ " + val + " ] is no longer allowed on the server.", Color.yellow);
						}
						else AddCurrent("The mod [ " + val + " ] is not in the allowed list.", Color.yellow);
					}
					else if (cmd == "ignore")
					{
						// The same command toggles: an already ignored name is unignored.
						if (mIgnore.Contains(val)) Unignore(val);
						else Ignore(val);
					}
					else if (TNManager.isAdmin && cmd == "summon")
					{
						TNManager.Log("[DEV] Summoning " + val + " to " + TNManager.channelID);
						TNManager.SetAdmin(GameTools.adminKey);
						GameConfig.instance.tno.Send("Summon", val, TNManager.channelID);
					}
					else if (TNManager.isAdmin && cmd == "goto")
					{
						int i = -1;

						if (int.TryParse(val, out i))
						{
							TNManager.Log("[DEV] Goto " + i);
							TNManager.SetAdmin(GameTools.adminKey);
							MyPlayer.TravelTo(i, GameZone.RegionType.World);
						}
						else Error("Invalid command");
					}
					else if (TNManager.isAdmin && cmd == "motd")
					{
						val = val.Replace("\\n", "\n");
						GameTools.ReplaceLinks(ref val);
						GlobalManager.messageOfTheDay = val;
					}
					else if (TNManager.isAdmin && cmd == "set")
					{
						// Splits at the first '=' only, so a value may itself contain '='.
						string[] keyValue = val.Split(new char[] { '=' }, 2);

						// If the split length is one, meaning no splitter, use that
						if (keyValue.Length == 1)
						{
							// Text with no '=' is read as a DataNode document. It is merged into a
							// copy of the current options, and every top-level child of that copy
							// is pushed, so unchanged options are resent too.
							var data = DataNode.Read(val, false);
							if (data != null)
							{
								var clone = TNManager.serverOptions.Clone();
								clone.Merge(data, true);
								for (int i = 0; i < clone.children.size; ++i)
								{
									TNManager.SetServerOption(clone.children[i]);
								}
								AddCurrent("Merged " + val, Color.yellow);
							}
							else AddCurrent("Unable to load " + val, Color.yellow);
						}
						else
						{
							// Backslashes become slashes, so "pvp\enabled = true" sets path
							// "pvp/enabled".
							keyValue[0] = keyValue[0].Replace("\\", "/").Trim();
							var data = new DataNode(keyValue[0], keyValue[1].Trim());
							// The text after '=' is resolved by DataNode before being stored at
							// the path in the local server options.
							data.ResolveValue();
							TNManager.serverOptions.SetHierarchy(keyValue[0].Trim(), data.value);
							AddCurrent("Set " + data.ToString().Trim(), Color.yellow);
							// Only the top-level node holding the path is sent to the server: path
							// "pvp/enabled" sends the whole child "pvp".
							data = TNManager.serverOptions.GetChild(keyValue[0].Split(new char[] { '/' }, 2)[0]);
							TNManager.SetServerOption(data);
						}
					}
					else if (TNManager.isAdmin && cmd == "get")
					{
						val = val.Replace("\\", "/");
						// Reads from the client's copy of the server options, with backslashes
						// accepted as path separators.
						var node = TNManager.client.serverOptions.GetHierarchy(val);

						if (node == null)
						{
							AddCurrent("No such option", Color.yellow);							
						}
						else
						{
							var lines = node.ToString().Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
							
							foreach (var line in lines)
							{
								// Skip nested values of the option
								if (line.StartsWith("\t\t")) continue;
								AddCurrent(line.Replace("\t", "    "), Color.yellow);
							}
						}
					}
					else if (TNManager.isAdmin && cmd == "remove")
					{
						TNManager.RemoveServerOption(val);
					}
					else if (TNManager.isAdmin && cmd == "deleteRegion")
					{
						TNManager.Log("[DEV] Delete " + val);
						TNManager.SetAdmin(GameTools.adminKey);
						int i = 0;
						// The region is deleted only when val parses as a channel number;
						// otherwise a debug line is logged.
						if (int.TryParse(val, out i))
						{
							AddCurrent("Deleting region [ " + i + " ]", Color.yellow);
							TNManager.DeleteChannel(i, true);
						}
						else Debug.Log("Not recognized");
					}
					else if (cmd != "global" && cmd != "g" && cmd != "gt" && cmd != "team" && cmd != "at")
					{
						bool handled = false;
						if (onCommand != null) onCommand(msg, ref handled);
						if (!handled) Error("Invalid command");
					}
				}
				else if (msg == "help")
				{
					// Prints a clickable help link and also opens the same help page.
					AddCurrent("Windward Help is [u][url=https://docs.example/help/edit]available here[/url][/u].", Color.yellow);
					Steam.OpenURL("https://docs.example/help/edit?usp=sharing");
				}
				else if (msg == "observe" || msg == "obs") MyPlayer.isObserver = !MyPlayer.isObserver;
				else if (msg == "who") UIGameWindow.ShowWho(TNManager.channelID);
				else if (TNManager.isAdmin && msg == "log")
				{
					TNManager.BeginSend(Packet.RequestLogPlayers);
					TNManager.EndSend();
				}
				else if (msg == "info")
				{
					// Shows the local player's Steam account and profile link when the player
					// object exists, then the recorded contribution, kills, deaths, quests and
					// trades.
					var gp = GamePlayer.me;
					if (gp != null) AddCurrent(gp.steamUser + ", " + GameTools.GetLinkToSteamProfile(gp.steamID), Color.yellow);
					AddCurrent("Contribution: " + MyPlayer.recordedContribution.ToString("N0")
						+ ", kills: " + MyPlayer.recordedKills.ToString("N0")
						+ ", deaths: " + MyPlayer.recordedDeaths.ToString("N0")
						+ ", quests: " + MyPlayer.recordedQuests.ToString("N0")
						+ ", trades: " + MyPlayer.recordedTrades.ToString("N0"), Color.yellow);
				}
				else if (msg == "admin") TNManager.SetAdmin(GameTools.adminKey);
				else if (msg == "award2") MyPlayer.GiveAward(Item.Award2);
				else if (msg == "award3") MyPlayer.GiveAward(Item.Award3);
				else if (msg == "award4") MyPlayer.GiveAward(Item.Award4);
				else if (msg == "award5") MyPlayer.GiveAward(Item.Award5);
				else if (msg == "pirateSpeak") MyPlayer.SetOption("pirateSpeak", !MyPlayer.GetOption("pirateSpeak", false));
				else if (msg == "resetChat") Resize(500, 212);
				else if (msg == "fps")
				{
					// Toggles a ShowFPS component on the GlobalManager object: it is added when
					// absent and destroyed when present.
					GlobalManager gm = GlobalManager.instance;

					if (gm != null)
					{
						ShowFPS sfps = gm.GetComponent<ShowFPS>();
						if (sfps == null) gm.gameObject.AddComponent<ShowFPS>();
						else Destroy(sfps);
					}
				}
				else if ( msg == "noui"){
					// Deselects the input before toggling the UI so the field does not stay
					// focused.
					UIInput.current.isSelected = false;
					UIScreenshotTools.ToggleUI();}
				else if (TNManager.isAdmin && msg == "safe")
				{
					GameZone.isSafe = !GameZone.isSafe;
					AddCurrent("Safe: " + GameZone.isSafe.ToString(), Color.yellow);
				}
				else if (msg == "get")
				{
					// Lists each top-level option from the client's copy as "[name] = [ value ]".
					var serverOptions = TNManager.client.serverOptions;

					if (serverOptions != null)
					{
						for (int i = 0; i < serverOptions.children.size; ++i)
						{
							var node = serverOptions.children[i];
							AddCurrent("[" + node.name + "] = [ " + node.value + " ]", Color.yellow);
						}
					}
				}
				else if (TNManager.isAdmin && msg == "reloadServerData")
				{
					TNManager.BeginSend(Packet.RequestReloadServerConfig);
					TNManager.EndSend();
				}
				else if (msg == "rep" || msg == "reputation")
				{
					// Each faction's index i is used for both its text color and the reputation
					// lookup.
					var section = GameConfig.factions;

					for (int i = 0; i < section.children.size; ++i)
					{
						var child = section.children[i];
						AddCurrent(NGUIText.EncodeColor(Localization.Get(child.name), GameConfig.GetFactionTextColor(i)) +
							": " + MyPlayer.GetReputation(i).ToString("N0"), localColor);
					}
				}
				else if (TNManager.isAdmin && msg == "juggernaut")
				{
					// The Juggernaut object is created only when switching on and none exists yet.
					// The static flag is then flipped, so the same command turns the mode off. The
					// ctf branch below works the same way.
					if (!Juggernaut.isActive && FindObjectOfType<Juggernaut>() == null)
					{
						GameObject go = new GameObject("Juggernaut");
						NGUITools.AddMissingComponent<Juggernaut>(go);
					}
					Juggernaut.isActive = !Juggernaut.isActive;
				}
				else if (TNManager.isAdmin && msg == "ctf")
				{
					if (!CTF.isActive && FindObjectOfType<CTF>() == null)
					{
						GameObject go = new GameObject("CTF");
						NGUITools.AddMissingComponent<CTF>(go);
					}
					CTF.isActive = !CTF.isActive;
				}
				else if (TNManager.isAdmin && !TNServerInstance.isActive && msg == "grow")
				{
					// Runs only when no local server instance is active; the town nearest the
					// camera target grows by 10.
					if (ShipCameraTarget.target != null)
					{
						var town = GameTown.FindClosest(ShipCameraTarget.target.position, 0f);
						if (town != null) town.Grow(10);
					}
				}
				else if (TNManager.isAdmin && msg == "scaleStats")
				{
					GameConfig.forceScaleStats = !GameConfig.forceScaleStats;
				}
				else if (TNManager.isAdmin && !TNServerInstance.isActive && msg == "takeover")
				{
					if (ShipCameraTarget.target != null)
					{
						// The nearest town switches to the camera target's faction, then the
						// channel info is refreshed.
						var town = GameTown.FindClosest(ShipCameraTarget.target.position, 0f);
						if (town != null)
						{
							town.ChangeFaction(ShipCameraTarget.target.factionID);
							GameZone.UpdateChannelInfo();
						}
					}
				}
				else if (TNManager.isAdmin && !TNServerInstance.isActive && msg == "globalTakeover")
				{
					// Every town and building, and every ship not owned by a player, switches to
					// the local player's active faction. Channel info is refreshed once at the
					// end.
					int fac = MyPlayer.activeFaction;

					for (int i = 0; i < GameTown.list.size; ++i)
						GameTown.list[i].ChangeFaction(fac);

					for (int i = 0; i < GameBuilding.list.size; ++i)
						GameBuilding.list[i].ChangeFaction(fac);

					for (int i = 0; i < GameShip.list.size; ++i)
					{
						if (GameShip.list[i].player == null)
							GameShip.list[i].ChangeFaction(fac);
					}

					GameZone.UpdateChannelInfo();
				}
				else if (msg == "3rdPerson")
				{
					if (GameCamera.instance)
					{
						if (GameCamera.isDefault)
							GameCamera.instance.Make3rdPerson();
						else GameCamera.instance.Restore();
					}
				}
				else if (msg == "open")
				{
					// Only the owner of the zone object, or the host when there is no zone, may
					// flip the shared "open" flag that OnPM checks for join requests. Others are
					// told who the host is.
					if (GameZone.instance != null ? GameZone.instance.tno.isMine : TNManager.isHosting)
					{
						bool open = !GameZone.Get<bool>("open");
						GameZone.Set("open", open);
						AddCurrent(Localization.Get(open ? "Open inst" : "Closed inst"), Color.yellow);
					}
					else AddCurrent(Localization.Format("X is host", TNManager.GetPlayer(TNManager.hostID).name), Color.yellow);
				}
				else if (msg == "die")
				{
					// Deactivates a ship that is not in combat: the player's own ship first, then,
					// for admins, the current ship or the camera target.
					if (MyPlayer.ownedShip != null)
					{
						if (!MyPlayer.ownedShip.isInCombat) MyPlayer.ownedShip.isActive = false;
					}
					else if (TNManager.isAdmin && MyPlayer.ship != null)
					{
						if (!MyPlayer.ship.isInCombat) MyPlayer.ship.isActive = false;
					}
					else if (TNManager.isAdmin && ShipCameraTarget.target != null)
					{
						if (!ShipCameraTarget.target.isInCombat) ShipCameraTarget.target.isActive = false;
					}
				}
				else if (msg == "anon" || msg == "anonymous")
				{
					// Flips the anonymous flag and reports the new state.
					bool val = !MyPlayer.isAnonymous;
					MyPlayer.isAnonymous = val;
					AddCurrent("Anonymous: " + (val ? "ON" : "OFF"), globalColor);
				}
				else if (msg != "global ")
				{
					bool handled = false;
					if (onCommand != null) onCommand(msg, ref handled);
					if (!handled) Error("Invalid command");
				}
			}
			else
			{
				// Plain text clears the remembered prefix and is sent as local chat.
				mLastPrefix = string.Empty;
				GameChat.SendLocal(msg, false);
			}
			// The field is cleared only when something was submitted, but it is deselected in
			// every case.
			UIInput.current.value = string.Empty;
		}
		UIInput.current.isSelected = false;
	}

	/// <summary>
	/// Show the specified message.
	/// </summary>

	void OnGlobal (string playerName, int playerID, int factionID, string text)
	{
		// The ignore check and the clickable name both use the symbol-stripped form of the name.
		playerName = NGUIText.StripSymbols(playerName);
		if (IsIgnoring(playerName)) return;
		// Replaces one swear word, in lowercase and capitalised forms, with a milder word; other
		// casings pass through unchanged.
		text = text.Replace("fuck", "fudge");
		text = text.Replace("Fuck", "Fudge");
		Show();

		var color = (factionID != 0) ? GameConfig.GetFactionTextColor(factionID) : Color.gray;
		// Produces "[Global][Name]: text". The name is colored by faction (gray for faction 0) and
		// wrapped in a "p:" url tag that OnClickLabel turns into PM actions.
		text = "[" + Localization.Get("Global") + "][[c][" + NGUIText.EncodeColor(color) + "][url=p:" + playerName + "]" + playerName + "[/url][-][/c]]: " + text;

		for (int i = 0; i < UIChatFilterTab.list.Count; ++i)
		{
			UIChatFilterTab tab = UIChatFilterTab.list[i];
			if (tab.globalChat)
			{
				tab.Add(text, globalColor);
			}
		}
	}

    /// <summary>
    /// Show the chat panel.
    /// </summary>

    public static void Show()
    {
        // Acts only while the window is inactive. It activates the window and binds each tab's
        // text list click to OnClickLabel, which makes links in chat lines clickable.
        if (instance != null && instance.window != null && !instance.window.gameObject.activeSelf)
        {
            instance.window.gameObject.SetActive(true);

            for (int i = 0; i < UIChatFilterTab.list.Count; ++i)
            {
                UIChatFilterTab tab = UIChatFilterTab.list[i];
                UIEventListener.Get(tab.textList.gameObject).onClick = instance.OnClickLabel;
            }
        }
    }

	/// <summary>
	/// Append a server notification.
	/// </summary>

	void OnNotification (string playerName, int playerID, int factionID, string text)
	{
		// Notifications skip the ignore check and go only to the active tabs.
		Show();
		AddCurrent(text, Color.yellow);
	}

	/// <summary>
	/// Show the specified message.
	/// </summary>

	void OnLocal (string playerName, int playerID, int factionID, string text)
	{
		playerName = NGUIText.StripSymbols(playerName);
		if (IsIgnoring(playerName)) return;
		text = text.Replace("fuck", "fudge");
		text = text.Replace("Fuck", "Fudge");

		// The panel opens only when TNManager.players has entries. An empty playerName marks a
		// line that is added without a name prefix.
		if (TNManager.players.size > 0) Show();
		
		if (string.IsNullOrEmpty(playerName))
		{
			for (int i = 0; i < UIChatFilterTab.list.Count; ++i)
			{
				UIChatFilterTab tab = UIChatFilterTab.list[i];
				if (tab.localChat)
				{
					tab.Add(text, localColor);
				}
			}
		}
		else
		{
			var color = (factionID != 0) ? GameConfig.GetFactionTextColor(factionID) : Color.gray;
			text = "[" + "[c][" + NGUIText.EncodeColor(color) + "][url=p:" + playerName + "]" + playerName + "[/url][-][/c]]: " + text;

			for (int i = 0; i < UIChatFilterTab.list.Count; ++i)
			{
				UIChatFilterTab tab = UIChatFilterTab.list[i];
				if (tab.localChat)
				{
					tab.Add(text, localColor);
				}
			}
		}
	}

	/// <summary>
	/// Show the specified message.
	/// </summary>

	void OnTeam (string playerName, int playerID, int factionID, string text)
	{
		playerName = NGUIText.StripSymbols(playerName);
		if (IsIgnoring(playerName)) return;
		Show();
		// Team lines play the message sound and reach only tabs with teamChat set; OnGTeam below
		// differs only in its label.
		NGUITools.PlaySound(messageSound);

		var color = (factionID != 0) ? GameConfig.GetFactionTextColor(factionID) : Color.gray;
		text = "[" + Localization.Get("Team") + "][[c][" + NGUIText.EncodeColor(color) + "][url=p:" + playerName + "]" + playerName + "[/url][-][/c]]: " + text;

		for (int i = 0; i < UIChatFilterTab.list.Count; ++i)
		{
			UIChatFilterTab tab = UIChatFilterTab.list[i];
			if (tab.teamChat)
			{
				tab.Add(text, globalColor);
			}
		}
	}

	/// <summary>
	/// Show the specified message.
	/// </summary>

	void OnGTeam (string playerName, int playerID, int factionID, string text)
	{
		playerName = NGUIText.StripSymbols(playerName);
		if (IsIgnoring(playerName)) return;
		Show();
		NGUITools.PlaySound(messageSound);

		var color = (factionID != 0) ? GameConfig.GetFactionTextColor(factionID) : Color.gray;
		text = "[" + Localization.Get("GTeam") + "][[c][" + NGUIText.EncodeColor(color) + "][url=p:" + playerName + "]" + playerName + "[/url][-][/c]]: " + text;

		for (int i = 0; i < UIChatFilterTab.list.Count; ++i)
		{
			UIChatFilterTab tab = UIChatFilterTab.list[i];
			if (tab.teamChat)
			{
				tab.Add(text, globalColor);
			}
		}
	}

	/// <summary>
	/// Admin-only public message.
	/// </summary>

	void OnAnnounce (string playerName, int playerID, int factionID, string text)
	{
		// Admin announcements skip the ignore check and reach every tab whatever its filters.
		playerName = NGUIText.StripSymbols(playerName);
		Show();
		NGUITools.PlaySound(messageSound);
		var color = Color.Lerp(Color.white, Color.white, 0.35f);
		var admin = Localization.Get("Admin");

		text = "[" + admin + "][[c][" + NGUIText.EncodeColor(Color.white) + "][url=p:" + playerName + "]" + playerName + "[/url][-][/c]]: " + text;

		for (int i = 0; i < UIChatFilterTab.list.Count; ++i)
		{
			UIChatFilterTab tab = UIChatFilterTab.list[i];
			tab.Add(text, color);
		}
	}

	/// <summary>
	/// Admin-only private message.
	/// </summary>

	void OnAdminTalk (string playerName, int playerID, int factionID, string text)
	{
		// Private admin lines also reach every tab, but with no channel label before the name.
		playerName = NGUIText.StripSymbols(playerName);
		Show();
		NGUITools.PlaySound(messageSound);
		var color = Color.Lerp(Color.white, Color.white, 0.25f);

		text = "[[c][" + NGUIText.EncodeColor(Color.white) + "][url=p:" + playerName + "]" + playerName + "[/url][-][/c]]: " + text;

		for (int i = 0; i < UIChatFilterTab.list.Count; ++i)
		{
			UIChatFilterTab tab = UIChatFilterTab.list[i];
			tab.Add(text, color);
		}
	}

	/// <summary>
	/// Show the specified message.
	/// </summary>

	void OnPM (string playerName, int playerID, int factionID, string text)
	{
		playerName = NGUIText.StripSymbols(playerName);
		if (IsIgnoring(playerName)) return;
		Show();

		// A PM whose text is exactly "join" is a join request and is answered automatically. The
		// cap is the larger of 15 and terrainSize*15/256 non-observers with integer division: 512
		// gives 30, while 128 gives 7 and so 15. A closed instance, a full one, or a requester in
		// faction 0 gets a refusal; otherwise they are invited.
		if (text == "join")
		{
			if (!GameZone.Get<bool>("open"))
			{
				GameChat.SendPM(playerName, Localization.Get("Closed inst"));
			}
			else if(GamePlayer.CountNonObservers() >= Mathf.Max(15, ZoneCreator.terrainSize * 15 / 256))
			{
				GameChat.SendPM(playerName, Localization.Get("Instance full"));
			}
			else if (factionID == 0)
			{
				GameChat.SendPM(playerName, Localization.Get("FT pirate"));
			}
			else Invite(playerName);
		}
		else
		{
			NGUITools.PlaySound(messageSound);

			// Ordinary PMs play the sound and are shown only in private-chat tabs.
			var color = (factionID != 0) ? GameConfig.GetFactionTextColor(factionID) : Color.gray;
			text = "[" + Localization.Get("Private") 
						+ "][[c][" + NGUIText.EncodeColor(color) + "][url=p:" + playerName + "]" + playerName + "[/url][-][/c]]: " 
						+ text;

			for (int i = 0; i < UIChatFilterTab.list.Count; ++i)
			{
				UIChatFilterTab tab = UIChatFilterTab.list[i];
				if (tab.privateChat)
				{
					tab.Add(text, pmColor);
				}
			}
		}
	}

	/// <summary>
	/// Display the error in the chat panel.
	/// </summary>
	
	void Error (string msg)
	{
		// msg is a localization key; the localized text is displayed as an error.
		OnError(Localization.Get(msg));
	}

	/// <summary>
	/// Error messages are shown in orange.
	/// </summary>

	void OnError (string msg)
	{
		// Errors always go to the active tabs; for admins they also go to tabs that show misc
		// info.
		var orange = new Color(1f, 0.65f, 0f);
		AddCurrent(msg, orange);

		if (TNManager.isAdmin)
		{
			for (int i = 0; i < UIChatFilterTab.list.Count; ++i)
			{
				UIChatFilterTab tab = UIChatFilterTab.list[i];
				if (tab.miscInfo)
				{
					tab.Add(msg, orange);
				}
			}
		}
	}

	/// <summary>
	/// Clicking on a player's name turns chat on and prefills it with a PM.
	/// </summary>

	void OnClickLabel (GameObject go)
	{
		UILabel lbl = go.GetComponent<UILabel>();
		if (lbl != null)
		{
			string url = lbl.GetUrlAtPosition(UICamera.lastWorldPosition);
			// Links are either "http..." addresses, opened externally, or a one-letter type, a
			// colon and a payload, such as "p:Bob" or "j:12,3,1". Anything shorter than three
			// characters, or without ':' second, is ignored.
			if (url == null || url.Length < 3) return;

#region Handling urls

			if (url.StartsWith("http"))
			{
				Steam.OpenURL(url);
				return;
			}

			if (url[1] != ':') return;
			char urlType = url[0];
			url = url.Substring(2);

			// In NGUI, touch ID -2 is the right mouse button. Other clicks act directly, while a
			// right click on a name opens a popup.
			if (UICamera.currentTouchID != -2)
			{
				if (urlType == 'p') //Private message
				{
					// The flag stops OnSelectInput from replacing the prefilled PM text with the
					// remembered prefix.
					mSkipPrefix = true;
					input.isSelected = true;
					input.value = "/pm " + url + ": ";
				}
				// Join channel
				else if (urlType == 'j') // Join channel
				{
					// Players in faction 0 cannot follow join links; they get a status message and
					// the error sound.
					if (MyPlayer.factionID == 0)
					{
						UIStatusBar.ShowLocalized("FT pirate");
						NGUITools.PlaySound(GameAudio.instance.error);
					}
					else
					{
						var split = url.Split(new char[] { ',' });

						if(split.Length < 3)
						{
							return;
						}

						int channelId, level, type;

						// All three fields (channel, level and region type) must parse as
						// integers. Heroic regions need 25 talent points and Raid regions 65;
						// otherwise a message names the requirement.
						if (int.TryParse(split[0], out channelId) && int.TryParse(split[1], out level) && int.TryParse(split[2], out type))
						{									
							var rt = (GameZone.RegionType)type;
							var tp = MyPlayer.talentPoints;
							if (rt == GameZone.RegionType.Heroic && tp < 25)
							{
								AddCurrent(Localization.Format("Requires TP Action", 25), Color.yellow);
							}
							else if (rt == GameZone.RegionType.Raid && tp < 65)
							{
								AddCurrent(Localization.Format("Requires TP Action", 65), Color.yellow);
							}
							else
							{
								// Stores the invited level in GameZone.initialLevel and leaves
								// observer mode before traveling.
								GameZone.initialLevel = level;
								MyPlayer.isObserver = false;
								MyPlayer.TravelTo(channelId, (GameZone.RegionType)type);
							}
						}
					}
				}
			}
			else if (urlType == 'p') //Private message
			{
				// No popup opens for the player's own name. Invite is offered only outside World
				// regions and when not observing.
				var pop = UIGameWindow.popupList;

				if (pop != null && TNManager.playerName != url)
				{
					pop.Clear();
					pop.AddItem(Localization.Get("PM"), "PM");

					if (IsIgnoring(url))
					{
						pop.AddItem(Localization.Get("Un-ignore"), "Un-ignore");
					}
					else
					{
						pop.AddItem(Localization.Get("Ignore"), "Ignore");
					}

					if (GameZone.regionType != GameZone.RegionType.World && !MyPlayer.isObserver)
					{
						pop.AddItem(Localization.Get("Invite"), "Invite");
					}

					// EventDelegate.Set replaces earlier handlers, so only this name's actions
					// run; the clicked name reaches them through the captured url. Selection is
					// cleared after any choice.
					EventDelegate.Set(pop.onChange, delegate () {
						string d = UIPopupList.current.data as string;
						if (d == "PM") PM(url);
						else if (d == "Invite") Invite(url);
						else if (d == "Ignore") Ignore(url);
						else if (d == "Un-ignore") Unignore(url);
						UICamera.selectedObject = null;
					});

					pop.Show();
				}
			}

#endregion

		}
	}

	/// <summary>
	/// Start typing a PM to the specified player.
	/// </summary>

	static public void PM (string name, string extra = "")
	{
		// Does nothing while no panel is enabled.
		if (instance != null)
		{
			instance.mSkipPrefix = true;
			instance.input.isSelected = true;
			// Removes "[i]" tags from the name, then places the cursor text after "/pm Name: "
			// with any extra text appended.
			instance.input.value = "/pm " + name.Replace("[i]", string.Empty) + ": " + extra;
		}
	}

	/// <summary>
	/// Invite the specified player to the current private channel.
	/// </summary>

	static public void Invite (string targetPlayerName)
	{
		// Shows the failure reason returned by InviteSilent, if there is one.
		string msg = InviteSilent(targetPlayerName);
		if (!string.IsNullOrEmpty(msg)) AddCurrent(Localization.Get(msg), Color.yellow);
	}

	/// <summary>
	/// Invite the specified player to the current private channel.
	/// </summary>

	static public string InviteSilent (string targetPlayerName, bool observerCheck = true)
	{
		// Returns a localization key on failure and null on success. Invites are impossible in
		// World regions and from a full zone. Passing false for observerCheck lets an observer
		// invite.
		if (GameZone.regionType != GameZone.RegionType.World)
		{
			if (!GameZone.canInvite) return "Instance full";
			if (observerCheck && MyPlayer.isObserver) return "Not as observer";
			Invite(targetPlayerName, TNManager.channelID, GameZone.challengeLevel, GameZone.regionType);
			return null;
		}
		return "Invite Error";
	}

	/// <summary>
	/// Invite the specified player to the specified channel.
	/// </summary>
	static public void Invite (string targetPlayerName, int channelID, int level, GameZone.RegionType type)
	{
		// The shown range is the TP level times three, so level 5 reads "(TP) 15"; Questing is
		// labelled "Questing / Trading". The link carries channel, level and GameZone.regionType
		// as an int, which OnClickLabel on the receiving side parses back.
		AddCurrent(Localization.Format("Invited X", targetPlayerName), Color.yellow);
		var range = Localization.Get(type == GameZone.RegionType.Questing ? "Questing / Trading" : type.ToString());
		string msg = Localization.Format("Invite Msg", TNManager.playerName, "(TP) " + level*3 + " " + range);
		msg = msg + " [url=j:" + channelID + "," + level + "," + (int)GameZone.regionType + "][u]" + Localization.Format("Invite Msg2") + "[/u][/url]";
		GameChat.SendPM(targetPlayerName, msg);
	}

	/// <summary>
	/// Ignore the specified player.
	/// </summary>

	static public void Ignore (string s)
	{
		// A name already in the list is skipped. A new one is announced in every tab and the whole
		// list is rewritten to the config file.
		if (instance != null && !instance.mIgnore.Contains(s))
		{
			instance.mIgnore.Add(s);
			s = Localization.Format("Ignore X", s);

			for (int i = 0; i < UIChatFilterTab.list.Count; ++i)
			{
				UIChatFilterTab tab = UIChatFilterTab.list[i];
				tab.Add(s, Color.yellow);
			}
			Tools.SaveList("ClientConfig/ignore.txt", instance.mIgnore);
		}
	}

	/// <summary>
	/// Unignore the specified player.
	/// </summary>

	static public void Unignore (string s)
	{
		// Only a listed name is removed, announced and saved.
		if (instance != null && instance.mIgnore.Contains(s))
		{
			instance.mIgnore.Remove(s);
			s = Localization.Format("Unignore X", s);

			for (int i = 0; i < UIChatFilterTab.list.Count; ++i)
			{
				UIChatFilterTab tab = UIChatFilterTab.list[i];
				tab.Add(s, Color.yellow);
			}
			Tools.SaveList("ClientConfig/ignore.txt", instance.mIgnore);
		}
	}

	/// <summary>
	/// Check if we are ignoring the player.
	/// </summary>

	static public bool IsIgnoring (string s)
	{
		// A server "Mute" option whose child named after the player is true mutes that player, but
		// never the local player. The local ignore list is checked only while a panel instance
		// exists.
		if (TNManager.playerName != s)
		{
			DataNode mute = TNManager.GetServerOption("Mute");

			if (mute != null && mute.GetChild<bool>(s))
			{
				return true;
			}
		}

		if (instance == null) return false;
		if (instance.mIgnore.Contains(s)) return true;
		return false;
	}

	/// <summary>
	/// Add a new chat item.
	/// </summary>

	static public void AddCurrent (string text)
	{
		// Uses a fixed gray and adds only to the currently active tabs.
		for (int i = 0; i < UIChatFilterTab.list.Count; ++i)
		{
			UIChatFilterTab tab = UIChatFilterTab.list[i];
			if (tab.isActive)
			{
				tab.Add(text, new Color(0.7f, 0.7f, 0.7f));
			}
		}
	}

	/// <summary>
	/// Add a new chat item.
	/// </summary>

	static public void AddCurrent (string text, Color c)
	{
		for (int i = 0; i < UIChatFilterTab.list.Count; ++i)
		{
			UIChatFilterTab tab = UIChatFilterTab.list[i];
			if (tab.isActive)
			{
				tab.Add(text, c);
			}
		}
	}

	/// <summary>
	/// Add a new misc info item.
	/// </summary>

	static public void AddMisc (string text, Color c)
	{
		// Reaches only tabs flagged for misc info, such as join and leave notices.
		for (int i = 0; i < UIChatFilterTab.list.Count; ++i)
		{
			UIChatFilterTab tab = UIChatFilterTab.list[i];
			if (tab.miscInfo)
			{
				tab.Add(text, c);
			}
		}
	}

	/// <summary>
	/// Toggle chat visibility when "Enter" is pressed.
	/// </summary>

	void Update ()
	{
		// Hotkeys work only while no input field has focus, and only when the player has not bound
		// the key to something else.
		if (!UICamera.inputHasFocus)
		{
			// "/" key
			if (UICamera.GetKeyDown(KeyCode.Slash) && !MyPlayer.HasBoundKey(KeyCode.Slash))
			{
				if (input != null && !input.gameObject.activeInHierarchy) Show();

				// Opens the panel if needed and fills the field with "/" through a very short
				// Invoke rather than directly.
				Invoke("AddSlashToChat", 0.001f);
			}
			// "R" key
			else if (UICamera.GetKeyUp(KeyCode.R) && !MyPlayer.HasBoundKey(KeyCode.R))
			{
				if (input != null && !input.gameObject.activeInHierarchy) Show();

				// R opens a PM to the last PM partner; the flag keeps that text from being
				// replaced on selection.
				mSkipPrefix = true;
				input.isSelected = true;
				input.value = "/pm " + GameChat.lastPlayerPM + ": ";
			}
			// "Enter" key
			else if (UICamera.GetKeyDown(KeyCode.Return))
			{
				if (input != null && !input.gameObject.activeInHierarchy) Show();
			}
		}
	}

	/// <summary>
	/// Add a slash to the front of the chat to indicate that some command is expected.
	/// </summary>

	void AddSlashToChat ()
	{
		// The flag keeps OnSelectInput from replacing the "/" with the remembered prefix.
		mSkipPrefix = true;
		input.isSelected = true;
		input.value = "/";
	}


	/// <summary>
	/// Show the chat window when a player joins the game.
	/// </summary>

	void OnNetworkPlayerJoin (TNet.Player p)
	{
		// The panel is shown even for anonymous players. A notice is added for others unless
		// "join" is in the ignore list, and it says whether they joined as an observer.
		Show();

		if (!p.dataNode.GetChild<bool>("anon"))
		{
			if (mIgnore.Contains("join")) return;
			string msg = p.dataNode.GetChild<bool>("observer") ? "Observer join" : "Player join";
			AddMisc(Localization.Format(msg, p.name), globalColor);
		}
	}

	void OnNetworkPlayerLeave(TNet.Player p)
	{
		// Mirrors the join notice, but leaves the panel as it is.
		if (!p.dataNode.GetChild<bool>("anon"))
		{
			if (mIgnore.Contains("join")) return;
			string msg = p.dataNode.GetChild<bool>("observer") ? "Observer leave" : "Player leave";
			AddMisc(Localization.Format(msg, p.name), globalColor);
		}
	}

	/// <summary>
	/// Toggle chat visibility when "Enter" is pressed.
	/// </summary>

	public void ToggleVisibility ()
	{
		// An inactive window is first shown. After that the window alpha toggles between 0 and 1,
		// and any alpha other than 1 becomes 1.
		if (instance != null && instance.window != null && !instance.window.gameObject.activeSelf)
		{
			Show();
		}
		else window.alpha = (window.alpha == 1f) ? 0f : 1f;
	}

	/// <summary>
	/// Save chat window size in player prefs on window resize.
	/// </summary>

	public static void Resize(int width, int height)
	{
		// Saves first and then reads the same keys back, so the anchors receive the values just
		// passed in.
		PlayerPrefs.SetInt("ChatWidth", width);
		PlayerPrefs.SetInt("ChatHeight", height);
		if (instance != null && instance.window != null)
		{
			instance.window.rightAnchor.absolute = PlayerPrefs.GetInt("ChatWidth", width);
			instance.window.topAnchor.absolute = PlayerPrefs.GetInt("ChatHeight", height);
			// ResetAndUpdateAnchors applies the new offsets at once.
			instance.window.ResetAndUpdateAnchors();
		}
	}
}
