/*
 * Keeps a set of map icons in step with the visible game units and layers the player's crosshairs,
 * selection rings and labels on top of the inherited map texture. On each map tick OnUpdate walks
 * GameUnit.list and filters out units that are inactive, hidden, off the map or fogged. It turns
 * each remaining world position into a pixel position on the texture, then gets or creates that
 * unit's icon through GetEntry, which also refreshes the icon's sprite (SetSprite) and label
 * (UpdateLabel). Icons are tracked with a mark-and-sweep over mIcons, so an icon whose unit was
 * not drawn on a tick is destroyed at the end of that tick.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Game Map implementation.
/// A lot of this is just extra cruft meant to hide things I want hidden while keeping as much of the
/// rest of the UIMinimap code as possible.
/// </summary>

[RequireComponent(typeof(UITexture))]
public class UIGameMap : UIMinimapFOW
{
	/// <summary>
	/// Background, replacing the default that's simply set to 'black'.
	/// </summary>

	public Texture2D background;
	public GameObject iconPrefab;
	public string playerSprite = "Map Icon - Player";
	public string overrideSprite;
	public float maxIconSize = 0.05f;
	public Color labelColor = Color.white;
	public UIAtlas atlas;
	public UIFont labelFont;
	public bool tooltips = false;
	public bool disableColliderInCombat = false;
	public bool showSelection = true;

	[System.NonSerializedAttribute]
	GameObject mIconRoot;

	[System.NonSerializedAttribute]
	Collider mCol;

	[System.NonSerializedAttribute]
	List<UIGameMapIcon> mIcons = new List<UIGameMapIcon>();

	[System.NonSerializedAttribute]
	UISprite mCrosshairs;

	/// <summary>
	/// Rendering is suspended while the loading screen is up, and otherwise follows the base rule.
	/// </summary>
	protected override bool canRender
	{
		get
		{
			if (UILoadingScreen.isVisible) return false;
			return base.canRender;
		}
	}

	protected override void OnStart ()
	{
		mCol = collider;

		if (mUITex != null)
		{
			mUITex.onRender = OnRender;
		}

		// Invoke a function that tracks whether the collider should be enabled or disabled
		if (disableColliderInCombat && mCol != null)
		{
			// The check starts one second after start and then repeats every half second for the
			// life of the component.
			InvokeRepeating("PeriodicDisableCheck", 1f, 0.5f);
		}
	}

	/// <summary>
	/// Invoked periodically to check whether the collider should be enabled or disabled (inactive in combat).
	/// In reality this method doesn't matter all that much as interaction is disabled automatically in combat,
	/// however it's still a good idea to turn off colliders on the minimap for better performance.
	/// </summary>

	void PeriodicDisableCheck ()
	{
		// The collider is on when there is no ship, and otherwise only while the ship is out of
		// combat.
		mCol.enabled = (MyPlayer.ship == null) || !MyPlayer.ship.isInCombat;
	}

	protected override void OnUpdate (bool rebuild)
	{
		base.OnUpdate(rebuild);

		// Minimap position
		Transform camTrans = mapRenderer.transform;
		Vector3 mapPos = camTrans.position;

		// NOTE: If the map was built facing a different direction, this is where it would need to be adjusted
		Quaternion mapRot = Quaternion.Euler(0f, -camTrans.localRotation.eulerAngles.y, 0f);

		float diameter = mapRenderer.GetComponent<Camera>().orthographicSize * 2f;
		// The camera's orthographic size is half its view height, so with a size of 256 the map
		// covers 512 world units and one world unit becomes 1/512 of the map.
		float mapScale = 1f / diameter;

		// Max icon pixel size
		int maxSize = Mathf.RoundToInt(mWidth * maxIconSize);
		// Ships and towns may be half again as large as other icons; for example a 400-pixel-wide
		// map gives a 20-pixel cap and a 30-pixel cap for ships and towns.
		int maxSelect = maxSize * 3 / 2;

		Vector2 po = mUITex.pivotOffset;

		bool trueSight = MyPlayer.hasTrueSight;

		// Keep track
		for (int i = mIcons.Count; i > 0; ) mIcons[--i].isValid = false;

		bool crosshairsVisible = false;

		// Convert the offset'ed GameUnit positions into local positions for the icons to take on
		for (int i = 0; i < GameUnit.list.size; ++i)
		{
			GameUnit unit = GameUnit.list.buffer[i];
			bool isShip = (unit is GameShip);

			// Ignore inactive ships
			if (isShip && !unit.isActive) continue;

			// Don't show quest cylinders on the map
			if (!unit.isVisibleOnTheMap) continue;

			// Offset the ship by its true position
			Vector3 mapPoint = unit.position;

			// Get the final position for this unit
			Vector3 local = mapRot * (mapPoint - mapPos);

			// After scaling, a unit inside the camera's view lies between -0.5 and 0.5 on both map
			// axes, relative to the map centre.
			local.x *= mapScale;
			local.z *= mapScale;

			// Ignore objects outside the minimap
			if (local.x < -0.5f || local.x > 0.5f || local.z < -0.5f || local.z > 0.5f) continue;

			// Don't show objects that aren't visible
			if (!trueSight && isShip && FogEffect.GetInfluence(unit.position) > 0.25f) continue;

			// Try to find the icon associated with this unit
			UIGameMapIcon icon = GetEntry(unit);

			// Every icon was marked invalid before this loop, so this both marks the icon as seen
			// and skips a unit whose icon was already placed this tick; icons left unmarked are
			// removed by the sweep below.
			if (icon != null && !icon.isValid)
			{
				icon.isValid = true;

				int tw = mUITex.width;
				int th = mUITex.height;

				// This moves from centre-relative to widget pixels: on a 200-pixel texture with
				// pivot offset 0.5, local.x 0.25 becomes 0.75, then 150, then 50 pixels from the
				// widget's pivot.
				local.x += 0.5f;
				local.z += 0.5f;
				local.x *= tw;
				local.z *= th;

				local.x -= po.x * tw;
				local.z -= po.y * th;

				// Update the icon's position
				Transform iconTrans = icon.transform;
				iconTrans.localPosition = new Vector3(Mathf.RoundToInt(local.x), Mathf.RoundToInt(local.z), 0f);

				// Highlight the selection, showing who you are currently targeting
				bool highlight = false;

				// While the player is at sea the current target is ringed; otherwise the chosen
				// respawn town is.
				GameShip myShip = MyPlayer.ship;
	
				if (myShip != null && myShip.isActive)
				{
					highlight = (MyPlayer.target == unit);
				}
				else
				{
					highlight = (MyPlayer.respawnTown == unit);
				}

				// Update the icon's sprite
				if (isShip)
				{
					icon.UpdateSprite(maxSelect, maxSelect, (showSelection && highlight));
				}
				else if (unit is GameTown)
				{
					icon.UpdateSprite(maxSelect, maxSelect, (showSelection && highlight));
				}
				else
				{
					icon.UpdateSprite(maxSize, maxSize, (showSelection && highlight));
				}

				// Clearing isNew after the first UpdateSprite limits the pop-in scale tween to the
				// first time the icon is drawn.
				icon.isNew = false;

				if (MyPlayer.ship == unit || GameObserver.ship == unit)
				{
					if (mCrosshairs == null)
					{
						// The crosshairs are created once, on the first tick the player's or
						// observer's ship is drawn, one depth above the map texture and one below
						// the icons.
						mCrosshairs = NGUITools.AddChild<UISprite>(gameObject);
						mCrosshairs.atlas = atlas;
						mCrosshairs.spriteName = "Small Circle";
						mCrosshairs.depth = mUITex.depth + 1;
						mCrosshairs.MakePixelPerfect();
					}

					mCrosshairs.cachedTransform.localPosition = icon.sprite.cachedTransform.localPosition;
					mCrosshairs.enabled = true;
					crosshairsVisible = true;
				}
			}
		}

		// Hide the crosshairs if they are no longer visible
		if (!crosshairsVisible && mCrosshairs != null) mCrosshairs.enabled = false;

		// Destroy unused icons
		for (int i = mIcons.Count; i > 0; )
		{
			UIGameMapIcon icon = mIcons[--i];
			
			// A destroyed Unity object compares equal to null, so an icon destroyed elsewhere is
			// only dropped from the list.
			if (!icon)
			{
				mIcons.RemoveAt(i);
			}
			else if (!icon.isValid)
			{
				Destroy(icon.gameObject);
				mIcons.RemoveAt(i);
			}
		}
	}

	/// <summary>
	/// Set the sprite on the specified icon.
	/// </summary>

	void SetSprite (UISprite sp, GameUnit unit)
	{
		// Sprite choice runs in priority order: the player's own units and units of non-anonymous
		// players get playerSprite, as does an ownerless AI ship the local player controls; towns,
		// or every unit when no override is set, use their own map icon; everything else uses
		// overrideSprite.
		GameShip ship = unit as GameShip;

		if (unit.player != null && (GamePlayer.me == unit.player || !unit.player.Get<bool>("anon")))
		{
			sp.spriteName = playerSprite;
		}
		else if (unit.player == null && ship && ship.ai && ship.ai.control == GamePlayer.me)
		{
			sp.spriteName = playerSprite;
		}
		else if (unit is GameTown || string.IsNullOrEmpty(overrideSprite))
		{
			sp.spriteName = unit.mapIcon;
		}
		else
		{
			sp.spriteName = overrideSprite;
		}
	}

	/// <summary>
	/// Find an existing icon, or create a new one.
	/// </summary>

	UIGameMapIcon GetEntry (GameUnit unit)
	{
		// The lookup is a linear scan, and it reapplies the sprite and label on every tick, so
		// changes of ownership or docking show up without recreating the icon.
		for (int i = 0, imax = mIcons.Count; i < imax; ++i)
		{
			UIGameMapIcon ic = mIcons[i];
			if (ic.unit == unit)
			{
				SetSprite(ic.sprite, unit);
				UpdateLabel(ic);
				return ic;
			}
		}

		if (mIconRoot == null)
		{
			mIconRoot = NGUITools.AddChild(gameObject);
			mIconRoot.name = "Icons";
		}

		GameObject go = NGUITools.AddChild(mIconRoot, iconPrefab);
		UIGameMapIcon entry = go.GetComponent<UIGameMapIcon>();
		entry.unit = unit;
		entry.sprite = go.GetComponent<UISprite>();
		// Depth +2 puts icons above both the map texture and the crosshairs.
		entry.sprite.depth = mUITex.depth + 2;
		SetSprite(entry.sprite, unit);
		entry.sprite.MakePixelPerfect();
		entry.sprite.autoResizeBoxCollider = false;

		// Icons need a collider in order to receive tooltip events.
		if (tooltips) NGUITools.AddWidgetCollider(entry.sprite.gameObject);

		UpdateLabel(entry);
		mIcons.Add(entry);
		return entry;
	}

	/// <summary>
	/// Player ships get labels attached to them
	/// </summary>

	void UpdateLabel (UIGameMapIcon icon)
	{
		// Players get a label attached to them, and so do towns as long as the player is
		// not docked at that town (thus not helpful as an informational label).
		bool showLabel = ((icon.unit.player != null) ||
			(icon.unit is GameTown && (MyPlayer.dockedTown == null || MyPlayer.dockedTown != icon.unit)));

		// A unit that gets no label as a player unit or town may still get one as an NPC ship with
		// an adversary set or a boss tier above 1.
		if (!showLabel)
		{
			GameShip ship = icon.unit as GameShip;

			// Some NPC ships get labels as well
			if (ship != null)
			{
 				showLabel = (ship.adversary != 0 || ship.bossTier > 1);
			}
		}

		if (labelFont != null)
		{
			if (showLabel)
			{
				if (icon.label == null)
				{
					// Labels of player-owned units are given depth 22 and all other labels depth
					// 21.
					icon.label = NGUITools.AddWidget<UILabel>(icon.sprite.cachedGameObject, (icon.unit.player != null) ? 22 : 21);
					icon.label.overflowMethod = UILabel.Overflow.ResizeFreely;
					// The colour is chosen only when the label is first created.
					icon.label.color = (MyPlayer.ship == icon.unit) ? Color.white : labelColor;
					icon.label.pivot = UIWidget.Pivot.Top;
					icon.label.fontSize = labelFont.defaultSize;
					icon.label.transform.localPosition = new Vector3(0f, -8f, 0f);
					icon.label.ambigiousFont = labelFont;
				}
				// For the player's own ship, UpdateSprite runs later in the same tick and replaces
				// this name with the localized "You".
				icon.label.text = icon.unit.name;
				icon.label.enabled = true;
			}
			else if (icon.label != null)
			{
				icon.label.enabled = false;
			}
		}
	}

	/// <summary>
	/// Draw the background, followed by the wrapper's contents.
	/// </summary>

	protected override void OnRender (Material mat)
	{
		base.OnRender(mat);
		// The background is set after the base call so it overrides whatever the base call put in
		// _Background.
		if (background != null) mat.SetTexture("_Background", background);
	}

	protected override void Awake ()
	{
		base.Awake();
		// Terrain edits mark the map for a full redraw at its next update.
		ZoneCreator.onTerrainModified += Invalidate;
	}

	protected override void OnDestroy ()
	{
		base.OnDestroy();
		ZoneCreator.onTerrainModified -= Invalidate;
	}
}
