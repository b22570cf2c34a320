// Stand-in for NGUI's UIRect (NGUI can't be had here): written from the game's calls.
using UnityEngine;

/// <summary>
/// Base of the things that are drawn in a UI rectangle (widgets and panels): they have an alpha.
/// </summary>

public class UIRect : MonoBehaviour
{
	protected float mAlpha = 1f;
	Transform mTrans;

	/// <summary>
	/// Transparency, 0 to 1.
	/// </summary>

	public virtual float alpha { get { return mAlpha; } set { mAlpha = Mathf.Clamp01(value); } }

	/// <summary>
	/// The object's transform.
	/// </summary>

	public Transform cachedTransform { get { if (mTrans == null) mTrans = transform; return mTrans; } }

	/// <summary>
	/// The object itself.
	/// </summary>

	public GameObject cachedGameObject { get { return gameObject; } }

	/// <summary>
	/// Alpha multiplied by the alphas of the UI rectangles above it.
	/// </summary>

	public float finalAlpha
	{
		get
		{
			float a = alpha;
			Transform t = cachedTransform.parent;

			while (t != null)
			{
				UIRect r = t.GetComponent<UIRect>();
				if (r != null) { a *= r.alpha; break; }
				t = t.parent;
			}
			return a;
		}
	}

	/// <summary>
	/// Re-apply the anchors (messages broadcast by the game reach every UI rectangle; with no layout here, nothing moves).
	/// </summary>

	public virtual void UpdateAnchors () { }

	/// <summary>
	/// Reset and re-apply the anchors (as UpdateAnchors).
	/// </summary>

	public void ResetAndUpdateAnchors () { UpdateAnchors(); }

	protected virtual void Awake () { UICamera.Install(); }
}
