/*
 * Runs the chosen window action on click, ignoring clicks whose touch ID is -2 and clearing the
 * selection first.
 */
using UnityEngine;

/// <summary>
/// Allows buttons to show and hide related windows, or acts like a back button.
/// </summary>

public class UIWindowButton : MonoBehaviour
{
	public UIPanel window;
	public bool eraseHistory;

	public enum Action
	{
		Show,
		Hide,
		GoBack,
		Toggle,
	}

	public Action action = Action.Hide;

	void OnClick ()
	{
		if (UICamera.currentTouchID == -2) return;

		UICamera.selectedObject = null;

		switch (action)
		{
			case Action.Show:
			{
				if (window != null)
				{
					// With eraseHistory set, UIWindow.Close runs before the window is shown.
					if (eraseHistory) UIWindow.Close();
					UIWindow.Show(window);
				}
				break;
			}
			case Action.Hide:
			{
				UIWindow.Close(gameObject);
				break;
			}
			case Action.GoBack:
			{
				UIWindow.GoBack(true);
				break;
			}
			case Action.Toggle:
			{
				if (window != null)
				{
					// Toggle closes the window when it is current, otherwise acts like Show.
					if (UIWindow.current == window)
					{
						UIWindow.Close();
					}
					else
					{
						if (eraseHistory) UIWindow.Close();
						UIWindow.Show(window);
					}
				}
				break;
			}
		}
	}
}
