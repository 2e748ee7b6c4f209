/*
 * Serializable record whose plain fields persist; the buff reference stays runtime-only.
 */
using UnityEngine;

[System.Serializable]
public class BuffEntry
{
	public string buffName;
	public long expiration;
	public float strength;
	public uint source;
	
	/// <summary>
	/// Skipped by serialization, so a loaded entry has a null buff.
	/// </summary>
	[System.NonSerialized]
	public	Buff	buff;
}
