using UnityEngine;

/// <summary>
/// Helper script that displays info about Steam.
/// </summary>

[RequireComponent(typeof(UILabel))]
public class UISteamInfo : MonoBehaviour { void Start () {
    UILabel lbl = GetComponent<UILabel>();

    if (Steam.isActive) lbl.text = "Steam Version";
    else lbl.text = string.Empty; } }
