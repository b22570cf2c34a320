// Stand-in for NGUI's UILabel (NGUI can't be had here): written from the game's calls.
using UnityEngine;

/// <summary>
/// A text widget. The text keeps its markup (see NGUIText); nothing is laid out here, so a position inside the text
/// can't be told: GetUrlAtPosition gives the link that a click-link line points at, else the first link of the text.
/// </summary>

public class UILabel : UIWidget
{
	[SerializeField] string mText = "";
	[SerializeField] int mFontSize = 16;

	/// <summary>
	/// Whether markup is read as markup (else shown as it is).
	/// </summary>

	public bool supportEncoding = true;

	/// <summary>
	/// Extra space between the characters and between the lines.
	/// </summary>

	public int spacingX = 0;
	public int spacingY = 0;

	/// <summary>
	/// The label's text, with its markup.
	/// </summary>

	public string text
	{
		get { return mText; }
		set
		{
			if (value == null) value = "";
			if (mText != value) { mText = value; MarkAsChanged(); }
		}
	}

	/// <summary>
	/// Size of the font in pixels.
	/// </summary>

	public int fontSize { get { return mFontSize; } set { mFontSize = Mathf.Max(1, value); MarkAsChanged(); } }

	/// <summary>
	/// The text as shown: without its markup when markup is supported.
	/// </summary>

	public string processedText { get { return supportEncoding ? NGUIText.StripSymbols(mText) : mText; } }

	/// <summary>
	/// Lay the text out now (nothing to do without a font; kept for the callers).
	/// </summary>

	public void ProcessText () { MarkAsChanged(); }

	/// <summary>
	/// The link under the specified world position. With no layout, that is the Nth [url=X] of the text while a
	/// `click-link N` line points at this label, else the first (null if there is none).
	/// </summary>

	public string GetUrlAtPosition (Vector3 worldPos)
	{
		return NGUIText.GetUrl(mText, (Pointer.link > 0 && Pointer.target == gameObject) ? Pointer.link : 1);
	}
}
