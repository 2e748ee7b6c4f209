/*
 * Shows a timed banner for the zone's challenge level once the loading screen is gone: it sets a
 * header with the level times three, activates one badge by range, fades the container in for
 * eight seconds, then out, and deactivates itself.
 */
using System.Collections;
using UnityEngine;

public class UIChallengeLevel : MonoBehaviour
{
	public UIRect container;
	public UILabel header;
	public GameObject ch0;
	public GameObject ch1;
	public GameObject ch3;
	public GameObject ch9;
	public GameObject ch13;

	IEnumerator Start ()
	{
		container.alpha = 0f;

		while (UILoadingScreen.isVisible)
			 yield return null;
		yield return new WaitForSeconds(1f);

		int ch = GameZone.challengeLevel;

		// For example, level 4 shows 12 in the header and, falling in 3 to 8, activates ch3.
		header.text = Localization.Format("Challenge Level", ch * 3);

		if (ch == 0)
		{
			ch0.SetActive(true);
		}
		else if (ch < 3)
		{
			ch1.SetActive(true);
		}
		else if (ch < 9)
		{
			ch3.SetActive(true);
		}
		else if (ch < 13)
		{
			ch9.SetActive(true);
		}
		else
		{
			ch13.SetActive(true);
		}

		yield return new WaitForSeconds(1f);
		TweenAlpha.Begin(container.gameObject, 0.5f, 1f);
		yield return new WaitForSeconds(8f);
		TweenAlpha.Begin(container.gameObject, 0.5f, 0f);
		yield return new WaitForSeconds(1f);
		gameObject.SetActive(false);
	}
}
