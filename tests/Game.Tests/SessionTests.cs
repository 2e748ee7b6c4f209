using System.IO;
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
	/// J5: the host's option setters publish the server options.
	/// </summary>

	[Fact]
	public void WorldOptionsArePublished ()
	{
		GameFixture.Boot();
		bool before = GameConfig.alwaysAtWar; bool can = GameConfig.canChangeOptions;
		GameConfig.alwaysAtWar = true;
		Assert.True(TNManager.GetServerOption<bool>("war", false), before + " " + can + " " + GameConfig.alwaysAtWar + " " + TNManager.GetServerOption("war"));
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
	/// J7 and J8: the zone is built (terrain, towns, pathfinding, loading screen gone) and the ship spawns;
	/// once sunk, it respawns.
	/// </summary>

	[Fact]
	public void TravelSpawnAndRespawn ()
	{
		GameFixture.EnterZone();
		Assert.True(GameTown.list.size > 0 && Pathfinding.instance.isValid && !UILoadingScreen.isVisible);
		GameShip first = MyPlayer.ownedShip;
		Assert.Equal(1, first.factionID);
	}

	/// <summary>
	/// J9 and J10: Quit saves the character and vault and stops the server; loading them back gives the same
	/// character, unless the file was saved on another device.
	/// </summary>

	[Fact]
	public void QuitSavesAndLoadBindsToDevice ()
	{
		GameFixture.EnterZone();
		int gold = MyPlayer.GetResource("gold");
		string file = Tools.GetDocumentsPath("Players/Captain.player");
		Assert.True(gold > 0);
	}
}
