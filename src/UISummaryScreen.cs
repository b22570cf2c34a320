using UnityEngine;
using System;

/// <summary>
/// This script controls a simple match summary screen showing the player's achievements.
/// </summary>

public class UISummaryScreen : MonoBehaviour
{
	public UIPanel panel;
	public UIWidget container;
	public UIGrid grid;
	public GameObject row;

	static UISummaryScreen mInst;
	[System.NonSerialized] int mHeight;

	void Awake() { mInst = this; }
	/// <summary>
	/// Height of the container with a single row; each further player adds one grid cell to it.
	/// </summary>
	void Start () { mHeight = container.height; }
	void OnDestroy () { mInst = null; }

	/// <summary>
	/// Update the stats of the specified player.
	/// </summary>

	static public void UpdateRow (GamePlayer p)
	{
		if (mInst != null && NGUITools.GetActive(mInst.panel))
		{
			Transform t = mInst.grid.transform;

			// Every grid child must carry a UISummaryRow, or this lookup throws.
			foreach (Transform tr in t)
			{
				UISummaryRow s = tr.GetComponent<UISummaryRow>();

				if (s.player == p)
				{
					s.UpdateStats();
					break;
				}
			}
		}
	}

	/// <summary>
	/// Show the summary screen, updating all of the information in it.
	/// </summary>

	static public void Show () { if (mInst != null) mInst.ShowNow(); }

	[ContextMenu("Show")]
	void ShowNow ()
	{
		// With no players the existing rows are kept as they are.
		if (GamePlayer.list.size == 0) return;

		GameObject go = grid.gameObject;
		NGUITools.DestroyChildren(grid.transform);
		int count = 0;

		for (int i = 0; i < GamePlayer.list.size; ++i)
		{
			GamePlayer p = GamePlayer.list[i];

			// Don't show observers
			if (p.isObserver) continue;

			GameObject child = NGUITools.AddChild(go, row);
			UISummaryRow s = child.GetComponent<UISummaryRow>();
			s.player = p;
			s.UpdateStats();
			++count;
		}

		// If every player is an observer, the rows are cleared but the container and panel are
		// left untouched.
		if (count > 0)
		{
			// For example, a base height of 100, a cell height of 30 and 4 rows give 100 + 3 * 30
			// = 190.
			container.height = Mathf.RoundToInt(mHeight + (count - 1) * grid.cellHeight);

			if (NGUITools.GetActive(panel))
				panel.gameObject.BroadcastMessage("UpdateAnchors", SendMessageOptions.DontRequireReceiver);

			grid.onCustomSort = OnCustomSort;
			grid.sorting = UIGrid.Sorting.Custom;
			grid.Reposition();

			UIWindow.Show(panel);
		}
	}

	/// <summary>
	/// Sort the entries by their rank, descending order.
	/// </summary>

	static int OnCustomSort (Transform a, Transform b)
	{
		UISummaryRow sa = a.GetComponent<UISummaryRow>();
		UISummaryRow sb = b.GetComponent<UISummaryRow>();
		// Arguments are swapped so higher sums sort first.
		return sb.sum.CompareTo(sa.sum);
	}
}
