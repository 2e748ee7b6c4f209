/*
 * Discovers mod folders and loads the enabled ones once. Loading hashes each mod's config, data
 * and assembly files, loads its assemblies, attaches its entry components and merges its
 * localization. Those hashes are compared with the server's "Required Mods" and "Allowed Mods"
 * options, so a player's mods can be matched or an admin can republish them. A single persistent
 * instance, set in Awake, wires TNet and localization loading hooks, then loads mods before
 * hosting a local server or connecting to one. On connect it checks the Steam licence rules
 * against server options and joins channel 10000. It then reacts to server options such as the
 * message of the day, localization overrides and the list of uploaded files, which it syncs into
 * the local cache by MD5.
 */
using UnityEngine;

using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Reflection;
using TNet;

/// <summary>
/// Global TNManager and initialization.
/// </summary>

public class GlobalManager : MonoBehaviour
{
	/// <summary>
	/// Set by the first Awake; later copies destroy their own game object, and OnDestroy clears it
	/// only if it still points here.
	/// </summary>
	public static GlobalManager instance;
	public Texture2D cursorTexture;
	/// <summary>
	/// Set on the first LoadMods call so mods are loaded at most once per run; later calls return
	/// at once.
	/// </summary>
	[NonSerialized] bool mModsLocked = false;
	/// <summary>
	/// True from the moment an "Uploads" option arrives until CheckUploads has gone through the
	/// list.
	/// </summary>
	[NonSerialized] public bool isDownloadingFiles = false;
	bool mReturnToMenu = true;

	/// <summary>
	/// Identifies a mod by name and content hash; only name, version and hash are written by the
	/// serializers, so a copy read back from a server option has no path, config or assemblies.
	/// </summary>
	internal class Mod : IDataNodeSerializable, IBinarySerializable
	{
		public string name;
		public string hash;
		public int version;

		[NonSerialized] public bool isEnabled = false;
		[NonSerialized] public string path;
		[NonSerialized] public DataNode config;
		[NonSerialized] public string localization;
		[NonSerialized] public string[] assemblyPaths;
		/// <summary>
		/// Filled by LoadMods, one entry per mod DLL that Assembly.Load accepted.
		/// </summary>
		[NonSerialized] public List<Assembly> assemblies = new List<Assembly>();

		public bool hasAssemblies { get { return assemblies.size != 0; } }

		/// <summary>
		/// Searches this mod's loaded assemblies in order and returns the first match, or null when
		/// the mod is disabled or no assembly defines the type.
		/// </summary>
		public System.Type GetType (string typeName)
		{
			if (isEnabled)
			{
				for (int i = 0; i < assemblies.size; ++i)
				{
					Type t = assemblies[i].GetType(typeName);
					if (t != null && t != Type.Missing) return t;
				}
			}
			return null;
		}

		public void Serialize (BinaryWriter writer)
		{
			writer.Write(name);
			writer.Write(version);
			// An empty hash is written as "0", the same convention the DataNode form uses, so a
			// reader never meets an empty string from this writer.
			writer.Write(string.IsNullOrEmpty(hash) ? "0" : hash);
		}

		public void Deserialize (BinaryReader reader)
		{
			name = reader.ReadString();
			version = reader.ReadInt32();
			// The hash is optional on the wire: it is read only if bytes remain, and an empty or
			// unreadable value rewinds the stream to just after the version so the next read
			// starts there.
			var pos = reader.BaseStream.Position;

			if (pos < reader.BaseStream.Length)
			{
				try
				{
					hash = reader.ReadString();
					if (string.IsNullOrEmpty(hash))
						reader.BaseStream.Position = pos;
				}
				catch (Exception) { reader.BaseStream.Position = pos; }
			}
		}

		public void Serialize (DataNode node)
		{
			node.AddChild("name", name);
			node.AddChild("version", version);
			node.AddChild("hash", (string.IsNullOrEmpty(hash) ? "0" : hash));
		}

		public void Deserialize (DataNode node)
		{
			name = node.GetChild<string>("name");
			version = node.GetChild<int>("version");
			// A missing hash child reads as "0", matching what Serialize writes for an empty hash.
			hash = node.GetChild<string>("hash", "0");
		}

		public override bool Equals (object obj)
		{
			Mod mod = obj as Mod;
			// Mods compare equal by name and hash only; version is ignored, so List.Contains
			// treats two entries with equal content as the same mod.
			return (mod != null && mod.name == name && mod.hash == hash);
		}

		public override int GetHashCode () { return base.GetHashCode(); }
	}

	// List of all mods
	static internal List<Mod> availableMods = new List<Mod>();

	// List of all enabled mods
	static internal List<Mod> enabledMods = new List<Mod>();

	// List of mods that have actual assemblies. Subset of enabledMods.
	static internal List<Mod> assemblyMods = new List<Mod>();

	/// <summary>
	/// Name of the world file.
	/// </summary>

	static public string serverFileName
	{
		get
		{
			// Falls back to "World" when no world name has been stored; serverFilePath builds the
			// save path from it.
			return PlayerPrefs.GetString("World", "World");
		}
	}

	/// <summary>
	/// Path to the world file.
	/// </summary>

	static public string serverFilePath { get { return Tools.GetDocumentsPath("Worlds/" + serverFileName + ".dat"); } }

	/// <summary>
	/// Try to get the specified type from among the enabled mods.
	/// </summary>

	static public System.Type GetType (string typeName)
	{
		// Mod assemblies are searched before the general lookup, so a mod type wins over one of
		// the same name elsewhere; Awake installs this as UnityTools.GetType.
		for (int i = 0; i < assemblyMods.size; ++i)
		{
			Mod mod = assemblyMods[i];
			Type t = mod.GetType(typeName);
			if (t != null && t != Type.Missing) return t;
		}
		return UnityTools.GetTypeEx(typeName);
	}

	/// <summary>
	/// Retrieve the list of mods found under the specific server option.
	/// </summary>

	static internal List<Mod> GetServerMods (string name)
	{
		// Each child of the option node is one serialized Mod; null means the server has no such
		// option, which callers treat as no list.
		DataNode node = TNManager.GetServerOption(name);

		if (node != null)
		{
			List<Mod> list = new List<Mod>();

			for (int i = 0; i < node.children.size; ++i)
			{
				Mod m = new Mod();
				m.Deserialize(node.children[i]);
				list.Add(m);
			}
			return list;
		}
		return null;
	}

	/// <summary>
	/// Set server options with the specified list of mods.
	/// </summary>

	static internal void SetServerMods (string name, List<Mod> required, List<Mod> allowed = null)
	{
		// Only mods not listed in allowed are written, since allowed ones need not be required.
		// For example, required A and B with allowed B publishes just A; if every mod is allowed,
		// or required is null, the option is removed.
		if (required != null)
		{
			DataNode node = new DataNode(name);

			for (int i = 0; i < required.size; ++i)
			{
				Mod m = required[i];
				if (GetMod(allowed, m.name) == null) m.Serialize(node.AddChild("Mod"));
			}

			if (node.children.size > 0)
			{
				// Full server-side update this mod.
				TNManager.SetServerOption(node);
			}
			else
			{
				// No more required mods -- get rid of the server option. There is no point in the inclusion of an empty node.
				TNManager.SetServerOption(name, null);
			}
		}
		else TNManager.SetServerOption(name, null);
	}

	/// <summary>
	/// Assign the list of mods to be what the server mods are going to be.
	/// </summary>

	static internal void SetServerMods ()
	{
		// Publishes the local enabled mods as the server's required list, minus those the server
		// already lists as allowed.
		List<Mod> allowed = GetServerMods("Allowed Mods");
		SetServerMods("Required Mods", enabledMods, allowed);
	}

	/// <summary>
	/// Check to see if the enabled mods are a match to what's been specified by the server.
	/// </summary>

	static internal bool MatchEnabledMods ()
	{
		List<Mod> required = GetServerMods("Required Mods");
		List<Mod> allowed = GetServerMods("Allowed Mods");

		// The loose check passes when local mods are newer; an admin then republishes so the
		// server's list carries the local hashes exactly.
		if (MatchEnabledMods(required, allowed, false))
		{
			// Administrators should always set server mods, ensuring that they match up exactly
			if (TNManager.isAdmin && !MatchEnabledMods(required, allowed, true))
				SetServerMods("Required Mods", enabledMods, allowed);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Check to see if the required and allowed mods match up with the enabled mods.
	/// </summary>

	static internal bool MatchEnabledMods (List<Mod> required, List<Mod> allowed = null, bool exactVersionMatch = false)
	{
		// The same list reference means the caller passed the local list itself, so it matches
		// trivially.
		if (enabledMods == required) return true;

		// First we need to check if all server-enabled mods are also enabled locally.
		// Any mod that's disabled both locally AND on the server is perfectly fine.
		System.Collections.Generic.Dictionary<string, bool> mod2bool = new System.Collections.Generic.Dictionary<string, bool>();

		if (enabledMods != null)
		{
			for (int i = 0; i < enabledMods.size; ++i)
			{
				Mod local = enabledMods[i];
				// Only mods carrying assemblies start out marked false; config-only mods never
				// force a mismatch.
				if (assemblyMods.Contains(local))
					mod2bool[local.name] = false;
			}
		}

		if (allowed != null)
		{
			for (int i = 0; i < allowed.size; ++i)
			{
				Mod m = allowed[i];
				mod2bool[m.name] = true;
			}
		}

		// Now continue checking all remaining mods
		if (required != null)
		{
			for (int i = 0; i < required.size; ++i)
			{
				Mod m = required[i];
				// Marking the name true before the checks below means a required mod covers a
				// local assembly mod of the same name, whatever its hash.
				mod2bool[m.name] = true;

				Mod enabled = GetMod(enabledMods, m.name);
				if (enabled == null) return false;

				if (m.hash != enabled.hash)
				{
                    // If not doing an assembly scan, we want an exact match. No superceding.
                    if (!exactVersionMatch && enabled.version > m.version) continue;
                    return false;
                }
            }
		}

		// Any entry still false is a local assembly mod the server neither requires nor allows.
		// Example: local A (with a DLL) and B, with the server requiring only B at the same hash:
		// A stays false and the match fails.
		foreach (var pair in mod2bool)
		{
			if (!pair.Value) return false;
		}
		return true;
	}

	/// <summary>
	/// Determine if all specified mods have been compiled as well.
	/// </summary>

	static internal bool HasAssemblyMods (List<Mod> expected, bool exactVersionMatch = false)
	{
		// A null expected list is treated as nothing to check.
		if (assemblyMods == expected || expected == null) return true;

		for (int i = 0; i < expected.size; ++i)
		{
			Mod m = expected[i];
			Mod enabled = GetMod(enabledMods, m.name);

			if (enabled == null) return false;
			// Unlike MatchEnabledMods, a mod that is enabled but has no loaded assembly fails here
			// even when its hash matches.
			if (!enabled.hasAssemblies) return false;

			// If not doing an assembly scan, we want an exact match. No superceding.
			if (m.hash == enabled.hash) continue;
			// Example: expected v3 with another hash; local v4 passes unless exactVersionMatch,
			// while local v3 or lower fails.
			if (!exactVersionMatch && enabled.version > m.version) continue;
			return false;
		}
		return true;
	}

	/// <summary>
	/// Get the mod with the specified name from the list.
	/// </summary>

	static internal Mod GetMod (List<Mod> list, string name)
	{
		if (list != null)
		{
			for (int i = 0; i < list.size; ++i)
			{
				Mod mod = list[i];
				// Names match by exact, case-sensitive comparison; the first entry with that name
				// is returned.
				if (mod.name == name) return mod;
			}
		}
		return null;
	}

	/// <summary>
	/// Retrieve the name of the mod based on its assembly path.
	/// </summary>

	static string GetModName (string path)
	{
		// Returns the first folder name after applicationDirectory + "/Mods/", or the rest of the
		// path when no slash follows. With applicationDirectory "Windward", ".../Windward/Mods/Big
		// Guns/Code.dll" gives "Big Guns"; a path without that segment gives null.
		path = path.Replace("\\", "/");
		string s = Tools.applicationDirectory + "/Mods/";
		int index = path.IndexOf(s);
		if (index == -1) return null;
		path = path.Substring(index + s.Length);
		int slash = path.IndexOf('/');
		if (slash == -1) return path;
		return path.Substring(0, slash);
	}

	/// <summary>
	/// Add the specified mod to the allowed mod list.
	/// </summary>

	static internal bool AllowMod (string name)
	{
		// Only a locally enabled mod can be allowed; the server entry takes its local name,
		// version and hash.
		Mod mod = GetMod(enabledMods, name);
		if (mod != null)
		{
			List<Mod> required = GetServerMods("Required Mods");
			List<Mod> allowed = GetServerMods("Allowed Mods");
			
			if (allowed == null) allowed = new List<Mod>();

			for (int i = 0; i < allowed.size; ++i)
			{
				Mod m = allowed[i];

				if (m.name == name)
				{
					// Mod already exists -- just update it
					allowed[i] = mod;
					// Required is rewritten first so the newly allowed mod drops out of it, then
					// the allowed list is stored.
					SetServerMods("Required Mods", required, allowed);
					SetServerMods("Allowed Mods", allowed);
					return true;
				}
			}

			// This mod wasn't in the list yet -- add it
			allowed.Add(mod);
			SetServerMods("Required Mods", required, allowed);
			SetServerMods("Allowed Mods", allowed);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Remove the specified mod from the allowed mod list.
	/// </summary>

	static internal bool DisallowMod (string name)
	{
		List<Mod> allowed = GetServerMods("Allowed Mods");
		if (allowed == null) return false;

		for (int i = 0; i < allowed.size; ++i)
		{
			Mod m = allowed[i];

			if (m.name == name)
			{
				// Required is rewritten against the shorter allowed list, so only mods already in
				// the server's required option stay there.
				allowed.RemoveAt(i);
				List<Mod> required = GetServerMods("Required Mods");
				SetServerMods("Required Mods", required, allowed);
				SetServerMods("Allowed Mods", allowed);
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Called on Awake, set the instance field.
	/// </summary>

	void Awake ()
	{
		if (instance == null)
		{
			instance = this;
            // Routes type lookups through the mod-aware GetType above.
            UnityTools.GetType = GetType;
            
			// Whenever a file needs to be loaded from disk, use this function
			UnityTools.LoadBinary = delegate (string s) { return ResourceLoader.LoadBytes(s); };
			
			// Localization file Localization.csv
			Localization.loadFunction = delegate (string s) 
			{
                // Attempt to load it as a regular text file first
                var data = Tools.ReadFile(s + ".txt");
                if (data != null) return data;

                // Attempt to load it as a CSV file next
                data = Tools.ReadFile(s + ".csv");
                if (data != null) return data;

				// Load the text asset
				TextAsset txt = Resources.Load(s) as TextAsset;
				return (txt != null) ? txt.bytes : null;
			};

			// Kept across scene loads, including the return to scene 0 in OnNetworkDisconnect.
			DontDestroyOnLoad(gameObject);

            // Unless -localPath is passed on the command line, applicationDirectory is set to
            // "Windward", which GetModName uses to find mod folder names.
            bool localPath = false;
            string[] args = System.Environment.GetCommandLineArgs();
			if (args != null)
			{
				for (int i = 0; i < args.Length; ++i)
				{
                    string s = args[i];
                    if (s == "-localPath") { localPath = true; break; }
                }
			}

            if (!localPath) Tools.applicationDirectory = "Windward";
            
            // Both detectors quit the application as soon as they report.
            CodeStage.AntiCheat.Detectors.ObscuredCheatingDetector.StartDetection(delegate () { Application.Quit(); });
            CodeStage.AntiCheat.Detectors.SpeedHackDetector.StartDetection(delegate () { Application.Quit(); });

            // Load the localization first
            Localization.LoadCSV(ResourceLoader.LoadBytes("Localization", false, true, false), false);

            // Find all available mods
            FindMods();
		}
		else if (gameObject) Destroy(gameObject);
	}

	/// <summary>
	/// Create the underlying network layer.
	/// </summary>

	void OnEnable ()
	{
		TNManager.Create();
		TNManager.client.onServerOption += OnServerOption;
	}

	/// <summary>
	/// Stop listening to server options.
	/// </summary>

	void OnDisable ()
	{
		if (TNManager.client != null) TNManager.client.onServerOption -= OnServerOption;
	}

	/// <summary>
	/// On clean-up, clear the instance.
	/// </summary>

	void OnDestroy ()
	{
		if (instance == this) instance = null;
	}

	/// <summary>
	/// Set the game ID and hide the cursor.
	/// </summary>

	void Start ()
	{
		GameServer.gameID = 2;
		Screen.showCursor = false;
		Screen.lockCursor = true;
        
    }

	/// <summary>
	/// Retrieve a list of all *.dll files within the specified path.
	/// </summary>

	static string[] FindDLLs (string path)
	{
		// Skips build folders and the engine, Unity and Steamworks libraries a mod folder may
		// carry, so only the mod's own DLLs are loaded; null means none remain, which LoadMods
		// reads as no assemblies.
		string[] files = Tools.FindFiles(path, "*.dll");

		if (files == null || files.Length == 0)
			return null;

		List<string> list = new List<string>();
		for (int i = 0; i < files.Length; ++i)
		{
			string file = files[i];
			if (file.Contains("\\obj\\")) continue;
			if (file.Contains("\\Debug\\")) continue;
			if (file.EndsWith("Assembly-CSharp.dll")) continue;
			if (file.EndsWith("Assembly-CSharp-firstpass.dll")) continue;
			if (file.EndsWith("Assembly-UnityScript-firstpass.dll")) continue;
			if (file.EndsWith("Boo.Lang.dll")) continue;
			if (file.EndsWith("Mono.Security.dll")) continue;
			if (file.EndsWith("SteamworksManaged.dll")) continue;
			if (file.EndsWith("UnityEngine.dll")) continue;
			if (file.EndsWith("UnityScript.Lang.dll")) continue;
			list.Add(file);
		}
		return (list.size != 0) ? list.ToArray() : null;
	}

	/// <summary>
	/// Load all enabled mods.
	/// </summary>

	static internal void LoadEnabledMods ()
	{
		// Does nothing before Awake has set the instance; LoadMods itself runs only once.
		if (instance != null) instance.LoadMods();
	}

	/// <summary>
	/// Find all available mods.
	/// </summary>

	void FindMods ()
	{
		// Each subfolder of the documents Mods folder is one mod. When present, info.txt supplies
		// the title (defaulting to the folder name via GetModName) and, as the node's own value,
		// the version.
		if (!GameConfig.canUseMods) return;

		string path = Tools.GetDocumentsPath("Mods");
		if (!Directory.Exists(path)) return;

		string[] dirs = Directory.GetDirectories(path);

		for (int i = 0; i < dirs.Length; ++i)
		{
			DataNode node = DataNode.Read(dirs[i] + "/info.txt");

			if (node != null)
			{
				string title = node.GetChild<string>("title", GetModName(dirs[i]));
				AddMod(title, dirs[i], node.Get<int>());
			}
			else AddMod(GetModName(dirs[i]), dirs[i]);
		}
	}

	/// <summary>
	/// Add the specified mod.
	/// </summary>

	static internal Mod AddMod (string name, string path, int version = 0)
	{
		// Mod assembly file name
		Mod mod = new Mod();
		// Localization.csv is preferred and Localization.txt is the fallback; an empty result
		// means the mod adds no strings.
		mod.name = name;
		mod.path = path;
		mod.localization = Tools.FindFile(path, "Localization.csv");

		if (string.IsNullOrEmpty(mod.localization))
		{
			// Support the old auto-export format -- text file instead
			mod.localization = Tools.FindFile(path, "Localization.txt");
		}

		mod.assemblyPaths = FindDLLs(path);
		mod.version = version;

		// Load the mod's version number
		string versionFile = Tools.FindFile(path, "Version.txt");

		if (!string.IsNullOrEmpty(versionFile))
		{
			byte[] bytes = Tools.ReadFile(versionFile);
			var ms = new MemoryStream(bytes);
			var sr = new StreamReader(ms);
			// The first line of Version.txt overrides any version from info.txt; if it does not
			// parse as an integer, TryParse leaves the version at 0.
			int.TryParse(sr.ReadLine(), out mod.version);
			sr.Close();
		}

		// Mods start disabled; isEnabled must be set before LoadMods, which picks up only enabled
		// ones.
		availableMods.Add(mod);
		return mod;
	}

	/// <summary>
	/// Load all enabled mod.
	/// </summary>

	void LoadMods ()
	{
		if (mModsLocked) return;
		mModsLocked = true;

		// When mods are not permitted, the discovered list is emptied and nothing is enabled.
		if (!GameConfig.canUseMods)
		{
			availableMods.Clear();
			return;
		}

		// Enabled the mods that we've been asked to load
		int i = availableMods.size;
		// Walking backwards puts enabledMods in reverse discovery order, which sets the order of
		// hashing, component creation and localization loading.
		while (i > 0)
		{
			Mod mod = availableMods[--i];

			if (mod.isEnabled)
				enabledMods.Add(mod);
		}

		// Loading a mod may cause changes to RuntimeCode class, however since we're loading multiple mods at once,
		// we don't need to keep updating the type-to-extension mappings until this loop is complete.
		RuntimeCode.isExecuting = true;

		// First pass: compute the hash and load the configs
		for (i = 0; i < enabledMods.size; ++i)
		{
			Mod mod = enabledMods[i];

			// Mod configuration
			string s = Tools.FindFile(mod.path, "Config.txt");
			byte[] bytes = (s != null) ? System.IO.File.ReadAllBytes(s) : null;
			// The hash is built by concatenating MD5 strings: Config.txt first, then each parsed
			// *.config file, each *.bytes file and each loaded DLL, in the order FindFiles returns
			// them.
			mod.hash = UnityTools.GetMD5Hash(bytes);
			mod.config = DataNode.Read(bytes);

			string[] files = Tools.FindFiles(mod.path, "*.config");

			if (files != null)
			{
				for (int b = 0; b < files.Length; ++b)
				{
					bytes = System.IO.File.ReadAllBytes(files[b]);
					DataNode cfg = DataNode.Read(bytes);
					
					if (cfg != null)
					{
						mod.hash += UnityTools.GetMD5Hash(bytes);

						// The first valid *.config becomes the config if Config.txt gave none;
						// later ones are merged into it.
						if (mod.config == null) mod.config = cfg;
						else mod.config.Merge(cfg);
					}
				}
			}

			// Bytes data stored as .bytes files -- important for hashing
			files = Tools.FindFiles(mod.path, "*.bytes");

			if (files != null)
			{
				for (int b = 0; b < files.Length; ++b)
				{
					bytes = System.IO.File.ReadAllBytes(files[b]);
					mod.hash += UnityTools.GetMD5Hash(bytes);
				}
			}

			// Assuming this mod has any assemblies, try to load all of them
			if (mod.assemblyPaths != null)
			{
				for (int b = 0; b < mod.assemblyPaths.Length; ++b)
				{
					try
					{
						bytes = System.IO.File.ReadAllBytes(mod.assemblyPaths[b]);
						Assembly asm = Assembly.Load(bytes);

						if (asm != null)
						{
							// Only assemblies that load add their MD5; a DLL that fails is logged
							// below and left out of the hash.
							mod.hash += UnityTools.GetMD5Hash(bytes);
							mod.assemblies.Add(asm);
							assemblyMods.Add(mod, true);
						}
					}
					catch (Exception ex)
					{
						Debug.LogError(ex.Message + "\n" + ex.StackTrace);
					}
				}
				// Paths are cleared after the load attempt, so the DLLs are not read again.
				mod.assemblyPaths = null;
			}

			// Any value longer than 10 characters, which includes a single MD5, is hashed again,
			// so the final hash is one MD5 of the whole concatenation.
			if (mod.hash != null && mod.hash.Length > 10)
				mod.hash = UnityTools.GetMD5Hash(Encoding.UTF8.GetBytes(mod.hash));
		}

		RuntimeCode.isExecuting = false;

		// The config was loaded in GameConfig.Awake, before the mods: load it again to merge theirs
		GameConfig.Load();

		// In the second pass add function listeners for all Awake calls
		for (i = 0; i < assemblyMods.size; ++i)
		{
			Mod mod = assemblyMods[i];

			for (int b = 0; b < mod.assemblies.size; ++b)
			{
				try
				{
					Assembly asm = mod.assemblies[b];
					// A mod may define an entry type named after the mod with spaces removed, e.g.
					// "Big Guns" gives "BigGuns". It is added as a component on this persistent
					// object, so its Awake runs at that point.
					Type t = asm.GetType(mod.name.Replace(" ", string.Empty));
					if (t != null && t != Type.Missing) gameObject.AddComponent(t);
				}
				catch (System.Exception ex)
				{
					Debug.LogError(ex.Message + "\n" + ex.StackTrace);
				}
			}
		}

		// Third pass: load the mod localization
		for (i = 0; i < enabledMods.size; ++i)
		{
			Mod mod = enabledMods[i];

			if (!string.IsNullOrEmpty(mod.localization))
			{
				byte[] bytes = Tools.ReadFile(mod.localization);
				// Mod localization loads after the base file that Awake read.
				if (bytes != null) Localization.LoadCSV(bytes, true);
			}
		}
	}

	/// <summary>
	/// Save the current binary file.
	/// </summary>

	static public void Save (bool encoded)
	{
		// Saves the player data first, then the running server's world to serverFilePath.
		GamePlayer.Save(encoded);
		TNServerInstance.SaveTo(serverFilePath);
	}

	/// <summary>
	/// Start the local single player server.
	/// </summary>

	public bool StartServer (bool openPort = false)
	{
		// Mods are loaded before the server starts so local hashes exist before any mod matching.
		GameTools.GetAdminKey();
		LoadEnabledMods();

        if (openPort)
        {
            // With openPort, the server listens on 5127 and the client connects over the loopback
            // address; otherwise the server starts with only the file path and Connect is called
            // without arguments.
            if (TNServerInstance.Start(5127, 0, serverFilePath, openPort))
            {
                TNManager.Connect("127.0.0.1:5127");
            }
            else return false;
        }
        else if (TNServerInstance.Start(serverFilePath))
        {
            TNManager.Connect();
        }
        else return false;

        return true;
    }

	/// <summary>
	/// Connect to the specified address (other player).
	/// </summary>

	public void ConnectTo (string address)
	{
		if (GameConfig.canPlayOnline)
		{
			LoadEnabledMods();

			if (string.IsNullOrEmpty(address)) address = "127.0.0.1:5127";
			string[] parts = address.Split(':');
			int port = 5127;

			if (parts.Length > 1 && int.TryParse(parts[1], out port)) address = parts[0];
			TNManager.Connect(address, port);
		}
		else UnityTools.Broadcast("OnNetworkConnect", false, Localization.Get("Permissions"));
	}

	/// <summary>
	/// Connect to the specified address (other player).
	/// </summary>

	public void ConnectTo (ServerList.Entry ent)
	{
		if (GameConfig.canPlayOnline)
		{
			LoadEnabledMods();
			// The list entry supplies both its external and internal address to TNManager.Connect.
			TNManager.Connect(ent.externalAddress, ent.internalAddress);
		}
		else UnityTools.Broadcast("OnNetworkConnect", false, Localization.Get("Permissions"));
	}

    /// <summary>
    /// Applies the licence rules in order and disconnects on the first failure. Each server option
    /// defaults to true, so a server that sets none admits everyone whose licence check has
    /// finished. Runs on connect and after every server option update.
    /// </summary>
    bool ShouldRemainConnected ()
    {
        // Don't allow connecting until we've verified the license
        if (!Steam.licenseCheckDone)
        {
            TNManager.Disconnect();
            return false;
        }

        if (Steam.isPrivate && !TNManager.GetServerOption("allowPrivate", true))
        {
            TNManager.Disconnect();
            return false;
        }

        if (Steam.isVACBanned && !TNManager.GetServerOption("allowVACBan", true))
        {
            TNManager.Disconnect();
            return false;
        }

        // This rule does not apply to private profiles, which only the allowPrivate option
        // governs.
        if (!Steam.license && !TNManager.GetServerOption("allowPirates", true) && !Steam.isPrivate)
        {
            TNManager.Disconnect();
            return false;
        }
        return true;
    }

	/// <summary>
	/// Connection attempt result.
	/// </summary>

	void OnNetworkConnect (bool success, string msg)
    {
		if (success)
		{
            // A rejected client has already been disconnected, so no alias or channel join
            // follows.
            if (!ShouldRemainConnected()) return;

            // Assign the admin key (if we are hosting)
            if (TNServerInstance.isActive) TNManager.SetAdmin(GameTools.adminKey);

            // On connect we want to first join a channel that is ultra small.
            // We won't be able to use alias locking until we connect to the real channel though, so set our alias.
            if (Steam.isActive) TNManager.SetAlias(Steam.username);

            string steamID = Steam.steamID;
            string deviceID = SystemInfo.deviceUniqueIdentifier;

            // Both the Steam ID and the device ID are registered as aliases, the device ID only
            // when it differs.
            TNManager.SetAlias(steamID);
            if (steamID != deviceID) TNManager.SetAlias(deviceID);

            GameZone.desiredRegionType = GameZone.RegionType.World;
            // Every session first joins channel 10000; OnNetworkJoinChannel, OnServerOption and
            // ShowMotdDelayed treat that channel specially.
            TNManager.JoinChannel(10000, "2. WorldGen", true, ushort.MaxValue, "1508310");
        }
	}

	/// <summary>
	/// A new channel has been joined.
	/// </summary>

	void OnNetworkJoinChannel (bool success, string msg)
    {
        if (success)
        {
			// On entering any other channel, this player's ships with zero health are removed.
			if (TNManager.channelID != 10000)
			{
				for (int i = 0; i < GameShip.list.size; ++i)
				{
					GameShip ship = GameShip.list[i];

					if (ship && ship.isMine && ship.health == 0f)
					{
						ship.tno.DestroySelf();
					}
				}
			}
		}
        else
        {
            UIStatusBar.Show(msg);
            if (UILoadingScreen.isVisible) UILoadingScreen.Show(msg, 0f);

            // A failed join of channel 10000 ends the session; a failed join of any other channel
            // falls back to channel 10000 with the same arguments as on connect.
            if (TNManager.channelID == 10000)
            {
                TNManager.Disconnect();
            }
            else TNManager.JoinChannel(10000, "2. WorldGen", true, ushort.MaxValue, "1508310");
        }
    }

	/// <summary>
	/// Called when the connection is severed.
	/// </summary>

	void OnNetworkDisconnect ()
	{
		ResourceLoader.Unload();
		if (mReturnToMenu) Application.LoadLevel(0);
	}

	/// <summary>
	/// Called when a server option is received.
	/// </summary>

	void OnServerOption (DataNode node)
    {
		// The motd is compared with the last one seen so a repeated option does not post it again;
		// an empty motd is remembered but not shown.
		if (node.name == "motd")
		{
			string s = node.Get<string>();

			if (mLastMOTD != s)
			{
				mLastMOTD = s;
				if (!string.IsNullOrEmpty(s)) StartCoroutine("ShowMotdDelayed", s);
			}
		}
		else if (node.name == "Uploads")
		{
			// The flag is set before the coroutine starts, so other code sees the download as
			// pending at once.
			isDownloadingFiles = true;
			StartCoroutine("CheckUploads", node);
		}
		else if (node.name == "Localization")
        {
            // Two-level node: each child's name, each grandchild's name and the grandchild's text
            // go to Localization.Set.
            for (int i = 0; i < node.children.size; ++i)
            {
                DataNode child = node.children[i];

                for (int b = 0; b < child.children.size; ++b)
                {
                    DataNode grandchild = child.children[b];
                    Localization.Set(child.name, grandchild.name, grandchild.Get<string>());
                }
            }
        }
        else if (TNManager.isAdmin && TNManager.channelID != 10000)
        {
            // Any other option is reported in chat, but only for an admin outside channel 10000.
            UIGameChat.Show();
            UIGameChat.AddCurrent("Updated " + node.name, Color.yellow);
        }
        // The licence rules are rechecked after every option, so changing allowPrivate,
        // allowVACBan or allowPirates can drop connected players.
        ShouldRemainConnected();
	}

	/// <summary>
	/// Check to see if any uploads were changed.
	/// </summary>

	IEnumerator CheckUploads (DataNode node)
	{
        // If we're only joining a channel, wait for the join to complete first
        while (TNManager.isJoiningChannel) yield return null;

		// Each child names a cache file and holds its expected MD5 as its value; only files
		// missing locally or differing are requested from the server.
		if (TNManager.isConnected)
        {
			for (int i = 0; i < node.children.size; ++i)
			{
                DataNode child = node.children[i];
                // Names that are absolute, contain a colon or step up with .. are skipped, and the
                // callback checks the returned name again before writing.
                if (!IsRelativeCachePath(child.name)) continue;
                
                byte[] bytes = TNManager.ReadCache(child.name);
				string expectedMD5 = child.Get<string>();

				if (bytes == null || UnityTools.GetMD5Hash(bytes) != expectedMD5)
				{
					TNManager.LoadFile(child.name, delegate (string filename, byte[] data)
					{
						if (!IsRelativeCachePath(filename)) return;

						if (TNManager.isAdmin)
						{
							UIGameChat.Show();
							UIGameChat.AddCurrent("Received " + filename + ": (" + (data != null ? data.Length.ToString("N0") : "0") + " bytes)", Color.yellow);
						}

						if (data != null)
						{
							TNManager.WriteCache(filename, data);
							
							// If this is a symbol, refresh it
							if (filename.EndsWith(".png"))
							{
								if (filename.StartsWith("Symbols/"))
								{
									// The folder prefix and the 4-character .png extension are
									// stripped, so "Symbols/Anchor.png" refreshes symbol "Anchor".
									filename = filename.Substring("Symbols/".Length);
									filename = filename.Substring(0, filename.Length - 4);
									ShipCloth.RefreshSymbol(filename);
								}
								else if (filename.StartsWith("Pennants/"))
								{
									filename = filename.Substring("Pennants/".Length);
									filename = filename.Substring(0, filename.Length - 4);
									ShipPennant.RefreshTexture(filename);
								}
							}
						}
						else
						{
							Debug.LogWarning("Server file not found: " + filename);
						}
					});
				}
			}
        }
		// Runs even when not connected, so the flag and status bar are reset either way.
		isDownloadingFiles = false;
        UIStatusBar.Hide(false);
	}

	/// <summary>
	/// Whether the specified file name is a relative path that stays within the cache folder.
	/// </summary>

	static bool IsRelativeCachePath (string filename)
	{
		// Examples: "Symbols/A.png" passes; "/x", "C:/x" and "a/../b" fail; backslashes count as
		// slashes, so "..\x" fails too.
		if (string.IsNullOrEmpty(filename)) return false;
		string p = filename.Replace('\\', '/');
		if (p.StartsWith("/") || p.Contains(":")) return false;
		string[] parts = p.Split('/');
		for (int i = 0; i < parts.Length; ++i)
			if (parts[i] == "..") return false;
		return true;
	}

	/// <summary>
	/// Show the message of the day on the status bar. A delayed function allows for better incremental queue processing on joining a channel.
	/// </summary>

	IEnumerator ShowMotdDelayed (string motd)
	{
		while (TNManager.isJoiningChannel || TNManager.channelID == 10000) yield return null;

		// The wait above holds the message until any join has finished and the player has left
		// channel 10000, so it appears in the game channel's chat.
		if (!string.IsNullOrEmpty(motd))
		{
			UIGameChat.Show();
			UIGameChat.AddCurrent(motd, Color.yellow);
		}
	}

	/// <summary>
	/// Last motd seen, so OnServerOption shows each new message only once.
	/// </summary>
	[NonSerialized] string mLastMOTD = string.Empty;

	/// <summary>
	/// Message of the day, glean from the server's options.
	/// </summary>

	static public string messageOfTheDay
	{
		get
		{
			// Reads and writes the same "motd" option that OnServerOption handles.
			return TNManager.GetServerOption<string>("motd");
		}
		set
		{
			TNManager.SetServerOption("motd", value);
		}
	}
}
