// Stand-in for NGUI's UIDragDropContainer (NGUI can't be had here): written from the game's calls.
using UnityEngine;

/// <summary>
/// A surface drag-and-drop items can be dropped on: they become children of its reparent target.
/// </summary>

public class UIDragDropContainer : MonoBehaviour
{
	/// <summary>
	/// Where dropped items go (this object if not set).
	/// </summary>

	public Transform reparentTarget;

	protected virtual void Start ()
	{
		if (reparentTarget == null) reparentTarget = transform;
	}
}
