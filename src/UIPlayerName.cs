using UnityEngine;

/// <summary>
/// Displays the player's name with symbols stripped.
/// </summary>

[RequireComponent(typeof(UILabel))]
public class UIPlayerName : MonoBehaviour
{
	void OnEnable () { GetComponent<UILabel>().text = NGUIText.StripSymbols(TNManager.playerName); }
}
