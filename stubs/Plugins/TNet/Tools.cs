// Stand-in for TNet's Tools: file access under the documents folder and local network information.
using System;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace TNet
{
/// <summary>
/// File helpers (documents folder) and local network information.
/// </summary>

static public class Tools
{
	/// <summary>
	/// Folder under the documents folder that holds this application's files.
	/// </summary>

	static public string applicationDirectory = null;

	/// <summary>
	/// Documents/applicationDirectory/path, where Documents is the engine's persistent data path.
	/// </summary>

	static public string GetDocumentsPath (string path = null)
	{
		string docs = UnityEngine.Application.persistentDataPath;
		if (!string.IsNullOrEmpty(applicationDirectory)) docs = Path.Combine(docs, applicationDirectory);
		return string.IsNullOrEmpty(path) ? docs : Path.Combine(docs, path.Replace('\\', '/'));
	}

	/// <summary>
	/// The path itself if such a file exists, else the documents path if that exists, else null.
	/// </summary>

	static public string FindFile (string path, bool allowConfigAccess = false)
	{
		if (string.IsNullOrEmpty(path)) return null;
		if (File.Exists(path)) return path;
		string doc = GetDocumentsPath(path);
		return File.Exists(doc) ? doc : null;
	}

	/// <summary>
	/// First file with the specified name inside the folder or its subfolders, or null.
	/// </summary>

	static public string FindFile (string directory, string fileName)
	{
		if (!Directory.Exists(directory)) return null;
		string[] files = Directory.GetFiles(directory, fileName, SearchOption.AllDirectories);
		return (files.Length > 0) ? files[0].Replace('\\', '/') : null;
	}

	/// <summary>
	/// All files matching the pattern inside the folder and its subfolders, or null if the folder is missing.
	/// </summary>

	static public string[] FindFiles (string directory, string pattern)
	{
		if (!Directory.Exists(directory)) return null;
		string[] files = Directory.GetFiles(directory, pattern, SearchOption.AllDirectories);
		Array.Sort(files, StringComparer.Ordinal);
		return files;
	}

	/// <summary>
	/// Files in the folder (and its subfolders if 'recursive'), or null if the folder is missing.
	/// </summary>

	static public string[] GetFiles (string directory, bool recursive = false)
	{
		if (!Directory.Exists(directory)) return null;
		string[] files = Directory.GetFiles(directory, "*", recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
		Array.Sort(files, StringComparer.Ordinal);
		return files;
	}

	/// <summary>
	/// Bytes of the file (raw path first, then the documents folder), or null.
	/// </summary>

	static public byte[] ReadFile (string path)
	{
		string found = FindFile(path, false);
		return (found != null) ? File.ReadAllBytes(found) : null;
	}

	/// <summary>
	/// Write the file, creating its folder. A relative path is taken under the documents folder.
	/// Null data deletes the file.
	/// </summary>

	static public bool WriteFile (string path, byte[] data)
	{
		if (string.IsNullOrEmpty(path)) return false;
		if (!Path.IsPathRooted(path)) path = GetDocumentsPath(path);

		if (data == null)
		{
			if (File.Exists(path)) File.Delete(path);
			return true;
		}

		string dir = Path.GetDirectoryName(path);
		if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
		File.WriteAllBytes(path, data);
		return true;
	}

	/// <summary>
	/// Delete the file (raw path first, then the documents folder).
	/// </summary>

	static public void DeleteFile (string path)
	{
		string found = FindFile(path, false);
		if (found != null) File.Delete(found);
	}

	/// <summary>
	/// Read a list of lines from a file under the documents folder into the list.
	/// </summary>

	static public void LoadList (string path, List<string> list)
	{
		byte[] bytes = ReadFile(path);
		if (bytes == null) return;
		string[] lines = System.Text.Encoding.UTF8.GetString(bytes).Split('\n');

		foreach (string l in lines)
		{
			string s = l.Trim();
			if (s.Length > 0) list.Add(s, true);
		}
	}

	/// <summary>
	/// Save the list, one entry per line, to a file under the documents folder.
	/// </summary>

	static public void SaveList (string path, List<string> list)
	{
		string text = string.Join("\n", list.ToArray());
		WriteFile(path, System.Text.Encoding.UTF8.GetBytes(text));
	}

	/// <summary>
	/// Append a line to the log file under the documents folder (and the console).
	/// </summary>

	static public void Log (string text, bool stackTrace = false)
	{
		UnityEngine.Debug.Log(text);
		string path = GetDocumentsPath("Debug/log.txt");
		Directory.CreateDirectory(Path.GetDirectoryName(path));
		File.AppendAllText(path, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + text + "\n");
	}

	/// <summary>
	/// This machine's LAN address (loopback if none).
	/// </summary>

	static public IPAddress localAddress
	{
		get
		{
			if (mLocal != null) return mLocal;
			mLocal = IPAddress.Loopback;

			try
			{
				foreach (IPAddress a in Dns.GetHostAddresses(Dns.GetHostName()))
					if (a.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(a)) { mLocal = a; break; }
			}
			catch (Exception) { }
			return mLocal;
		}
	}

	static IPAddress mLocal;

	/// <summary>
	/// Address others would see. Nothing is asked of the internet here: the local address.
	/// </summary>

	static public IPAddress externalAddress { get { return localAddress; } }

	/// <summary>
	/// This machine's network interfaces (other than loopback).
	/// </summary>

	static public List<NetworkInterface> networkInterfaces
	{
		get
		{
			List<NetworkInterface> list = new List<NetworkInterface>();

			try
			{
				foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
					if (ni.NetworkInterfaceType != NetworkInterfaceType.Loopback) list.Add(ni);
			}
			catch (Exception) { }
			return list;
		}
	}

	/// <summary>
	/// Whether the address names this machine (empty, loopback, "localhost", its host name or one of its addresses).
	/// </summary>

	static public bool IsLocalAddress (string address)
	{
		if (string.IsNullOrEmpty(address)) return true;
		address = address.Trim();
		if (address == "localhost" || address == "127.0.0.1" || address == "::1") return true;

		try
		{
			string host = Dns.GetHostName();
			if (string.Equals(address, host, StringComparison.OrdinalIgnoreCase)) return true;
			IPAddress ip;
			if (!IPAddress.TryParse(address, out ip)) return false;
			if (IPAddress.IsLoopback(ip)) return true;
			foreach (IPAddress a in Dns.GetHostAddresses(host)) if (a.Equals(ip)) return true;
		}
		catch (Exception) { }
		return false;
	}
}
}
