using UnityEngine;

/// <summary>
/// Attach to a camera to remove it's event processing flag, keeping the "mouse down" from being processed.
/// </summary>

[RequireComponent(typeof(Camera))]
public class RemoveOnMouseEvents : MonoBehaviour
{
	void Start ()
	{
		camera.eventMask = 0;
		Destroy(this);
	}
}
