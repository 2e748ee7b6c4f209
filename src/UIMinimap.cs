/*
 * Renders an orthographic map camera into a RenderTexture shown by this object's UITexture. The
 * work runs on a throttled Update: it redraws when the camera moves or is resized, when the widget
 * changes size, or when something calls Invalidate. Derived classes hook in through OnStart,
 * OnUpdate and OnLateUpdate. Every enabled instance is kept in a static list so that
 * RebuildTextures can invalidate all of them at once.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Attach to a minimap/world map texture; the map camera is rendered into it.
/// One use for this script is to make mini-maps.
/// </summary>

[RequireComponent(typeof(UITexture))]
public class UIMinimap : MonoBehaviour
{
	/// <summary>
	/// Camera used to render the map.
	/// </summary>

	public Camera mapRenderer;

	/// <summary>
	/// Shader used to render the map. If not set, will use the shader on the camera used for rendering (mapRenderer).
	/// </summary>

	public Shader mapRendererShader;

	/// <summary>
	/// How long should the minimap skip between updates?
	/// </summary>

	public float updateFrequency = 0.5f;

	[System.NonSerializedAttribute]
	protected Transform mTrans;

	[System.NonSerializedAttribute]
	protected UITexture mUITex;

	[System.NonSerializedAttribute]
	protected RenderTexture mRT;

	[System.NonSerializedAttribute]
	protected float mNextUpdate = 0f;

	[System.NonSerializedAttribute]
	protected Vector3 mLastPos = Vector3.zero;

	[System.NonSerializedAttribute]
	protected float mLastSize = 0f;

	[System.NonSerializedAttribute]
	protected int mWidth = 0;

	[System.NonSerializedAttribute]
	protected int mHeight = 0;

	[System.NonSerializedAttribute]
	protected bool mSizeChanged = false;

	[System.NonSerializedAttribute]
	protected bool mRefresh = true;

	/// <summary>
	/// Instances join this list while enabled and leave it when disabled, so RebuildTextures
	/// reaches only enabled maps.
	/// </summary>
	static List<UIMinimap> mList = new List<UIMinimap>();

	/// <summary>
	/// Rebuilds all the minimaps in the game. Useful if you change the look of one of the maps after building them.
	/// </summary>

	static public void RebuildTextures ()
	{
		for (int i = 0, imax = mList.Count; i < imax; ++i)
		{
			if (mList[i] != null) mList[i].Invalidate();
		}
	}

	/// <summary>
	/// Virtual property used to see whether it's okay to render anything.
	/// </summary>

	protected virtual bool canRender { get { return (ZoneCreator.terrain != null); } }

	/// <summary>
	/// List registration
	/// </summary>

	protected void OnEnable () { mList.Add(this); }
	protected void OnDisable () { mList.Remove(this); }

	/// <summary>
	/// Cache the initial transform values and create the texture if needed;
	/// </summary>

	protected virtual void Awake ()
	{
		mRefresh = true;
		mTrans = transform;
		mUITex = GetComponent<UITexture>();
		// A screen resize marks the map for a redraw with a new texture.
		UICamera.onScreenResize += Invalidate;

		if (mapRenderer == null)
		{
			Debug.LogError("Expected to find a map renderer to work with", this);
			// With no camera to render, the component disables itself.
			enabled = false;
			return;
		}
	}

	/// <summary>
	/// Invalidate the map (and schedule for a redraw).
	/// </summary>

	protected void Invalidate ()
	{
		// Setting mSizeChanged as well makes the next redraw replace the RenderTexture rather than
		// reuse it.
		mRefresh = true;
		mSizeChanged = true;
	}

	/// <summary>
	/// Schedule a full redraw when the application focus changes.
	/// </summary>

	protected void OnApplicationFocus (bool focus)
	{
		mRefresh = true;
		mSizeChanged = true;
	}

	/// <summary>
	/// Size the map camera to fit the terrain and draw the map for the first time.
	/// </summary>

	protected void Start ()
	{
		OnStart();
		// The camera is sized to half the terrain plus a margin of 8, so a terrain size of 512
		// gives an orthographic size of 264.
		mapRenderer.orthographicSize = (ZoneCreator.terrainSize / 2 + 8);
		Update();
	}

	/// <summary>
	/// Update the map's renderer.
	/// </summary>

	protected void Update ()
	{
		// While rendering is blocked, pending refresh flags are kept, so the redraw runs as soon
		// as rendering is allowed again.
		if (canRender)
		{
			// See if we need to update the texture
			if (mRefresh || mNextUpdate < Time.time)
			{
				// Schedule the next update
				mNextUpdate = Time.time + updateFrequency;

				// Checks run at most once per updateFrequency seconds unless a refresh is pending,
				// and any camera move or zoom forces a redraw.
				if (mLastPos != mapRenderer.transform.position || mLastSize != mapRenderer.orthographicSize)
				{
					mLastPos = mapRenderer.transform.position;
					mLastSize = mapRenderer.orthographicSize;
					mRefresh = true;
				}

				// A new widget size replaces the texture, because a RenderTexture keeps the size
				// it was created with.
				if (mWidth != mUITex.width || mHeight != mUITex.height)
				{
					mSizeChanged = true;
					mWidth = mUITex.width;
					mHeight = mUITex.height;
					mRefresh = true;
				}

				if (mRefresh)
				{
					Terrain terrain = ZoneCreator.terrain;

					if (terrain != null)
					{
						// The terrain's height and height scale are shared as global shader values
						// for the map shader to use.
						Shader.SetGlobalFloat("terrainOffset", terrain.transform.position.y);
						Shader.SetGlobalFloat("terrainScale", terrain.terrainData.heightmapScale.y);
					}

					// If size should change, discard the old texture
					if (mSizeChanged && mRT != null)
					{
						Destroy(mRT);
						mRT = null;
					}

					// Create a new texture if necessary
					if (mRT == null)
					{
						mRT = new RenderTexture(mWidth, mHeight, 24, RenderTextureFormat.ARGB32);
						mRT.name = name;
						mRT.generateMips = false;
					}

					// Render the map preview
					mapRenderer.targetTexture = mRT;
					mapRenderer.RenderWithShader(mapRendererShader, string.Empty);
					mapRenderer.targetTexture = null;

					// Update the material's texture
					if (mUITex.material != null)
					{
						mUITex.mainTexture = mRT;
					}
					else
					{
						mUITex.mainTexture = mRT;
					}
				}

				// OnUpdate runs on every throttled tick and is told whether the texture was
				// redrawn, and the flags are cleared only after it returns.
				OnUpdate(mRefresh);
				mRefresh = false;
				mSizeChanged = false;
			}
		}
	}

	/// <summary>
	/// Force an update on un-pause.
	/// </summary>

	protected void OnApplicationPause (bool isPaused)
	{
		// On resume the texture is rebuilt straight away instead of waiting for the next scheduled
		// tick.
		if (!isPaused)
		{
			mRefresh = true;
			mSizeChanged = true;
			Update();
		}
	}

	/// <summary>
	/// Forward the late update to derived classes.
	/// </summary>

	protected void LateUpdate ()
	{
		OnLateUpdate();
	}

	/// <summary>
	/// Implement this in derived classes.
	/// </summary>

	protected virtual void OnStart () { }

	/// <summary>
	/// Implement this in derived classes.
	/// </summary>

	protected virtual void OnUpdate (bool rebuild) { }

	/// <summary>
	/// Implement this in derived classes.
	/// </summary>

	protected virtual void OnLateUpdate () { }

	/// <summary>
	/// Clear out the rendering texture.
	/// </summary>

	protected virtual void OnDestroy ()
	{
		UICamera.onScreenResize -= Invalidate;
		
		if (mRT != null)
		{
			// The RenderTexture is created by this component, so it is destroyed here.
			Destroy(mRT);
			mRT = null;
		}
	}
}
