using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// The start: does the engine's part. It registers what the scenes held, loads level 0, hosts a local game
/// and runs frames, feeding device input from standard input, one line a step:
/// key NAME [seconds], click NAME, hover NAME, type TEXT, wait SECONDS, screen, quit ("NAME #N": the Nth of that name);
/// rclick NAME (right-click), set NAME = VALUE (a slider's value, or the item of a popup list),
/// chord NAME NAME... (keys held together for a frame, as Left Alt + Z);
/// point X Y (the pointer to screen coordinates), point NAME (the pointer onto the named object).
/// </summary>

static public class Program
{
	static public int Main (string[] args)
	{
		Scenes.Register();
		Application.LoadLevel(0);
		Engine.Step();
		// "lobby": also run another player's game, an open-port server that the menu's lobby lists;
		// "offline": the offline test ship instead of hosting; "menu": stay in the main menu (mods, Host,
		// join an Address, the servers) instead of hosting at once. The first other argument names the player.
		string[] words = { "menu", "lobby", "offline" };
		string playerName = "Captain";
		foreach (string a in args) if (Array.IndexOf(words, a) < 0) { playerName = a; break; }
		if (Array.IndexOf(args, "lobby") >= 0) Scenes.OpenServer();
		if (Array.IndexOf(args, "offline") >= 0) Application.LoadLevel("Test Ship");
		else if (Array.IndexOf(args, "menu") < 0) Scenes.Host(playerName);
		else Scenes.Name(playerName);

		string line;

		while (!Engine.quit && (line = Console.ReadLine()) != null)
		{
			line = line.Trim();
			if (line.Length == 0 || line.StartsWith("#")) continue;
			int space = line.IndexOf(' ');
			string cmd = (space < 0) ? line : line.Substring(0, space);
			string arg = (space < 0) ? "" : line.Substring(space + 1).Trim();

			switch (cmd)
			{
				case "key": Key(arg); break;
				case "click": Click(arg, false); break;
				case "hover": Click(arg, true); break;
				case "rclick": RightClick(arg); break;
				case "chord": Chord(arg); break;
				case "set": Set(arg); break;
				case "type":
				if (!UIInput.Type(arg)) Console.WriteLine("No input is selected");
				Engine.Step();
				break;
				case "wait": Engine.RunFor(Seconds(arg, 1f)); break;
				case "point": Point(arg); break;
				case "screen":
				foreach (string s in UILabel.GetVisibleTexts()) Console.WriteLine(s);
				foreach (HUDText h in UnityEngine.Object.FindObjectsOfType<HUDText>())
					foreach (HUDText.Entry e in h.entries) Console.WriteLine(NGUIText.StripSymbols(e.text));
				break;
				case "quit": Application.Quit(); break;
				default: Console.WriteLine("Unknown command: " + cmd); break;
			}
		}

		// As the engine does on quit: destroy every object (their OnDisable stops the worker threads), then end
		Application.Quit();
		Engine.Reset();
		Console.Out.Flush();
		Environment.Exit(0);
		return 0;
	}

	/// <summary>
	/// Hold a key for the given seconds (one frame by default), then release it.
	/// </summary>

	static void Key (string arg)
	{
		string[] parts = arg.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		KeyCode key;

		if (parts.Length == 0 || !Enum.TryParse(parts[0], true, out key))
		{
			Console.WriteLine("Unknown key: " + arg);
			return;
		}

		Engine.SetKey(key, true);
		if (parts.Length > 1) Engine.RunFor(Seconds(parts[1], 0.02f));
		else Engine.Step();
		Engine.SetKey(key, false);
		Engine.Step();
	}

	/// <summary>
	/// Click (or hover) the active object of that name, as the mouse would: not when its collider is off.
	/// "NAME #N" takes the Nth active object of that name.
	/// </summary>

	static void Click (string name, bool hover)
	{
		GameObject go = Find(name);
		Collider col = (go != null) ? go.GetComponent<Collider>() : null;

		if (go == null) Console.WriteLine("No active object named " + name);
		else if (col != null && !col.enabled) Console.WriteLine(name + " can't be clicked now");
		else if (hover) UICamera.Hover(go);
		else UICamera.Click(go);
		Engine.Step();
	}

	/// <summary>
	/// The active object of that name (or path, as GameObject.Find takes it); "NAME #N": the Nth of them.
	/// </summary>

	static public GameObject Find (string arg)
	{
		int hash = arg.LastIndexOf(" #");
		int n;
		if (hash < 0 || !int.TryParse(arg.Substring(hash + 2), out n)) return GameObject.Find(arg);
		return Engine.Find(arg.Substring(0, hash), n);
	}

	static float Seconds (string s, float def)
	{
		float f;
		return float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out f) ? f : def;
	}

	/// <summary>
	/// Move the pointer to the screen coordinates "X Y", or onto the active object of that name as the main camera sees it
	/// (not when it is off screen).
	/// </summary>

	static void Point (string arg)
	{
		string[] parts = arg.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		float x, y;

		if (parts.Length == 2 && float.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x) &&
			float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y))
		{
			Engine.mousePosition = new Vector3(x, y, 0f);
		}
		else
		{
			GameObject go = Find(arg);
			Camera cam = Camera.main;
			Vector3 p = (go != null && cam != null) ? cam.WorldToScreenPoint(go.transform.position) : Vector3.zero;

			if (go == null || cam == null) Console.WriteLine("No active object named " + arg + " in the main camera's view");
			else if (p.z < 0f || p.x < 0f || p.y < 0f || p.x > Screen.width || p.y > Screen.height) Console.WriteLine(arg + " is not on screen");
			else Engine.mousePosition = new Vector3(p.x, p.y, 0f);
		}
		Engine.Step();
	}

	/// <summary>
	/// Right-click the active object of that name, as the mouse's right button would.
	/// </summary>

	static void RightClick (string name)
	{
		GameObject go = Find(name);
		if (go == null) Console.WriteLine("No active object named " + name);
		else UICamera.Click(go, true);
		Engine.Step();
	}

	/// <summary>
	/// "NAME = VALUE": drag the named slider to the value, or choose the item of the named popup list.
	/// </summary>

	static void Set (string arg)
	{
		int eq = arg.IndexOf('=');
		GameObject go = (eq < 0) ? null : GameObject.Find(arg.Substring(0, eq).Trim());
		string val = (eq < 0) ? "" : arg.Substring(eq + 1).Trim();
		UIProgressBar bar = (go != null) ? go.GetComponent<UIProgressBar>() : null;
		UIPopupList list = (go != null) ? go.GetComponent<UIPopupList>() : null;

		if (bar != null) bar.value = Seconds(val, bar.value);
		else if (list != null && list.items.Contains(val)) list.value = val;
		else Console.WriteLine("Nothing to set: " + arg);
		Engine.Step();
	}

	/// <summary>
	/// Hold the keys together for one frame, then release them.
	/// </summary>

	static void Chord (string arg)
	{
		System.Collections.Generic.List<KeyCode> keys = new System.Collections.Generic.List<KeyCode>();

		foreach (string s in arg.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
		{
			KeyCode key;
			if (Enum.TryParse(s, true, out key)) keys.Add(key);
			else Console.WriteLine("Unknown key: " + s);
		}

		foreach (KeyCode key in keys) Engine.SetKey(key, true);
		Engine.Step();
		foreach (KeyCode key in keys) Engine.SetKey(key, false);
		Engine.Step();
	}
}
