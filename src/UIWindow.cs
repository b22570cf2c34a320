using UnityEngine;
using TNet;

/// <summary>
/// Window manager: one window (panel) is shown at a time. Showing another one hides the current one and remembers it,
/// so that going back brings it up again.
/// </summary>

static public class UIWindow
{
	static UIPanel mCurrent;
	static List<UIPanel> mHistory = new List<UIPanel>();

	/// <summary>
	/// Window that is currently shown, if any.
	/// </summary>

	static public UIPanel current { get { return (mCurrent != null && mCurrent.gameObject.activeInHierarchy) ? mCurrent : null; } }

	/// <summary>
	/// Show the specified window, hiding the current one.
	/// </summary>

	static public void Show (UIPanel panel)
	{
		if (panel == null || panel == current) return;

		if (current != null)
		{
			mHistory.Remove(mCurrent);
			mHistory.Add(mCurrent);
			NGUITools.SetActive(mCurrent.gameObject, false);
		}
		mHistory.Remove(panel);
		mCurrent = panel;
		NGUITools.SetActive(panel.gameObject, true);
	}

	/// <summary>
	/// Close the current window and forget the previous ones.
	/// </summary>

	static public void Close ()
	{
		if (current != null) NGUITools.SetActive(mCurrent.gameObject, false);
		mCurrent = null;
		mHistory.Clear();
	}

	/// <summary>
	/// Close the specified window if it's the one shown.
	/// </summary>

	static public void Close (UIPanel panel)
	{
		if (panel != null && panel == current) Close();
		else mHistory.Remove(panel);
	}

	/// <summary>
	/// Hide the current window and bring back the previous one. Without a previous one, the current window closes
	/// if 'closeIfFirst' is set, or stays otherwise.
	/// </summary>

	static public void GoBack (bool closeIfFirst)
	{
		while (mHistory.size > 0 && mHistory[mHistory.size - 1] == null) mHistory.RemoveAt(mHistory.size - 1);

		if (mHistory.size == 0)
		{
			if (closeIfFirst) Close();
			return;
		}

		UIPanel prev = mHistory[mHistory.size - 1];
		mHistory.RemoveAt(mHistory.size - 1);
		if (current != null) NGUITools.SetActive(mCurrent.gameObject, false);
		mCurrent = prev;
		NGUITools.SetActive(prev.gameObject, true);
	}
}
