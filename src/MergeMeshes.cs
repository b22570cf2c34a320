using UnityEngine;

/// <summary>
/// Merges the active pieces under this object into one: their combined bounds, to which the box collider
/// on this object (if any) is fitted. It must be merged again whenever pieces are turned on or off.
/// </summary>

public class MergeMeshes : MonoBehaviour
{
	/// <summary>
	/// World-space bounds of the merged pieces.
	/// </summary>

	[System.NonSerialized] public Bounds bounds;

	/// <summary>
	/// Number of pieces merged.
	/// </summary>

	[System.NonSerialized] public int count = 0;

	void Start () { Merge(true); }

	/// <summary>
	/// Merge the active pieces, optionally refitting the collider.
	/// </summary>

	public void Merge (bool updateCollider)
	{
		Renderer[] rens = GetComponentsInChildren<Renderer>();
		count = rens.Length;
		if (count == 0) return;

		bounds = rens[0].bounds;
		for (int i = 1; i < count; ++i) bounds.Encapsulate(rens[i].bounds);

		if (updateCollider)
		{
			BoxCollider bc = GetComponent<BoxCollider>();

			if (bc != null)
			{
				bc.center = transform.InverseTransformPoint(bounds.center);
				bc.size = bounds.size;
			}
		}
	}
}
