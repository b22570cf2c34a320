using UnityEngine;

/// <summary>
/// Interpolation helpers.
/// </summary>

static public class Interpolation
{
	/// <summary>
	/// Bilinearly sample a pixel array (rows of 'width' pixels, 'height' rows) at the normalized coordinates X and Y (0 to 1).
	/// </summary>

	static public Color Sample (Color[] pixels, int width, int height, float x, float y)
	{
		x = Mathf.Clamp01(x) * (width - 1);
		y = Mathf.Clamp01(y) * (height - 1);

		int x0 = Mathf.FloorToInt(x);
		int y0 = Mathf.FloorToInt(y);
		int x1 = Mathf.Min(x0 + 1, width - 1);
		int y1 = Mathf.Min(y0 + 1, height - 1);
		float fx = x - x0;
		float fy = y - y0;

		Color bottom = Color.Lerp(pixels[y0 * width + x0], pixels[y0 * width + x1], fx);
		Color top = Color.Lerp(pixels[y1 * width + x0], pixels[y1 * width + x1], fx);
		return Color.Lerp(bottom, top, fy);
	}
}
