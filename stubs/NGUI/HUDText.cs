// Stand-in for the HUDText add-on of NGUI (it can't be had here): written from the game's calls.
using UnityEngine;

/// <summary>
/// Floating text over a unit. Nothing floats here: each text goes to the screen device as "HUD OBJECT: TEXT", OBJECT being
/// the name of what the HUD follows (UIFollowTarget) or else of the object the HUD sits on. Numbers show with their sign.
/// </summary>

public class HUDText : MonoBehaviour
{
	/// <summary>
	/// Whether any text is on show (none is kept here).
	/// </summary>

	public bool isVisible { get { return false; } }

	/// <summary>
	/// Show the text (or number) in the color for the duration.
	/// </summary>

	public void Add (object obj, Color c, float stayDuration = 0f)
	{
		if (!enabled || obj == null) return;
		string text;

		if (obj is float || obj is int || obj is double)
		{
			float val = System.Convert.ToSingle(obj);
			int rounded = Mathf.RoundToInt(val);
			text = (rounded > 0 ? "+" : "") + rounded;
		}
		else text = NGUIText.StripSymbols(obj.ToString());

		UIFollowTarget follow = NGUITools.FindInParents<UIFollowTarget>(gameObject);
		string owner = (follow != null && follow.target != null) ? follow.target.name : (transform.parent != null) ? transform.parent.name : name;
		if (Engine.output != null) Engine.output.WriteLine("HUD " + owner + ": " + text);
	}

	/// <summary>
	/// Show the localized text of the key.
	/// </summary>

	public void AddLocalized (string key, Color c, float stayDuration) { Add(Localization.Get(key), c, stayDuration); }
}
