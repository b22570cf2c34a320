// Stand-in for UnityEngine's Screen (the engine can't be had here): written from the game's calls.
// A fixed-size virtual screen; the settings are kept only.

namespace UnityEngine
{
/// <summary>
/// The virtual screen.
/// </summary>

static public class Screen
{
	static int mWidth = 1280;
	static int mHeight = 720;

	static public int width { get { return mWidth; } }
	static public int height { get { return mHeight; } }
	static public float dpi { get { return 96f; } }

	/// <summary>
	/// Kept only.
	/// </summary>

	static public bool fullScreen = false;

	/// <summary>
	/// Kept only.
	/// </summary>

	static public bool showCursor = true;

	/// <summary>
	/// Kept only.
	/// </summary>

	static public bool lockCursor = false;

	/// <summary>
	/// Kept only.
	/// </summary>

	static public int sleepTimeout = -2;

	/// <summary>
	/// Change the virtual screen's size.
	/// </summary>

	static public void SetResolution (int width, int height, bool fullscreen)
	{
		mWidth = width;
		mHeight = height;
		fullScreen = fullscreen;
	}

	static public void SetResolution (int width, int height, bool fullscreen, int preferredRefreshRate) { SetResolution(width, height, fullscreen); }
}
}
