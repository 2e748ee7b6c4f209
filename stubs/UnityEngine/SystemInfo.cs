// Stand-in for UnityEngine.SystemInfo: a stable device id and plain hardware facts.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
/// <summary>Facts about the machine.</summary>
public sealed class SystemInfo
{
	static string mID;

	/// <summary>Stable per machine and user: a hash of the machine id (or host name) and the user name.</summary>
	static public string deviceUniqueIdentifier
	{
		get
		{
			if (mID != null) return mID;
			string seed = File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : Environment.MachineName;
			using (var sha = SHA1.Create())
			{
				byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(seed + "/" + Environment.UserName));
				var sb = new StringBuilder();
				foreach (byte b in hash) sb.Append(b.ToString("x2"));
				mID = sb.ToString();
			}
			return mID;
		}
	}

	static public string deviceName { get { return Environment.MachineName; } }
	static public string operatingSystem { get { return Environment.OSVersion.ToString(); } }
	static public int processorCount { get { return Environment.ProcessorCount; } }
	static public int systemMemorySize { get { return 8192; } }
	static public int graphicsMemorySize { get { return 1024; } }
	static public string graphicsDeviceName { get { return "Null Device"; } }
	static public int graphicsShaderLevel { get { return 30; } }
	static public bool supportsImageEffects { get { return true; } }
	static public bool supportsRenderTextures { get { return true; } }
}
}
