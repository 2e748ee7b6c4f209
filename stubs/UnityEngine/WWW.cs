// Stand-in for UnityEngine.WWW: there is no network, so every request ends at once with an error.
using System;

namespace UnityEngine
{
/// <summary>A web request that fails offline.</summary>
public class WWW : IDisposable
{
	public WWW (string url) { this.url = url; }

	public string url { get; private set; }
	public bool isDone { get { return true; } }
	public float progress { get { return 1f; } }
	public string error { get { return "Offline"; } }
	public string text { get { return ""; } }
	public byte[] bytes { get { return new byte[0]; } }
	public void Dispose () { }
}
}
