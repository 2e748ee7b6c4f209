// Stand-in for NGUI's UIAtlas: a list of named sprites with their sizes.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sprite atlas. Holds sprite sizes only; there is no texture.
/// </summary>

public class UIAtlas : MonoBehaviour
{
	public List<UISpriteData> spriteList = new List<UISpriteData>();

	/// <summary>
	/// Sprite by name, or null.
	/// </summary>

	public UISpriteData GetSprite (string name)
	{
		foreach (UISpriteData sd in spriteList)
			if (sd.name == name) return sd;
		return null;
	}
}
