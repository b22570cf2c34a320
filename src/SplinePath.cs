using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A path drawn on the water through a list of points. Its alpha eases toward the target alpha,
/// and every path is also faded by the global alpha.
/// </summary>

public class SplinePath : MonoBehaviour
{
	/// <summary>
	/// Alpha applied to all paths.
	/// </summary>

	static public float globalAlpha = 1f;

	public Texture2D texture;
	public Shader shader;

	/// <summary>
	/// Alpha the path fades toward.
	/// </summary>

	[System.NonSerialized] public float targetAlpha = 1f;

	/// <summary>
	/// Current alpha of the path, not counting the global alpha.
	/// </summary>

	[System.NonSerialized] public float alpha = 0f;

	/// <summary>
	/// Points the path goes through.
	/// </summary>

	[System.NonSerialized] public List<Vector3> points = new List<Vector3>();

	/// <summary>
	/// Alpha the path is shown with.
	/// </summary>

	public float finalAlpha { get { return alpha * globalAlpha; } }

	/// <summary>
	/// Remove all points.
	/// </summary>

	public void Clear () { points.Clear(); }

	/// <summary>
	/// Add a point to the end of the path.
	/// </summary>

	public void Add (Vector3 pos) { points.Add(pos); }

	/// <summary>
	/// Position along the path's Catmull-Rom spline: segment index plus the fraction within it.
	/// </summary>

	public Vector3 Sample (float t)
	{
		int count = points.Count;
		if (count == 0) return transform.position;
		if (count == 1) return points[0];

		t = Mathf.Clamp(t, 0f, count - 1);
		int i = Mathf.Min(Mathf.FloorToInt(t), count - 2);
		float f = t - i;

		Vector3 p0 = points[Mathf.Max(i - 1, 0)];
		Vector3 p1 = points[i];
		Vector3 p2 = points[i + 1];
		Vector3 p3 = points[Mathf.Min(i + 2, count - 1)];

		float f2 = f * f, f3 = f2 * f;
		return 0.5f * ((2f * p1) + (p2 - p0) * f + (2f * p0 - 5f * p1 + 4f * p2 - p3) * f2 + (3f * p1 - p0 - 3f * p2 + p3) * f3);
	}

	void Update () { alpha = Mathf.MoveTowards(alpha, targetAlpha, Time.deltaTime * 2f); }
}
