// Stand-in for NGUI's NGUIText (NGUI can't be had here): written from the game's calls.
using System.Text;
using UnityEngine;

/// <summary>
/// NGUI's text markup ("BBCode"): [RRGGBB] and [RRGGBBAA] colors closed by [-], [b] [i] [u] [s] [c] [sub] [sup] and their
/// closing forms, [url=X]...[/url] links.
/// </summary>

static public class NGUIText
{
	/// <summary>
	/// Whether a markup symbol starts at the index; if so the index moves past it.
	/// </summary>

	static public bool ParseSymbol (string text, ref int index)
	{
		int len = SymbolLength(text, index);
		if (len == 0) return false;
		index += len;
		return true;
	}

	/// <summary>
	/// Length of the markup symbol that starts at the index (0 if none).
	/// </summary>

	static int SymbolLength (string text, int index)
	{
		if (text == null || index < 0 || index >= text.Length || text[index] != '[') return 0;
		int end = text.IndexOf(']', index + 1);
		if (end == -1) return 0;
		string inner = text.Substring(index + 1, end - index - 1);

		switch (inner)
		{
			case "-": case "b": case "i": case "u": case "s": case "c": case "sub": case "sup":
			case "/b": case "/i": case "/u": case "/s": case "/c": case "/sub": case "/sup": case "/url":
			return inner.Length + 2;
		}

		if (inner.StartsWith("url=")) return inner.Length + 2;

		if (inner.Length == 6 || inner.Length == 8)
		{
			for (int i = 0; i < inner.Length; ++i) if (HexValue(inner[i]) < 0) return 0;
			return inner.Length + 2;
		}
		return 0;
	}

	static int HexValue (char ch)
	{
		if (ch >= '0' && ch <= '9') return ch - '0';
		if (ch >= 'a' && ch <= 'f') return ch - 'a' + 10;
		if (ch >= 'A' && ch <= 'F') return ch - 'A' + 10;
		return -1;
	}

	/// <summary>
	/// The text without its markup symbols.
	/// </summary>

	static public string StripSymbols (string text)
	{
		if (string.IsNullOrEmpty(text)) return text;
		StringBuilder sb = null;

		for (int i = 0; i < text.Length; )
		{
			int len = SymbolLength(text, i);

			if (len > 0)
			{
				if (sb == null) sb = new StringBuilder(text, 0, i, text.Length);
				i += len;
			}
			else
			{
				if (sb != null) sb.Append(text[i]);
				++i;
			}
		}
		return (sb == null) ? text : sb.ToString();
	}

	/// <summary>
	/// The color as RRGGBB hexadecimal (no brackets).
	/// </summary>

	static public string EncodeColor (Color c)
	{
		Color32 c32 = c;
		return c32.r.ToString("X2") + c32.g.ToString("X2") + c32.b.ToString("X2");
	}

	/// <summary>
	/// The text wrapped in the color's markup: [RRGGBB]text[-].
	/// </summary>

	static public string EncodeColor (string text, Color c) { return "[" + EncodeColor(c) + "]" + text + "[-]"; }

	/// <summary>
	/// Read an RRGGBB (or RRGGBBAA) hexadecimal color at the offset. Anything that isn't hex reads as 0.
	/// </summary>

	static public Color ParseColor (string text, int offset = 0)
	{
		if (text == null) return Color.black;
		bool withAlpha = text.Length >= offset + 8 && HexValue(text[offset + 6]) >= 0 && HexValue(text[offset + 7]) >= 0;
		float r = HexByte(text, offset) / 255f;
		float g = HexByte(text, offset + 2) / 255f;
		float b = HexByte(text, offset + 4) / 255f;
		float a = withAlpha ? HexByte(text, offset + 6) / 255f : 1f;
		return new Color(r, g, b, a);
	}

	static int HexByte (string text, int offset)
	{
		int hi = (offset < text.Length) ? HexValue(text[offset]) : 0;
		int lo = (offset + 1 < text.Length) ? HexValue(text[offset + 1]) : 0;
		return (Mathf.Max(hi, 0) << 4) | Mathf.Max(lo, 0);
	}

	/// <summary>
	/// The target of the Nth [url=X] link in the text, 1 the first (null if there is none).
	/// </summary>

	static public string GetUrl (string text, int n)
	{
		if (string.IsNullOrEmpty(text)) return null;
		int start = -1;

		for (int i = 0; i < n; ++i)
		{
			start = text.IndexOf("[url=", start + 1);
			if (start == -1) return null;
		}
		int end = text.IndexOf(']', start);
		if (end == -1) return null;
		return text.Substring(start + 5, end - start - 5);
	}
}
