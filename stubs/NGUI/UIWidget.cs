// Stand-in for NGUI's UIWidget (NGUI can't be had here): written from the game's calls.
using UnityEngine;

/// <summary>
/// A drawn UI element: color (its alpha is the widget's alpha), depth, size and pivot.
/// </summary>

public class UIWidget : UIRect
{
	public enum Pivot
	{
		TopLeft,
		Top,
		TopRight,
		Left,
		Center,
		Right,
		BottomLeft,
		Bottom,
		BottomRight,
	}

	[SerializeField] protected Color mColor = Color.white;
	[SerializeField] protected int mDepth = 0;
	[SerializeField] protected int mWidth = 100;
	[SerializeField] protected int mHeight = 100;
	[SerializeField] protected Pivot mPivot = Pivot.Center;
	int mChangeCount = 0;

	/// <summary>
	/// Tint of the widget.
	/// </summary>

	public Color color { get { return mColor; } set { if (mColor != value) { mColor = value; MarkAsChanged(); } } }

	/// <summary>
	/// Transparency: the color's alpha.
	/// </summary>

	public override float alpha
	{
		get { return mColor.a; }
		set { float a = Mathf.Clamp01(value); if (mColor.a != a) { mColor.a = a; MarkAsChanged(); } }
	}

	/// <summary>
	/// Drawing order within the panel.
	/// </summary>

	public int depth { get { return mDepth; } set { mDepth = value; } }

	/// <summary>
	/// Width in pixels (at least 2).
	/// </summary>

	public int width { get { return mWidth; } set { mWidth = Mathf.Max(2, value); MarkAsChanged(); } }

	/// <summary>
	/// Height in pixels (at least 2).
	/// </summary>

	public int height { get { return mHeight; } set { mHeight = Mathf.Max(2, value); MarkAsChanged(); } }

	/// <summary>
	/// Which point of the rectangle the position refers to.
	/// </summary>

	public Pivot pivot { get { return mPivot; } set { mPivot = value; MarkAsChanged(); } }

	/// <summary>
	/// Size as a vector.
	/// </summary>

	public Vector2 localSize { get { return new Vector2(mWidth, mHeight); } }

	/// <summary>
	/// Whether the widget is shown (enabled, active and not fully transparent).
	/// </summary>

	public bool isVisible { get { return enabled && gameObject.activeInHierarchy && finalAlpha > 0.001f; } }

	/// <summary>
	/// How many times the widget has been changed (nothing is drawn here; kept for inspection).
	/// </summary>

	public int changeCount { get { return mChangeCount; } }

	/// <summary>
	/// Note that the widget must be redrawn.
	/// </summary>

	public virtual void MarkAsChanged () { ++mChangeCount; }
}
