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
	/// Boot with this machine's admin key listed on the local server (as at the start) or not listed
	/// (as a player who is no admin). The key and the spam guard's time outlive a reset, so both are set here.
	/// </summary>

	static void Boot (bool admin)
	{
		AdminKey(admin ? null : "not listed");
		typeof(GameChat).GetField("mNextMessage", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 0f);
		GameFixture.Boot();
		Assert.Equal(admin, TNManager.isAdmin);
	}

	static void AdminKey (string key)
	{
		typeof(GameTools).GetField("mAdminKey", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, key);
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
		Assert.Contains("[GTeam][[c][", Tab("Tab 1"));
		Say("t crew", KeyCode.Slash);
		Assert.EndsWith("No one here[-]", Tab("Tab 1"));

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
		try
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
		finally { AdminKey(null); }
	}
}
