using UnityEngine;

/// <summary>
/// Minimap drawn through the fog of war material, which blends the rendered map with a background
/// where nothing is known. Derived classes set their own textures in OnRender.
/// </summary>

[RequireComponent(typeof(UITexture))]
public class UIMinimapFOW : UIMinimap
{
	/// <summary>
	/// Hook the texture's material callback up.
	/// </summary>

	protected override void OnStart ()
	{
		base.OnStart();
		if (mUITex != null) mUITex.onRender = OnRender;
	}

	/// <summary>
	/// Set the material's textures before it's drawn: a plain black background by default.
	/// </summary>

	protected virtual void OnRender (Material mat)
	{
		mat.SetTexture("_Background", Texture2D.blackTexture);
	}
}
