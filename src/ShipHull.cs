/*
 * Puts the object on the Hull layer and tints the ship's hull material before each render: grey
 * for an inactive ship with no death animation, the ship's two hull colors normally, and white for
 * ghosts.
 */
using UnityEngine;

/// <summary>
/// Script that handles ship color updates on the hull (and secondary) colors.
/// </summary>

public class ShipHull : MonoBehaviour
{
	[System.NonSerialized] GameShip mShip;
	[System.NonSerialized] Material mMat;

	static int mLayer = -1;
	static Color grey = new Color(0.15f, 0.15f, 0.15f, 1f);

	void Awake ()
	{
		// The layer lookup runs once and is cached for all hulls.
		if (mLayer == -1) mLayer = LayerMask.NameToLayer("Hull");
		gameObject.layer = mLayer;
	}

	void Start ()
	{
		var ren = GetComponent<Renderer>();
		mShip = NGUITools.FindInParents<GameShip>(gameObject);

		if (mShip != null && ren != null)
		{
			// The renderer switches to the material the ship returns for its shared one, and the
			// colors are then written to that material.
			mMat = mShip.GetMaterial(ren.sharedMaterial);
			ren.sharedMaterial = mMat;
		}
	}

	/// <summary>
	/// Update the shader state.
	/// </summary>

	void OnWillRenderObject ()
	{
		if (mShip != null && mMat != null)
		{
			if (!mShip.isActive && mShip.deathAnimation == null)
			{
				mMat.SetColor("_Color", grey);
				mMat.SetColor("_Secondary", grey);
			}
			else if (!mShip.isGhost)
			{
				mMat.SetColor("_Color", mShip.hullColor0);
				mMat.SetColor("_Secondary", mShip.hullColor1);
			}
			else
			{
				mMat.SetColor("_Color", Color.white);
				mMat.SetColor("_Secondary", Color.white);
			}
		}
	}
}
