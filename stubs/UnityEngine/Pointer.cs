// Stand-in for the mouse (the engine can't be had here): the input script's click, click-link, rclick, hover and click-at
// lines set it for exactly one frame, before Update; NGUI's UICamera reads it.

namespace UnityEngine
{
/// <summary>
/// The mouse device.
/// </summary>

static public class Pointer
{
	/// <summary>
	/// What the mouse does this frame.
	/// </summary>

	public enum Kind
	{
		None,
		Click,
		RightClick,
		Hover,
		ClickAt,
	}

	/// <summary>
	/// What the mouse does this frame.
	/// </summary>

	static public Kind kind = Kind.None;

	/// <summary>
	/// The object named by the line's path (null for ClickAt).
	/// </summary>

	static public GameObject target;

	/// <summary>
	/// For ClickAt: (X, terrain or water height, Z).
	/// </summary>

	static public Vector3 worldPoint;

	/// <summary>
	/// For Click: which link of the target's text the mouse is on (1 the first), from a click-link line; 0 for a plain click.
	/// </summary>

	static public int link;

	/// <summary>
	/// What the mouse rests over after the line that pointed at it (none after a click on the world).
	/// </summary>

	static public GameObject over;

	/// <summary>
	/// Back to no action (end of every frame).
	/// </summary>

	static internal void Clear ()
	{
		if (kind == Kind.ClickAt) over = null;
		else if (target != null) over = target;
		kind = Kind.None;
		target = null;
		worldPoint = Vector3.zero;
		link = 0;
	}
}
}
