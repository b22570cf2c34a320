// Stand-in for NGUI's UISprite (NGUI can't be had here): written from the game's calls.
using UnityEngine;

/// <summary>
/// A widget drawing a named sprite of an atlas; fillAmount is how much of it is drawn (timers).
/// </summary>

public class UISprite : UIWidget
{
	[SerializeField] string mSpriteName = "";
	[SerializeField] float mFillAmount = 1f;

	/// <summary>
	/// The atlas the sprite comes from (an opaque holder here).
	/// </summary>

	public Object atlas;

	/// <summary>
	/// Name of the sprite in the atlas.
	/// </summary>

	public string spriteName
	{
		get { return mSpriteName; }
		set { if (mSpriteName != value) { mSpriteName = value; MarkAsChanged(); } }
	}

	/// <summary>
	/// How much of the sprite is drawn, 0 to 1.
	/// </summary>

	public float fillAmount
	{
		get { return mFillAmount; }
		set
		{
			float v = Mathf.Clamp01(value);
			if (mFillAmount != v) { mFillAmount = v; MarkAsChanged(); }
		}
	}
}
