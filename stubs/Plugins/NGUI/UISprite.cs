// Stand-in for NGUI's UISprite: a sprite from an atlas, by name.
using UnityEngine;

/// <summary>
/// A sprite widget. Keeps its atlas and sprite name.
/// </summary>

public class UISprite : UIBasicSprite
{
	[SerializeField] UIAtlas mAtlas;
	[SerializeField] string mSpriteName;

	/// <summary>
	/// Atlas the sprite comes from.
	/// </summary>

	public UIAtlas atlas { get { return mAtlas; } set { mAtlas = value; } }

	/// <summary>
	/// Name of the sprite in the atlas.
	/// </summary>

	public string spriteName { get { return mSpriteName; } set { mSpriteName = value; } }

	/// <summary>
	/// The atlas entry for the sprite; a 32x32 placeholder when the atlas lacks it.
	/// </summary>

	public UISpriteData GetAtlasSprite ()
	{
		UISpriteData sd = (mAtlas != null) ? mAtlas.GetSprite(mSpriteName) : null;
		return sd ?? new UISpriteData(mSpriteName, 32, 32);
	}

	/// <summary>
	/// Take the atlas sprite's size.
	/// </summary>

	public override void MakePixelPerfect ()
	{
		UISpriteData sd = GetAtlasSprite();
		width = sd.width;
		height = sd.height;
	}
}
