// Stand-in for NGUI's TweenAlpha (NGUI can't be had here): written from the game's calls.
using UnityEngine;

/// <summary>
/// Tweens the alpha of the object's widget or panel (UIRect), else of its renderer's material color.
/// </summary>

public class TweenAlpha : UITweener
{
	public float from = 1f;
	public float to = 1f;

	UIRect mRect;
	bool mCached = false;

	void Cache ()
	{
		mCached = true;
		mRect = GetComponent<UIRect>();
	}

	/// <summary>
	/// The alpha being tweened.
	/// </summary>

	public float value
	{
		get
		{
			if (!mCached) Cache();
			if (mRect != null) return mRect.alpha;
			Renderer ren = GetComponent<Renderer>();
			return (ren != null && ren.sharedMaterial != null) ? ren.sharedMaterial.color.a : 1f;
		}
		set
		{
			if (!mCached) Cache();
			if (mRect != null) { mRect.alpha = value; return; }
			Renderer ren = GetComponent<Renderer>();

			if (ren != null && ren.material != null)
			{
				Color c = ren.material.color;
				c.a = value;
				ren.material.color = c;
			}
		}
	}

	protected override void OnUpdate (float factor, bool isFinished) { value = Mathf.Lerp(from, to, factor); }

	/// <summary>
	/// Tween the object's alpha from its current value to the specified one.
	/// </summary>

	static public TweenAlpha Begin (GameObject go, float duration, float alpha)
	{
		TweenAlpha comp = UITweener.Begin<TweenAlpha>(go, duration);
		comp.from = comp.value;
		comp.to = alpha;

		if (duration <= 0f)
		{
			comp.Sample(1f, true);
			comp.enabled = false;
		}
		return comp;
	}
}
