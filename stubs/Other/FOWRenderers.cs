// Stand-in for the fog-of-war system's FOWRenderers (third-party, can't be had here): written from Projectile's use of it.
// It shows this object's renderers only while its position is visible through the fog.
using UnityEngine;

/// <summary>
/// Hides the renderers under this object while it stands in the fog.
/// </summary>

public class FOWRenderers : MonoBehaviour
{
	bool mVisible = true;
	float mNextUpdate = 0f;

	/// <summary>
	/// Whether the object is currently visible through the fog.
	/// </summary>

	public bool isVisible { get { return mVisible; } }

	void Update ()
	{
		if (mNextUpdate > Time.time) return;
		mNextUpdate = Time.time + 0.1f;
		bool vis = FOWSystem.IsVisible(transform.position);
		if (vis == mVisible) return;
		mVisible = vis;
		Renderer[] rens = GetComponentsInChildren<Renderer>();
		for (int i = 0; i < rens.Length; ++i) rens[i].enabled = vis;
	}
}
