// Stand-in for NGUI's UIRoot (NGUI can't be had here): written from the game's calls.
using UnityEngine;

/// <summary>
/// Top of a UI hierarchy: the screen height range the UI is scaled to.
/// </summary>

public class UIRoot : MonoBehaviour
{
	public int minimumHeight = 320;
	public int maximumHeight = 1536;
	public int manualHeight = 720;

	/// <summary>
	/// Height the UI is laid out in: the screen height kept within the range.
	/// </summary>

	public int activeHeight { get { return Mathf.Clamp(Screen.height, minimumHeight, maximumHeight); } }

	/// <summary>
	/// Apply the height range now (the UI's scale follows activeHeight; nothing is drawn here). Anchors are updated by
	/// broadcasting UpdateAnchors if asked.
	/// </summary>

	public void UpdateScale (bool updateAnchors = true)
	{
		if (updateAnchors) BroadcastMessage("UpdateAnchors", SendMessageOptions.DontRequireReceiver);
	}

	void Awake () { UICamera.Install(); }
}
