/*
 * Announces a boss's enrage and its end in chat and floating text, but only for boss tiers above
 * 3.
 */
using UnityEngine;

/// <summary>
/// Enrage buff: When a boss is enraged, it does more damage.
/// </summary>

public class BuffEnrage : Buff
{
	public override void OnActivate ()
	{
		// Calling the base on both activation and deactivation keeps Buff's hooks in the chain.
		base.OnActivate();

		if (mUnit.bossTier > 3)
		{
			string text = Localization.Format("Enraged0", name);
			UIGameChat.AddCurrent(text, Color.yellow);

			if (mUnit.hudText != null && HUDTextConfig.showBuffs)
			{
				mUnit.hudText.Add(text, Color.red, 3f);
			}
		}
	}

	public override void OnDeactivate ()
	{
		if (mUnit.bossTier > 3)
		{
			string text = Localization.Format("Enraged1", name);
			UIGameChat.AddCurrent(text, Color.yellow);

			if (mUnit.hudText != null && HUDTextConfig.showBuffs)
			{
				mUnit.hudText.Add(text, Color.yellow, 1f);
			}
		}

		base.OnDeactivate();
	}
}
