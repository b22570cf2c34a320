// Stand-in for NGUI's UIGrid (NGUI can't be had here): written from the game's calls.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lays its children out in cells, in the order of its sorting (by name, by position, or custom). Reposition() places
/// them; setting repositionNow places them on the next update.
/// </summary>

public class UIGrid : MonoBehaviour
{
	public enum Arrangement
	{
		Horizontal,
		Vertical,
	}

	public enum Sorting
	{
		None,
		Alphabetic,
		Horizontal,
		Vertical,
		Custom,
	}

	public delegate void OnReposition ();

	public Arrangement arrangement = Arrangement.Horizontal;
	public Sorting sorting = Sorting.None;

	/// <summary>
	/// Cells per line (0: one line).
	/// </summary>

	public int maxPerLine = 0;
	public float cellWidth = 200f;
	public float cellHeight = 200f;

	/// <summary>
	/// Whether children move to their cells with SpringPosition rather than at once.
	/// </summary>

	public bool animateSmoothly = false;

	/// <summary>
	/// Whether inactive children are left out.
	/// </summary>

	public bool hideInactive = true;

	/// <summary>
	/// Set to reposition on the next update.
	/// </summary>

	public bool repositionNow = false;

	/// <summary>
	/// Called after each reposition.
	/// </summary>

	public OnReposition onReposition;

	/// <summary>
	/// Comparison used by Sorting.Custom.
	/// </summary>

	public System.Comparison<Transform> onCustomSort;

	/// <summary>
	/// The children to lay out, in their sorted order.
	/// </summary>

	public List<Transform> GetChildList ()
	{
		Transform myTrans = transform;
		List<Transform> list = new List<Transform>();

		for (int i = 0; i < myTrans.childCount; ++i)
		{
			Transform t = myTrans.GetChild(i);
			if (!hideInactive || t.gameObject.activeSelf) list.Add(t);
		}

		System.Comparison<Transform> cmp = null;
		if (sorting == Sorting.Alphabetic) cmp = SortByName;
		else if (sorting == Sorting.Horizontal) cmp = SortHorizontal;
		else if (sorting == Sorting.Vertical) cmp = SortVertical;
		else if (sorting == Sorting.Custom) cmp = onCustomSort;
		if (cmp != null) StableSort(list, cmp);
		return list;
	}

	static public int SortByName (Transform a, Transform b) { return string.CompareOrdinal(a.name, b.name); }
	static public int SortHorizontal (Transform a, Transform b) { return a.localPosition.x.CompareTo(b.localPosition.x); }
	static public int SortVertical (Transform a, Transform b) { return b.localPosition.y.CompareTo(a.localPosition.y); }

	static void StableSort (List<Transform> list, System.Comparison<Transform> cmp)
	{
		// Insertion sort: keeps the order of equal children, as the callers expect of a grid
		for (int i = 1; i < list.Count; ++i)
		{
			Transform t = list[i];
			int j = i - 1;
			while (j >= 0 && cmp(list[j], t) > 0) { list[j + 1] = list[j]; --j; }
			list[j + 1] = t;
		}
	}

	/// <summary>
	/// Place the children in their cells now.
	/// </summary>

	public virtual void Reposition ()
	{
		repositionNow = false;
		List<Transform> list = GetChildList();
		int x = 0, y = 0;

		for (int i = 0; i < list.Count; ++i)
		{
			Transform t = list[i];
			float depth = t.localPosition.z;
			Vector3 pos = (arrangement == Arrangement.Horizontal) ?
				new Vector3(cellWidth * x, -cellHeight * y, depth) :
				new Vector3(cellWidth * y, -cellHeight * x, depth);

			if (animateSmoothly) SpringPosition.Begin(t.gameObject, pos, 15f);
			else t.localPosition = pos;

			if (++x >= maxPerLine && maxPerLine > 0)
			{
				x = 0;
				++y;
			}
		}
		if (onReposition != null) onReposition();
	}

	protected virtual void Start () { Reposition(); }

	protected virtual void Update () { if (repositionNow) Reposition(); }
}
