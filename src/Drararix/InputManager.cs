using UnityEngine;

namespace Drararix
{
	/// <summary>
	/// The player's movement input, read from Unity's Input: the keyboard's movement keys and a controller's sticks.
	/// </summary>

	static public class InputManager
	{
		/// <summary>
		/// Strength of the last vibration requested (0 to 1). No controller rumbles here; the value is kept.
		/// </summary>

		static public float vibration = 0f;

		/// <summary>
		/// Movement axes: X steers (right is positive), Y moves forward (positive) or backward.
		/// </summary>

		static public Vector3 moveAxis { get { return new Vector3(Input.GetAxis("Horizontal"), Input.GetAxis("Vertical"), 0f); } }

		/// <summary>
		/// Whether the brake key is held.
		/// </summary>

		static public bool brake { get { return Input.GetKey(KeyCode.Space); } }

		/// <summary>
		/// The controller's left stick.
		/// </summary>

		static public Vector2 leftThumb { get { return new Vector2(Input.GetAxis("Left Stick X"), Input.GetAxis("Left Stick Y")); } }

		/// <summary>
		/// Screen position of the primary touch or the mouse.
		/// </summary>

		static public Vector3 primaryTouch { get { return Input.mousePosition; } }

		/// <summary>
		/// Vibrate the controller with the specified strength.
		/// </summary>

		static public void Vibrate (float strength) { vibration = Mathf.Clamp01(strength); }
	}
}
