// Stand-in for NGUI's TweenColor (NGUI can't be had here): written from the game's calls.
using UnityEngine;

/// <summary>
/// Tweens the color of the object's widget, else of its renderer's material.
/// </summary>

public class TweenColor : UITweener
{
	public Color from = Color.white;
	public Color to = Color.white;

	/// <summary>
	/// The color being tweened.
	/// </summary>

	public Color value
	{
		get
		{
			UIWidget w = GetComponent<UIWidget>();
			if (w != null) return w.color;
			Renderer ren = GetComponent<Renderer>();
			return (ren != null && ren.sharedMaterial != null) ? ren.sharedMaterial.color : Color.white;
		}
		set
		{
			UIWidget w = GetComponent<UIWidget>();
			if (w != null) { w.color = value; return; }
			Renderer ren = GetComponent<Renderer>();
			if (ren != null && ren.material != null) ren.material.color = value;
		}
	}

	protected override void OnUpdate (float factor, bool isFinished) { value = Color.Lerp(from, to, factor); }

	/// <summary>
	/// Tween the object's color from its current value to the specified one.
	/// </summary>

	static public TweenColor Begin (GameObject go, float duration, Color color)
	{
		TweenColor comp = UITweener.Begin<TweenColor>(go, duration);
		comp.from = comp.value;
		comp.to = color;

		if (duration <= 0f)
		{
			comp.Sample(1f, true);
			comp.enabled = false;
		}
		return comp;
	}
}
