// Stand-in for NGUI's UIPanel (NGUI can't be had here): written from the game's calls.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The container that draws the widgets under it: its alpha fades them all, its depth orders panels.
/// </summary>

public class UIPanel : UIRect
{
	/// <summary>
	/// Every enabled panel.
	/// </summary>

	static public List<UIPanel> list = new List<UIPanel>();

	[SerializeField] int mDepth = 0;

	/// <summary>
	/// Drawing order among panels.
	/// </summary>

	public int depth { get { return mDepth; } set { mDepth = value; } }

	protected virtual void OnEnable () { if (!list.Contains(this)) list.Add(this); }
	protected virtual void OnDisable () { list.Remove(this); }
}
