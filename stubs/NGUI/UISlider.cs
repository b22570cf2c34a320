// Stand-in for NGUI's UISlider (NGUI can't be had here): written from the game's calls.
using UnityEngine;

/// <summary>
/// A progress bar the player sets. With no dragging here, the arrow keys move a selected slider (click it first, then
/// `key RightArrow` / `key LeftArrow` in an input script): one step, or a tenth where there are no steps.
/// </summary>

public class UISlider : UIProgressBar
{
	void OnKey (KeyCode key)
	{
		if (!enabled) return;
		float step = (numberOfSteps > 1) ? 1f / (numberOfSteps - 1) : 0.1f;
		if (key == KeyCode.RightArrow || key == KeyCode.UpArrow) value = value + step;
		else if (key == KeyCode.LeftArrow || key == KeyCode.DownArrow) value = value - step;
	}
}
