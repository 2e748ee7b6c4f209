/*
 * Colors and textures the cloth materials of a ship just before each render, using values from the
 * parent ship. OnEnable moves the renderer onto materials obtained from the ship, and
 * OnWillRenderObject then writes the cutoff, colors, mask effect, symbol map and sail texture into
 * them. Sail and symbol textures load on first use and are cached by name in static dictionaries
 * shared by every instance.
 */
using UnityEngine;
using System.Collections.Generic;
using TNet;

/// <summary>
/// Ship cloth shader controller shared by the pennant and sails.
/// </summary>

public class ShipCloth : MonoBehaviour
{
	[System.NonSerialized] protected Transform mTrans;
	[System.NonSerialized] protected GameShip mShip;
	[System.NonSerialized] protected Material[] mMats;
	[System.NonSerialized] Texture2D mCachedSail;
	[System.NonSerialized] Texture2D mCachedSymbol;
	[System.NonSerialized] float mMaskEffect = 1f;
	[System.NonSerialized] string mLastSymName;
	public bool showDamage = true;

	static Dictionary<string, Texture2D> mSails = new Dictionary<string, Texture2D>();
	static Dictionary<string, Texture2D> mSymbolDictionary = new Dictionary<string, Texture2D>();

	/// <summary>
	/// Cache some components.
	/// </summary>

	void OnEnable ()
	{
		mTrans = transform;
		var ren = GetComponent<Renderer>();
		mShip = NGUITools.FindInParents<GameShip>(gameObject);

		if (mShip != null && ren != null)
		{
			mMats = mShip.GetMaterials(ren.sharedMaterials);
			ren.sharedMaterials = mMats;
		}
	}

	/// <summary>
	/// Update the shader state.
	/// </summary>

	protected virtual void OnWillRenderObject ()
	{
		if (mShip != null)
		{
			bool ghost = mShip.isGhost;
			// Cutoff grows with damage: secondaryHealth 1 gives 0 and 0 gives 0.6. Ghosts use a
			// fixed 0.45, and when showDamage is off, non-ghost ships get 0.
			float val = (showDamage || ghost) ? Mathf.Lerp(0.6f, 0f, ghost ? 0.25f : mShip.secondaryHealth) : 0f;

			Color col0 = mShip.sailColor0;
			Color col1 = mShip.sailColor1;

			// Textures are picked again only when the symbol name changes or no symbol is cached
			// yet.
			if (mCachedSymbol == null || mLastSymName != mShip.symbolTex)
			{
				mCachedSail = GetSails(col0, mMaskEffect);
				mCachedSymbol = GetSymbol(mShip.symbolTex);

				// Symbol names ending in RGB turn the mask effect off.
				if (mShip.symbolTex.EndsWith("RGB"))
				       mMaskEffect = 0f;
				else mMaskEffect = 1f;
			}

			for (int i = 0; i < mMats.Length; ++i)
			{
				Material mat = mMats[i];
				if (mat == null) continue;
				mat.SetFloat("_Cutoff", val);

				if (ghost)
				{
					mat.SetColor("_Color", Color.white);
					mat.SetColor("_Symbol", Color.white);
				}
				else
				{
					mat.SetColor("_Color", col0);
					mat.SetColor("_Symbol", col1);
				}

				mat.SetFloat("_MaskEffect", mMaskEffect);
				mat.SetTexture("_SymbolMap", mCachedSymbol);
				mat.mainTexture = mCachedSail;
			}
		}
		else
		{
			// With no parent ship, global shader colors are set instead of per-material ones.
			Shader.SetGlobalColor("_Color", Color.white);
			Shader.SetGlobalColor("_Symbol", Color.black);
		}
	}

	/// <summary>
	/// Get the specified sail texture.
	/// </summary>

	static public Texture2D GetSails (string name)
	{
		if (string.IsNullOrEmpty(name)) return null;

		Texture2D tex;

		if (mSails.TryGetValue(name, out tex))
			return tex;

		// A failed load caches null, so that name is not looked up again.
		tex = Resources.Load<Texture2D>("Sails/" + name);
		mSails[name] = tex;
		return tex;
	}

	/// <summary>
	/// Sail picker logic: dark colors get the dark sail texture, everything else the light one.
	/// Without a mask effect the light sail texture is always used.
	/// </summary>

	static public Texture2D GetSails (Color c, float maskEffect)
	{
		if (maskEffect == 0f)
			return GetSails("Sails - Light");

		// A channel average below 0.5 counts as dark; for example, (0.2, 0.3, 0.4) averages about
		// 0.3 and gets the dark sails.
		bool dark = (c.r + c.g + c.b) * 0.334f < 0.5f;
		return GetSails(dark ? "Sails - Dark" : "Sails - Light");
	}

	/// <summary>
	/// Get the specified sail symbol texture.
	/// </summary>

	static public Texture2D GetSymbol (string name)
	{
		Texture2D tex = null;

		if (!string.IsNullOrEmpty(name) && !mSymbolDictionary.TryGetValue(name, out tex))
		{
			// Names containing Repeat load with repeat wrapping so the symbol tiles; all other
			// names use clamped wrapping.
			tex = ResourceLoader.LoadTexture("Symbols/" + name, true,
				name.Contains("Repeat") ? TextureWrapMode.Repeat : TextureWrapMode.Clamp);

			mSymbolDictionary[name] = tex;
		}
		return tex;
	}

	static public void RefreshSymbol (string name)
	{
		Texture2D tex;

		// Only a symbol that is already cached is reloaded, passing the existing texture and
		// keeping its wrap mode.
		if (!string.IsNullOrEmpty(name) && mSymbolDictionary.TryGetValue(name, out tex))
		{
			string file = "Symbols/" + name;
			ResourceLoader.LoadTexture(file, true, tex.wrapMode, tex);
		}
	}
}
