/*
 * On click, quits the application; when a local server is running, it first saves, disconnects and
 * stops that server.
 */
using UnityEngine;

/// <summary>
/// Makes clicking on a button quit the game.
/// </summary>

public class UIQuitButton : MonoBehaviour
{
	/// <summary>
	/// Click event, quit the game.
	/// </summary>

	void OnClick ()
	{
		if (TNServerInstance.isActive)
		{
			GlobalManager.Save(true);
			TNManager.Disconnect();
			TNServerInstance.Stop();
		}
		Application.Quit();
	}
}
