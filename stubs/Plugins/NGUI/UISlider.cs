// Stand-in for NGUI's UISlider: a progress bar the user can drag.
/// <summary>
/// Slider (a progress bar the user sets).
/// </summary>

public class UISlider : UIProgressBar { }
