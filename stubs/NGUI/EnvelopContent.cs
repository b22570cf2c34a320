// Stand-in for NGUI's EnvelopContent (NGUI can't be had here): written from the game's calls.
using UnityEngine;

/// <summary>
/// Sizes the object's widget to hold the widgets under the target root (plus padding).
/// </summary>

public class EnvelopContent : MonoBehaviour
{
	/// <summary>
	/// Root of the content (this object if not set).
	/// </summary>

	public Transform targetRoot;

	public int padLeft = 0;
	public int padRight = 0;
	public int padBottom = 0;
	public int padTop = 0;

	void Start () { Execute(); }

	/// <summary>
	/// Resize the widget to the content now.
	/// </summary>

	public void Execute ()
	{
		UIWidget w = GetComponent<UIWidget>();
		if (w == null) return;
		Transform root = (targetRoot != null) ? targetRoot : transform;
		bool any = false;
		float minX = 0f, maxX = 0f, minY = 0f, maxY = 0f;

		foreach (UIWidget c in root.GetComponentsInChildren<UIWidget>(false))
		{
			if (c == w) continue;
			Vector3 p = transform.InverseTransformPoint(c.cachedTransform.position);
			float hw = c.width * 0.5f, hh = c.height * 0.5f;

			if (!any)
			{
				any = true;
				minX = p.x - hw; maxX = p.x + hw; minY = p.y - hh; maxY = p.y + hh;
			}
			else
			{
				minX = Mathf.Min(minX, p.x - hw); maxX = Mathf.Max(maxX, p.x + hw);
				minY = Mathf.Min(minY, p.y - hh); maxY = Mathf.Max(maxY, p.y + hh);
			}
		}

		if (!any) return;
		w.width = Mathf.RoundToInt(maxX - minX) + padLeft + padRight;
		w.height = Mathf.RoundToInt(maxY - minY) + padBottom + padTop;
	}
}
