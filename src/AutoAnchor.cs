using UnityEngine;

public class AutoAnchor : Buff
{
	// No need to show it on-screen
	protected override string notificationText { get { return null; } }
}
