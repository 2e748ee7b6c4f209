using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// Chat and social (J32-J34): typing into the chat input of the example's scenes and what lands in the tabs.
/// </summary>

public class ChatTests
{
	/// <summary>
	/// Boot as the start does, where the host is an admin, or as a player the server made no admin.
	/// </summary>

	static void Boot (bool admin)
	{
		Fresh();
		GameFixture.Boot();
		if (!admin) Static(typeof(TNManager), "mAdmin", false);
		Assert.Equal(admin, TNManager.isAdmin);
	}

	/// <summary>
	/// What outlives an engine reset: the cached admin key (made again in the new documents folder)
	/// and the spam guard's time of the last message.
	/// </summary>

	static void Fresh ()
	{
		Static(typeof(GameTools), "mAdminKey", null);
		Static(typeof(GameChat), "mNextMessage", 0f);
	}

	static void Static (Type type, string field, object val)
	{
		type.GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, val);
	}

	/// <summary>
	/// Press the key that opens the chat (Return or "/"), type the text and submit it, then wait.
	/// </summary>

	static void Say (string text, KeyCode key = KeyCode.Return, float wait = 0.6f)
	{
		Press(key);
		Engine.Step();
		Assert.True(UIInput.Type(text), "The chat input was not selected");
		Engine.RunFor(wait);
	}

	static void Press (KeyCode key)
	{
		Engine.SetKey(key, true);
		Engine.Step();
		Engine.SetKey(key, false);
		Engine.Step();
	}

	/// <summary>
	/// The text of the named tab's list.
	/// </summary>

	static string Tab (string name)
	{
		return GameObject.Find("Chat").GetComponentsInChildren<UIChatFilterTab>(true)
			.First(t => t.name == name).textList.textLabel.text;
	}

	static string Output (Action a)
	{
		TextWriter old = System.Console.Out;
		StringWriter sw = new StringWriter();
		System.Console.SetOut(sw);
		try { a(); } finally { System.Console.SetOut(old); }
		return sw.ToString();
	}

	[Fact]
	public void J32_SendLocalGlobalTeamPrivate_IntoFilteredTabs_WithLinks ()
	{
		Boot(true);

		Say("hello");
		Assert.Contains("No one here", Tab("Tab 1"));

		// Tab 2: right-click opens the filter popup; turning Global off is saved as bit 2
		UICamera.Click(GameObject.Find("Tab 2"), true);
		UIPopupList pop = UIGameWindow.popupList;
		pop.value = pop.items[pop.itemData.IndexOf("Global")];
		Assert.Equal(2, PlayerPrefs.GetInt("Tab 2"));

		Say("/g ahoy");
		Assert.Contains("[Global][[c][", Tab("Tab 1"));
		Assert.Contains("[url=p:Captain]Captain[/url]", Tab("Tab 1"));
		Assert.DoesNotContain("ahoy", Tab("Tab 2"));

		// Return re-types the last prefix
		Press(KeyCode.Return);
		Assert.Equal("/global ", UIInput.selection.value);
		UIInput.Type("again");
		Engine.RunFor(0.6f);
		Assert.Contains("]: again", Tab("Tab 1"));

		Say("gt crew", KeyCode.Slash);
		Assert.Contains("[" + Localization.Get("GTeam") + "][[c][", Tab("Tab 1"));

		Say("pm Captain: psst", KeyCode.Slash);
		Assert.Contains("To Captain:  psst", Tab("Tab 2"));
		Assert.Contains("[Private][[c][", Tab("Tab 2"));

		// Name link: clicking the list prefills a PM to the newest linked name
		UICamera.Click(GameObject.Find("Text List"));
		Assert.Equal("/pm Captain: ", UIInput.selection.value);
		UICamera.selectedObject = null;

		// Web link
		Say("help", KeyCode.Slash);
		Assert.Contains("OpenURL: https://", Output(() => UICamera.Click(GameObject.Find("Text List"))));

		// Selecting Tab 2 is saved per tab
		UICamera.Click(GameObject.Find("Tab 2"));
		Assert.Equal(1, PlayerPrefs.GetInt("Tab 2 Selected"));
		Assert.Equal(0, PlayerPrefs.GetInt("Tab 1 Selected"));
	}

	[Fact]
	public void J32_SpamGuard_QuitsANonAdmin_WhoGetsNoAdminCommands ()
	{
		Boot(false);
		Say("/safe");
		Assert.Contains("Invalid command", Tab("Tab 1"));
		Assert.False(GameZone.isSafe);

		Say("one", KeyCode.Return, 0f);
		Assert.False(Engine.quit);
		Say("two", KeyCode.Return, 0f);
		Assert.True(Engine.quit);
		Assert.False(TNManager.isConnected);
	}

	[Fact]
	public void J33_PlayerAndAdminCommands ()
	{
		Fresh();
		GameFixture.EnterZone();
		Assert.True(TNManager.isAdmin);

		// Player commands
		Say("/stats Captain");
		Assert.Contains("Hull: ", Tab("Tab 1"));
		Say("ignore Bob", KeyCode.Slash);
		Assert.True(UIGameChat.IsIgnoring("Bob"));
		Say("ignore Bob", KeyCode.Slash);
		Assert.False(UIGameChat.IsIgnoring("Bob"));
		Assert.Contains("No longer ignoring Bob", Tab("Tab 1"));
		Say("help", KeyCode.Slash);
		Assert.Contains("[url=https://", Tab("Tab 1"));
		Say("info", KeyCode.Slash);
		Assert.Contains("Contribution: 0, kills: 0", Tab("Tab 1"));
		Say("fps", KeyCode.Slash);
		Assert.NotNull(GlobalManager.instance.GetComponent<ShowFPS>());
		Say("rep", KeyCode.Slash);
		Assert.Contains("Traders' League[-]: 0", Tab("Tab 1"));
		Say("bogus", KeyCode.Slash);
		Assert.Contains("Invalid command", Tab("Tab 1"));

		// Admin commands
		Say("set pirateSpeak=true", KeyCode.Slash);
		Assert.True(TNManager.GetServerOption<bool>("pirateSpeak"));
		Say("get pirateSpeak", KeyCode.Slash);
		Assert.Contains("\n[ffeb04]pirateSpeak = \"true\"[-]", Tab("Tab 1"));
		Say("motd Fair winds\\nto all", KeyCode.Slash);
		Assert.Equal("Fair winds\nto all", GlobalManager.messageOfTheDay);
		Say("safe", KeyCode.Slash);
		Assert.True(GameZone.isSafe);
		Say("ctf", KeyCode.Slash);
		Assert.True(CTF.isActive);
		Say("kick Bob", KeyCode.Slash);
		Assert.Contains("Kicking Bob", Tab("Tab 1"));
		Say("ban Bob", KeyCode.Slash);
		Assert.Contains("Banning Bob", Tab("Tab 1"));

		// Last, as it hides the UI with the chat
		Say("noui", KeyCode.Slash);
		Assert.Null(GameObject.Find("Chat"));
	}

	[Fact]
	public void J34_WhoList_OneRowPerPlayer ()
	{
		GameFixture.EnterZone();

		Say("/who all");
		UIWhoList who = GameObject.Find("Who List").GetComponent<UIWhoList>();
		Assert.Equal(1, who.grid.transform.childCount);
		UIWhoListItem row = who.grid.GetComponentInChildren<UIWhoListItem>();
		Assert.Equal("1", row.index.text);
		Assert.Equal("Captain", row.playerName.text);

		// Another reply from the same player updates its row
		GameChat.SendWho();
		Assert.Equal(1, who.grid.transform.childCount);

		Say("who Capt", KeyCode.Slash);
		Assert.Contains("Captain (", Tab("Tab 1"));
	}
}
