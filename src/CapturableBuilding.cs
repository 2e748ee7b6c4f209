using UnityEngine;

/// <summary>
/// Captures a building. Buildings still under construction can't be captured.
/// </summary>

public class CapturableBuilding : Capturable
{
	public override bool CanBeCapturedBy (int faction)
	{
		return base.CanBeCapturedBy(faction) && mUnit.secondaryHealth == 1f;
	}
}
