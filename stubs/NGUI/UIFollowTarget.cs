// Stand-in for the UIFollowTarget of NGUI's HUDText add-on (it can't be had here): written from the game's calls.
using UnityEngine;

/// <summary>
/// Keeps a UI object over a world target. With no screen projection here, the object takes the target's world position.
/// </summary>

public class UIFollowTarget : MonoBehaviour
{
	/// <summary>
	/// The world object followed.
	/// </summary>

	public Transform target;

	public Camera gameCamera;
	public Camera uiCamera;

	/// <summary>
	/// Whether the object's children are hidden while the target is not visible.
	/// </summary>

	public bool disableIfInvisible = true;

	void LateUpdate ()
	{
		if (target != null) transform.position = target.position;
	}
}
