using System.IO;
using System.Reflection;
using UnityEngine;
using TNet;
using Xunit;

/// <summary>
/// Session jobs J1-J11 from the start: boot, mods, hosting, joining, world options, the world map, travel,
/// spawn, save and load, quit, private instances and observing.
/// </summary>

public class SessionTests
{
	/// <summary>
	/// Click the active object of that name, as the example does, then run a frame.
	/// </summary>

	static void Click (string name)
	{
		GameObject go = GameObject.Find(name);
		Assert.True(go != null, "No active " + name);
		UICamera.Click(go);
		Engine.Step();
	}

	/// <summary>
	/// J1: level 0 reads the config and localization and shows the build.
	/// </summary>

	[Fact]
	public void BootShowsTheBuild ()
	{
		GameFixture.Reset();
		Application.LoadLevel(0);
		Engine.Step();
		Assert.Equal("v.2017-06-17.0", GameObject.Find("Version").GetComponent<UILabel>().text);
		Assert.Equal("Traders' League", Localization.Get(GameConfig.GetFaction(1).name));
	}

	/// <summary>
	/// J3: hosting alone makes this player the admin of channel 10000; a server option that refuses
	/// private profiles (the licence rules) drops the connection back to the menu.
	/// </summary>

	[Fact]
	public void HostAloneThenLicenceRuleDisconnects ()
	{
		GameFixture.Boot();
		Assert.True(TNServerInstance.isActive && TNManager.isAdmin && GameConfig.canChangeOptions);
		TNManager.SetServerOption("allowPrivate", false);
		Engine.Step();
		Assert.False(TNManager.isConnected);
		Assert.Equal("0", Application.loadedLevelName);
	}

	/// <summary>
	/// J5: the world map's controls show the saved options without changing them; an option changed there is
	/// published, and "/get" reads it back.
	/// </summary>

	[Fact]
	public void WorldOptionsArePublished ()
	{
		GameFixture.Reset();
		PlayerPrefs.SetInt("Player Ships", 0);
		PlayerPrefs.Save();
		GameFixture.Boot("Captain", true);
		Engine.Step();
		Assert.False(GameObject.Find("Player Ships").GetComponent<UIToggle>().value);
		Assert.Equal(0, PlayerPrefs.GetInt("Player Ships", 1));

		Click("Player Ships");
		Assert.True(TNManager.GetServerOption<bool>("playerShips", false));
		Press(KeyCode.Return);
		Assert.True(UIInput.Type("/get playerShips"));
		Engine.Step();
		Assert.Contains("playerShips = true", GameObject.Find("Text List").GetComponent<UITextList>().textLabel.text);
	}

	/// <summary>
	/// J6: a pirate zone can't be played; hovering a faction zone shows its info, clicking picks its faction
	/// and Play travels there.
	/// </summary>

	[Fact]
	public void WorldMapPicksZoneAndPlays ()
	{
		GameFixture.Boot();
		Click("Zone 40");
		Assert.False(GameObject.Find("Play").GetComponent<UIButton>().isEnabled);
		UICamera.Hover(GameObject.Find("Zone 63"));
		Assert.StartsWith("Region #63", GameObject.Find("Region Title").GetComponent<UILabel>().text);
		Click("Zone 63");
		Assert.Equal(1, UIZoneInfo.chosenFaction);
		Click("Play");
		Assert.True(GameFixture.RunUntil(() => GameZone.isReady && TNManager.channelID == 63, 30f));
		Assert.Equal(1, MyPlayer.factionID);
	}

	/// <summary>
	/// Press and release the key, as the player does.
	/// </summary>

	static void Press (KeyCode key)
	{
		Engine.SetKey(key, true);
		Engine.Step();
		Engine.SetKey(key, false);
		Engine.Step();
	}

	/// <summary>
	/// J6 in a zone: the fast travel window (T) refuses a pirate and a pending download, each with its message, and
	/// leaves the player's region as it was; a ship in combat can't press Play; then Play travels to a lower level
	/// zone of the faction, where the ship has its cargo slots.
	/// </summary>

	[Fact]
	public void FastTravelRefusalsThenTravel ()
	{
		GameFixture.EnterZone();
		GameShip me = MyPlayer.ownedShip;
		ZoneData target = null;
		foreach (ZoneData z in GameWorld.zones) if (!z.isBlocked && z.factions[1] > 0 && z.challengeLevel < GameZone.challengeLevel) target = z;
		UILabel status = GameObject.Find("Status Bar").GetComponent<UIStatusBar>().label;
		int region = MyPlayer.regionID;
		Press(KeyCode.T);
		me.ChangeFaction(0);
		Click("Zone " + target.id);
		Click("Play");
		Assert.Equal(Localization.Get("FT pirate"), status.text);
		Assert.Null(GameObject.Find("Fast Travel"));
		Assert.Equal(region, MyPlayer.regionID);

		me.ChangeFaction(1);
		me.isInCombat = true;
		Press(KeyCode.T);
		Assert.False(GameObject.Find("Play").GetComponent<UIButton>().isEnabled);
		Press(KeyCode.T);

		me.isInCombat = false;
		GlobalManager.instance.isDownloadingFiles = true;
		Press(KeyCode.T);
		Click("Play");
		Assert.Equal(Localization.Get("Downloading"), status.text);
		GlobalManager.instance.isDownloadingFiles = false;
		Click("Play");
		Assert.True(GameFixture.RunUntil(() => TNManager.channelID == target.id && MyPlayer.ownedShip != null, 30f));
		Assert.Equal(2, MyPlayer.cargoSlots);
	}

	/// <summary>
	/// J7 and J8: the zone is built (towns, pathfinding, loading screen gone) and the ship spawns in the
	/// faction; once sunk, a new ship respawns.
	/// </summary>

	[Fact]
	public void TravelSpawnAndRespawn ()
	{
		GameFixture.EnterZone();
		Assert.True(GameTown.list.size > 0 && Pathfinding.instance.isValid && !UILoadingScreen.isVisible);
		GameShip first = MyPlayer.ownedShip;
		Assert.Equal(1, first.factionID);
		Assert.True(GameFixture.RunUntil(() => first.canBeAttacked, 30f));
		first.AdjustHP(-2f, -2f);
		Assert.Equal(0f, first.health);
		Assert.True(GameFixture.RunUntil(() => MyPlayer.ownedShip != null && MyPlayer.ownedShip != first && MyPlayer.ownedShip.health > 0f, 30f));
	}

	/// <summary>
	/// J9 and J10: Quit in the escape menu saves the character and vault, and the server with the message of the
	/// day set in chat; on the next start that message shows in the zone's chat. A key rebound in the menu is saved
	/// when the menu closes. Loading gives the same character back, unless the file was saved on another device.
	/// </summary>

	[Fact]
	public void QuitSavesAndLoadIsBoundToDevice ()
	{
		GameFixture.EnterZone();
		MyPlayer.vault.SetChild("0", "Cannon");
		int gold = MyPlayer.GetResource("gold");
		Assert.True(gold > 0);
		Press(KeyCode.Return);
		Assert.True(UIInput.Type("/motd Fair winds"));
		Engine.Step();
		Press(KeyCode.Escape);
		Click("Quit");
		Assert.True(Engine.quit && !TNServerInstance.isActive);

		GameFixture.EnterZone(1, true);
		Assert.True(GameFixture.RunUntil(() => GameObject.Find("Text List") != null &&
			GameObject.Find("Text List").GetComponent<UITextList>().textLabel.text.Contains("Fair winds"), 2f), "No message of the day");
		for (int i = 0; i < 3 && GameObject.Find("Menu") == null; ++i) Press(KeyCode.Escape);
		UICamera.Click(GameObject.Find("Map Button"), true);
		GameObject.Find("Popup").GetComponent<UIPopupList>().value = Localization.Get("Key Binding");
		Engine.Step();
		Press(KeyCode.N);
		Engine.Step();
		Press(KeyCode.Escape);
		Assert.Null(GameObject.Find("Menu"));

		TNManager.playerData = null;
		GamePlayer.Load(null);
		Assert.Equal(gold, MyPlayer.GetResource("gold"));
		Assert.Equal("Cannon", MyPlayer.vault.GetChild<string>("0"));
		Assert.Equal("N", TNManager.playerDataNode.GetChild("Keybindings").GetChild<string>("Map"));

		string file = Tools.GetDocumentsPath("Players/Captain.player");
		DataNode node = DataNode.Read(File.ReadAllBytes(file));
		foreach (string h in new string[] { "h0", "h1", "h2" }) node.SetChild(h, 1);
		MemoryStream ms = new MemoryStream();
		node.Write(new BinaryWriter(ms));
		File.WriteAllBytes(file, ms.ToArray());
		GamePlayer.Load(null);
		Assert.Null((TNManager.playerData as DataNode).GetChild("Resources"));
	}

	/// <summary>
	/// Set a private static field of the game (state that lives once per process in the game).
	/// </summary>

	static void SetStatic (System.Type type, string field, object value)
	{
		type.GetField(field, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).SetValue(null, value);
	}

	/// <summary>
	/// J2: a mod folder under the documents path is listed as a UIModItem row; enabled there and closed with
	/// Done, it is loaded: hashed, its strings added and its config merged.
	/// </summary>

	[Fact]
	public void ModIsListedEnabledLoadedAndMerged ()
	{
		GameFixture.Reset();
		Application.LoadLevel(0);
		Engine.Step();
		string dir = Tools.GetDocumentsPath("Mods/Big Guns");
		Directory.CreateDirectory(dir);
		File.WriteAllText(dir + "/info.txt", "Version = 3\n\ttitle = \"Big Guns\"\n");
		File.WriteAllText(dir + "/Config.txt", "Config\n\tFactions\n\t\tFac1\n\t\t\taffinity = \"Combat\"\n");
		File.WriteAllText(dir + "/Localization.txt", "KEY,English\nBig Guns Info,Heavy cannons\n");
		Engine.Reset();
		Scenes.Register();
		// Once per process, the mods window shows at the first level 0: this is that first time
		SetStatic(typeof(UIModList), "mInitDone", false);
		Application.LoadLevel(0);
		Assert.True(GameFixture.RunUntil(() => GameObject.Find("Mod Menu") != null, 2f));
		Assert.Equal("Big Guns", GameObject.Find("Name").GetComponent<UILabel>().text);
		Click("Toggle");
		Click("Done");
		Assert.True(GameObject.Find("Main Menu") != null);
		Assert.Equal("Heavy cannons", Localization.Get("Big Guns Info"));
		Assert.Equal("Combat", GameConfig.GetFaction(1).GetChild<string>("affinity"));

		// Hosting requires the mod; the admin's chat command "allowMod" makes it allowed instead
		Click("Host");
		Assert.True(GameFixture.RunUntil(() => TNManager.channelID == 10000 && !TNManager.isJoiningChannel, 5f));
		Assert.Equal("Big Guns", TNManager.GetServerOption("Required Mods").children[0].GetChild<string>("name"));
		Engine.SetKey(KeyCode.Return, true);
		Engine.Step();
		Engine.SetKey(KeyCode.Return, false);
		Click("Chat Input");
		Assert.True(UIInput.Type("/allowMod Big Guns"));
		Engine.Step();
		Assert.Null(TNManager.GetServerOption("Required Mods"));
		Assert.Equal("Big Guns", TNManager.GetServerOption("Allowed Mods").children[0].GetChild<string>("name"));
	}

	/// <summary>
	/// J4: the main menu lists another player's game (the open-port server that the start runs with "lobby");
	/// an address where no server runs ends in the failure message, and clicking the listed row joins the server
	/// as the player the menu named.
	/// </summary>

	[Fact]
	public void JoinFailsElsewhereAndJoinsTheListedServer ()
	{
		GameFixture.Reset();
		Application.LoadLevel(0);
		Engine.Step();
		Scenes.Name("Anne");
		Scenes.OpenServer();
		Assert.True(GameFixture.RunUntil(() => GameObject.Find("Server") != null, 2f), "The menu does not list the server");
		Click("Address");
		UIInput.Type("nowhere.invalid");
		Engine.Step();
		Assert.Equal("Unable to connect to nowhere.invalid", GameObject.Find("Status Bar").GetComponentInChildren<UILabel>().text);
		Assert.False(TNManager.isConnected);

		Click("Server");
		Assert.True(GameFixture.RunUntil(() => Application.loadedLevelName == "2. WorldGen" && TNManager.isInChannel, 5f));
		Assert.Equal("Anne", TNManager.playerName);
	}

	/// <summary>
	/// J11: the instance dialog's Accept takes the player into a private combat instance, where the ship spawns;
	/// observing shows the observer panel, and Leave ends it.
	/// </summary>

	[Fact]
	public void PrivateInstanceAndObserver ()
	{
		GameFixture.EnterZone();
		Click("Instance");
		Click("Accept");
		Assert.True(GameFixture.RunUntil(() => TNManager.channelID > 10000 && GameZone.isReady && MyPlayer.ownedShip != null, 30f));
		Assert.Equal(GameZone.RegionType.Combat, GameZone.regionType);

		MyPlayer.isObserver = true;
		Engine.Step();
		Click("Leave");
		Assert.False(MyPlayer.isObserver);
	}

	/// <summary>
	/// J11: after five idle minutes the player is AFK; the host is never made an observer for
	/// it (SetAFK leaves that to joined players), and input ends it.
	/// </summary>

	[Fact]
	public void IdleHostGoesAFKButKeepsPlaying ()
	{
		GameFixture.EnterZone();
		GamePlayer me = GamePlayer.me;
		Assert.True(GameFixture.RunUntil(() => me.isAFK, 310f));
		Assert.False(me.IsInvoking("GoObserver") || MyPlayer.isObserver);
		Press(KeyCode.W);
		Assert.False(me.isAFK);
	}
}
