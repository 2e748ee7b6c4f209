// Stand-in for NGUI's UITexture: a widget showing a texture.
using UnityEngine;

/// <summary>
/// Texture widget. Keeps its texture and material.
/// </summary>

public class UITexture : UIBasicSprite
{
	[SerializeField] Texture mTexture;
	[SerializeField] Material mMat;

	/// <summary>
	/// Texture shown.
	/// </summary>

	public Texture mainTexture { get { return mTexture; } set { mTexture = value; } }

	/// <summary>
	/// Material used.
	/// </summary>

	public Material material { get { return mMat; } set { mMat = value; } }
}
