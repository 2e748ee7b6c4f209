using UnityEngine;
using TNet;

/// <summary>
/// Base class of scripts attached to a unit: buffs, skills and quests. They may come from an equipped item.
/// </summary>

public abstract class Attachable : TNBehaviour
{
	/// <summary>
	/// Unit this script is attached to.
	/// </summary>

	[System.NonSerialized] protected GameUnit mUnit;

	/// <summary>
	/// Item that brought this script, if any.
	/// </summary>

	public PlayerItem item { get; set; }

	/// <summary>
	/// Find the unit this script belongs to.
	/// </summary>

	protected virtual void Awake () { mUnit = GetComponent<GameUnit>(); }
}
