/*
 * Adapts the cloth controller to pennants by assigning front and back pennant materials and the
 * Sail Cloth layer. Before each render it picks the pennant texture and mask effect and writes the
 * ship's three pennant colors. The texture is chosen again only when the ship's faction or pennant
 * name changes, with a faction's pennant replacing the built-in shapes. Pennant textures are
 * cached by name in a static dictionary.
 */
using UnityEngine;
using System.Collections.Generic;
using TNet;

/// <summary>
/// Ship pennant controller.
/// </summary>

public class ShipPennant : ShipSail
{
	static Material mMat0, mMat1;
	static int mLayer = -1;

	[System.NonSerialized] string mLastPennant;
	[System.NonSerialized] Texture2D mLastTex;
	[System.NonSerialized] int mLastFaction = -1;
	[System.NonSerialized] float mMaskEffect = 0f;

	protected override void OnInit ()
	{
		if (mLayer == -1) mLayer = LayerMask.NameToLayer("Sail Cloth");
		if (mMat0 == null) mMat0 = Resources.Load<Material>("Models/Cloth/Pennant - Front");
		if (mMat1 == null) mMat1 = Resources.Load<Material>("Models/Cloth/Pennant - Back");

		gameObject.layer = mLayer;
		var ren = GetComponent<Renderer>();

		if (ren != null)
		{
			ren.sharedMaterials = new Material[] { mMat0, mMat1 };
		}
	}

	/// <summary>
	/// Update the shader state.
	/// </summary>

	protected override void OnWillRenderObject ()
	{
		if (mShip != null && mMats != null)
		{
			string pennantTex = mShip.pennantTex;

			// Reset the resource reference if the pennant regime changed
			if (mLastFaction != mShip.factionID || mLastPennant != pennantTex)
			{
				mLastFaction = mShip.factionID;
				mLastPennant = pennantTex;

				var faction = GameConfig.GetFaction(mShip.factionID);
				string pen = (faction != null) ? faction.GetChild<string>("pennant") : null;

				// A faction pennant replaces an empty, Triangle or Double choice; custom pennant
				// names are kept.
				if (!string.IsNullOrEmpty(pen) &&
					(string.IsNullOrEmpty(pennantTex) ||
					pennantTex == "Triangle" || pennantTex == "Double"))
				{
					pennantTex = pen;
				}

				// Falls back to Triangle when neither source gives a name.
				if (string.IsNullOrEmpty(pennantTex)) pennantTex = "Triangle";

				mLastTex = GetTexture(pennantTex);

				// Built-in shapes keep the mask effect on, while RGB-suffixed textures turn it
				// off, as with sail symbols.
				if (pennantTex == "Triangle" || pennantTex == "Double")
				{
					mMaskEffect = 1f;
				}
				else if (pennantTex.EndsWith("RGB"))
				{
					mMaskEffect = 0f;
				}
				else mMaskEffect = 1f;
			}

			for (int i = 0; i < mMats.Length; ++i)
			{
				Material mat = mMats[i];
				mat.mainTexture = mLastTex;
				mat.SetColor("_Pennant1", mShip.pennantColor0);
				mat.SetColor("_Pennant2", mShip.pennantColor1);
				mat.SetColor("_Pennant3", mShip.pennantColor2);
				mat.SetFloat("_MaskEffect", mMaskEffect);
			}
		}
	}

	static Dictionary<string, Texture2D> mPennants = new Dictionary<string, Texture2D>();

	static public Texture2D GetTexture (string name)
	{
		Texture2D tex = null;

		if (!string.IsNullOrEmpty(name) && !mPennants.TryGetValue(name, out tex))
		{
			tex = ResourceLoader.LoadTexture("Pennants/" + name, true, TextureWrapMode.Clamp);
			// Whatever the loader returns is cached, so each name loads only once unless
			// RefreshTexture is called.
			mPennants[name] = tex;
		}
		return tex;
	}

	static public void RefreshTexture (string name)
	{
		Texture2D tex;

		if (!string.IsNullOrEmpty(name) && mPennants.TryGetValue(name, out tex))
		{
			ResourceLoader.LoadTexture("Pennants/" + name, true, tex.wrapMode, tex);
		}
	}
}
