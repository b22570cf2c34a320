// Stand-in for NGUI's UIProgressBar (NGUI can't be had here): written from the game's calls.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A bar filled from 0 to 1, optionally in steps. Every change runs onChange with UIProgressBar.current set.
/// </summary>

public class UIProgressBar : MonoBehaviour
{
	/// <summary>
	/// The bar whose onChange is running.
	/// </summary>

	static public UIProgressBar current;

	/// <summary>
	/// Widget drawn filled to the value (optional): a sprite's fillAmount follows the value.
	/// </summary>

	public UIWidget foregroundWidget;

	/// <summary>
	/// Number of values the bar may take (0 or 1: any value).
	/// </summary>

	public int numberOfSteps = 0;

	/// <summary>
	/// Delegates run when the value changes.
	/// </summary>

	public List<EventDelegate> onChange = new List<EventDelegate>();

	[SerializeField] protected float mValue = 1f;

	/// <summary>
	/// The value, 0 to 1 (snapped to the steps).
	/// </summary>

	public float value
	{
		get { return Snap(mValue); }
		set
		{
			float before = Snap(mValue);
			mValue = Mathf.Clamp01(value);
			float after = this.value;
			if (before == after) return;
			// Any UISprite gets fillAmount here, while NGUI resizes other foregrounds and sprites
			// that aren't filled.
			UISprite sp = foregroundWidget as UISprite;
			if (sp != null) sp.fillAmount = after;
			UIProgressBar prev = current;
			current = this;
			try { EventDelegate.Execute(onChange); }
			finally { current = prev; }
		}
	}

	float Snap (float v)
	{
		if (numberOfSteps > 1) return Mathf.Round(v * (numberOfSteps - 1)) / (numberOfSteps - 1);
		return v;
	}

	protected virtual void Awake () { UICamera.Install(); }
}
