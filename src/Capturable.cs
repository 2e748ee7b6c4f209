using UnityEngine;
using TNet;

/// <summary>
/// Makes a unit capturable: hostile ships close to it lower its control, friendly ones raise it
/// back, and when control reaches zero the unit joins the capturers' faction.
/// </summary>

public class Capturable : TNBehaviour
{
	/// <summary>
	/// Ships within this distance of the capture point take part.
	/// </summary>

	public float captureRange = 8f;

	/// <summary>
	/// Seconds a single ship needs to capture the unit from full control.
	/// </summary>

	public float captureTime = 20f;

	/// <summary>
	/// Control of the unit's faction, from 0 to 1.
	/// </summary>

	[System.NonSerialized] public float control = 1f;

	[System.NonSerialized] protected GameUnit mUnit;

	// Players who took part in a capture in progress
	[System.NonSerialized] List<GamePlayer> mDefenders = new List<GamePlayer>();

	/// <summary>
	/// Point the ships must be close to.
	/// </summary>

	protected virtual Vector3 capturePoint { get { return mUnit.position; } }

	/// <summary>
	/// Whether the faction may capture this unit.
	/// </summary>

	public virtual bool CanBeCapturedBy (int faction)
	{
		return mUnit != null && faction != mUnit.factionID && GameZone.CanCaptureToOwn(faction);
	}

	/// <summary>
	/// Whether the ship is close enough to take part in the capture.
	/// </summary>

	public bool IsClose (GameShip ship)
	{
		return GameTools.GetFlatSqrDistance(ship.position, capturePoint) < captureRange * captureRange;
	}

	void Awake () { mUnit = GetComponent<GameUnit>(); }

	protected override void OnEnable ()
	{
		base.OnEnable();
		InvokeRepeating("UpdateControl", 0.5f, 0.5f);
	}

	void OnDisable () { CancelInvoke("UpdateControl"); }

	/// <summary>
	/// The owner counts the hostile and friendly ships close to the unit and moves control accordingly.
	/// </summary>

	void UpdateControl ()
	{
		if (mUnit == null || !tno.isMine || !GameZone.isReady) return;

		int friends = 0, hostiles = 0, capturer = -1;
		GameShip capturerShip = null;
		var sight = mUnit.sightRangeList;

		for (int i = 0; i < sight.size; ++i)
		{
			var ship = sight[i] as GameShip;
			if (ship == null || !ship.isActive || !IsClose(ship)) continue;

			if (ship.factionID == mUnit.factionID)
			{
				++friends;
				if (ship.player != null) mDefenders.Add(ship.player, true);
			}
			else if (GameConfig.GetReaction(ship, mUnit) == GameConfig.Reaction.Hostile && CanBeCapturedBy(ship.factionID))
			{
				++hostiles;

				if (capturer == -1)
				{
					capturer = ship.factionID;
					capturerShip = ship;
				}
			}
		}

		float before = control;
		float step = 0.5f / captureTime;

		if (hostiles > friends)
		{
			control = Mathf.Max(0f, control - step * (hostiles - friends));
		}
		else if (friends > 0 && control < 1f)
		{
			control = Mathf.Min(1f, control + step * friends);

			// Fully recovered: the friends who stayed defended it
			if (control == 1f)
			{
				for (int i = 0; i < mDefenders.size; ++i) if (mDefenders[i] != null) mDefenders[i].RecordDefend();
				mDefenders.Clear();
			}
		}

		if (control == 0f)
		{
			control = 1f;
			mDefenders.Clear();

			for (int i = 0; i < sight.size; ++i)
			{
				var ship = sight[i] as GameShip;
				if (ship != null && ship.player != null && ship.factionID == capturer && IsClose(ship)) ship.player.RecordCapture();
			}
			mUnit.ChangeFaction(capturerShip.factionID);
		}

		if (control != before) tno.Send("OnControl", Target.Others, control);
	}

	[RFC] protected void OnControl (float val) { control = val; }
}
