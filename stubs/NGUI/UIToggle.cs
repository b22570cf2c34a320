// Stand-in for NGUI's UIToggle (NGUI can't be had here): written from the game's calls.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A checkbox, or a radio button when it has a group: clicking flips it (a grouped one only turns on, turning the others of
/// its group off). Every change runs onChange with UIToggle.current set.
/// </summary>

public class UIToggle : MonoBehaviour
{
	/// <summary>
	/// Every enabled toggle.
	/// </summary>

	static public List<UIToggle> list = new List<UIToggle>();

	/// <summary>
	/// The toggle whose onChange is running.
	/// </summary>

	static public UIToggle current;

	/// <summary>
	/// Radio group: toggles of the same non-zero group exclude each other.
	/// </summary>

	public int group = 0;

	/// <summary>
	/// Whether it starts checked.
	/// </summary>

	public bool startsActive = false;

	/// <summary>
	/// Whether all toggles of a group may be off (else clicking the active one does nothing).
	/// </summary>

	public bool optionCanBeNone = false;

	/// <summary>
	/// Widget shown while checked (its alpha follows the value).
	/// </summary>

	public UIWidget activeSprite;

	/// <summary>
	/// Delegates run when the value changes.
	/// </summary>

	public List<EventDelegate> onChange = new List<EventDelegate>();

	bool mValue = false;
	bool mStarted = false;

	/// <summary>
	/// Whether it is checked. Before it starts, setting it sets the starting value.
	/// </summary>

	public bool value
	{
		get { return mStarted ? mValue : startsActive; }
		set
		{
			if (!mStarted) startsActive = value;
			else Set(value, true);
		}
	}

	/// <summary>
	/// The checked toggle of the group (null if none).
	/// </summary>

	static public UIToggle GetActiveToggle (int group)
	{
		for (int i = 0; i < list.Count; ++i)
		{
			UIToggle t = list[i];
			if (t != null && t.group == group && t.mValue) return t;
		}
		return null;
	}

	void Awake () { UICamera.Install(); }
	void OnEnable () { if (!list.Contains(this)) list.Add(this); }
	void OnDisable () { list.Remove(this); }

	void Start ()
	{
		if (mStarted) return;
		mStarted = true;
		mValue = !startsActive;
		Set(startsActive, true);
	}

	void OnClick ()
	{
		if (!enabled) return;
		if (!mStarted) Start();
		if (group != 0 && mValue && !optionCanBeNone) return;
		Set(!mValue, true);
	}

	/// <summary>
	/// Change the value; turning a grouped toggle on turns the others of the group off.
	/// </summary>

	public void Set (bool state, bool notify = true)
	{
		if (!mStarted) { startsActive = state; return; }
		if (mValue == state) return;
		mValue = state;

		if (state && group != 0)
		{
			for (int i = 0; i < list.Count; ++i)
			{
				UIToggle t = list[i];
				if (t != null && t != this && t.group == group && t.mValue) t.Set(false, notify);
			}
		}

		if (activeSprite != null) activeSprite.alpha = state ? 1f : 0f;

		if (notify)
		{
			UIToggle prev = current;
			current = this;
			try { EventDelegate.Execute(onChange); }
			finally { current = prev; }
		}
	}
}
