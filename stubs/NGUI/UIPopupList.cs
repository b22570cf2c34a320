// Stand-in for NGUI's UIPopupList (NGUI can't be had here): written from the game's calls.
//
// Choosing from a popup in an input script: while a popup list is open (clicked, or Show() called by the game, as the
// right-click menus do), each of its items is a child object of the popup, named after the item's text without markup
// ('/' in it becomes '|'). `click POPUP_PATH/ITEM` chooses it: value = the item's text, onChange runs with
// UIPopupList.current set (data is the item's data), and the list closes. Choosing always runs onChange, even when the
// same item was chosen before (a menu). A click anywhere else closes the open lists first; `show POPUP_PATH` lists the
// items. Clicking the popup object itself opens or closes it. Setting value from code runs onChange only if it changes.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A drop-down list or context menu: items (texts) with their data; the chosen one is its value.
/// </summary>

public class UIPopupList : MonoBehaviour
{
	/// <summary>
	/// The popup list whose onChange is running.
	/// </summary>

	static public UIPopupList current;

	static List<UIPopupList> mOpen = new List<UIPopupList>();

	/// <summary>
	/// Texts of the items.
	/// </summary>

	public List<string> items = new List<string>();

	/// <summary>
	/// Data of the items (same order as items).
	/// </summary>

	public List<object> itemData = new List<object>();

	/// <summary>
	/// Delegates run when the value changes or an item is chosen.
	/// </summary>

	public List<EventDelegate> onChange = new List<EventDelegate>();

	/// <summary>
	/// Label showing the value (optional).
	/// </summary>

	public UILabel textLabel;

	string mSelected;
	List<GameObject> mItemObjects = new List<GameObject>();

	/// <summary>
	/// The chosen item's text. Setting it runs onChange if it changed.
	/// </summary>

	public string value
	{
		get { return mSelected; }
		set { Set(value, false); }
	}

	/// <summary>
	/// Data of the chosen item (null if the value isn't one of the items).
	/// </summary>

	public object data
	{
		get
		{
			int index = (mSelected != null) ? items.IndexOf(mSelected) : -1;
			return (index >= 0 && index < itemData.Count) ? itemData[index] : null;
		}
	}

	/// <summary>
	/// Whether the list is open.
	/// </summary>

	public bool isOpen { get { return mOpen.Contains(this); } }

	/// <summary>
	/// Whether any popup list is open.
	/// </summary>

	static public bool isAnyOpen { get { return mOpen.Count != 0; } }

	/// <summary>
	/// Remove every item.
	/// </summary>

	public void Clear ()
	{
		items.Clear();
		itemData.Clear();
	}

	/// <summary>
	/// Add an item without data.
	/// </summary>

	public void AddItem (string text) { AddItem(text, null); }

	/// <summary>
	/// Add an item and its data.
	/// </summary>

	public void AddItem (string text, object data)
	{
		items.Add(text);
		itemData.Add(data);
	}

	/// <summary>
	/// Remove the item with the specified text.
	/// </summary>

	public void RemoveItem (string text)
	{
		int index = items.IndexOf(text);
		if (index == -1) return;
		items.RemoveAt(index);
		if (index < itemData.Count) itemData.RemoveAt(index);
	}

	/// <summary>
	/// Open the list: its items appear as child objects that can be clicked.
	/// </summary>

	public void Show ()
	{
		if (isOpen) DestroyItemObjects();
		else mOpen.Add(this);

		for (int i = 0; i < items.Count; ++i)
		{
			string name = NGUIText.StripSymbols(items[i] ?? "").Replace('/', '|');
			GameObject go = new GameObject(name);
			go.transform.parent = transform;
			go.transform.localPosition = new Vector3(0f, -20f * (i + 1), 0f);
			mItemObjects.Add(go);
		}
	}

	/// <summary>
	/// Close the list.
	/// </summary>

	public void Close ()
	{
		mOpen.Remove(this);
		DestroyItemObjects();
	}

	void DestroyItemObjects ()
	{
		for (int i = 0; i < mItemObjects.Count; ++i)
		{
			GameObject go = mItemObjects[i];
			if (go != null) NGUITools.Destroy(go);
		}
		mItemObjects.Clear();
	}

	void Set (string val, bool chosen)
	{
		if (!chosen && mSelected == val) return;
		mSelected = val;
		if (textLabel != null) textLabel.text = val ?? "";
		if (val == null) return;
		UIPopupList prev = current;
		current = this;
		try { EventDelegate.Execute(onChange); }
		finally { current = prev; }
	}

	/// <summary>
	/// Clicking the popup itself opens or closes it.
	/// </summary>

	void OnClick ()
	{
		if (!enabled) return;
		if (isOpen) Close();
		else Show();
	}

	void Awake () { UICamera.Install(); }
	void OnDisable () { Close(); }
	void OnDestroy () { Close(); }

	/// <summary>
	/// Called by UICamera before a click is delivered: a click on an item of an open list chooses it (returns true: the
	/// click is used up); any other click closes the open lists (except a click on the list itself).
	/// </summary>

	static public bool OnPointerClick (GameObject go)
	{
		if (mOpen.Count == 0) return false;
		UIPopupList[] open = mOpen.ToArray();

		for (int i = 0; i < open.Length; ++i)
		{
			UIPopupList pop = open[i];
			if (pop == null) { mOpen.Remove(pop); continue; }
			int index = (go != null) ? pop.mItemObjects.IndexOf(go) : -1;

			if (index != -1 && index < pop.items.Count)
			{
				string item = pop.items[index];
				pop.Close();
				pop.Set(item, true);
				return true;
			}
		}

		for (int i = 0; i < open.Length; ++i)
		{
			UIPopupList pop = open[i];
			if (pop != null && pop.gameObject != go) pop.Close();
		}
		return false;
	}
}
