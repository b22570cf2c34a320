// Stand-in for NGUI's UIInput (NGUI can't be had here): written from the game's calls.
//
// Typing: while this input is UICamera.selectedObject (click it, or set isSelected), each frame's Input.inputString is
// added to its value ('\b' removes the last character). With selectAllTextOnFocus, the first character typed after the
// input gets the focus replaces the whole value, as a selected text is. A '\n' or '\r' in it, or the Return key (OnKey),
// submits: onSubmit runs with UIInput.current set. An input script's `type TEXT` line therefore types TEXT and submits it.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A text field: its value is shown by its label (the default text while empty), kept in PlayerPrefs under savedAs.
/// </summary>

public class UIInput : MonoBehaviour
{
	/// <summary>
	/// The input whose onSubmit or onChange is running.
	/// </summary>

	static public UIInput current;

	/// <summary>
	/// The input that has the focus (null if none).
	/// </summary>

	static public UIInput selection
	{
		get
		{
			GameObject go = UICamera.selectedObject;
			return (go != null) ? go.GetComponent<UIInput>() : null;
		}
	}

	/// <summary>
	/// Label showing the value.
	/// </summary>

	public UILabel label;

	/// <summary>
	/// Text shown while the value is empty (the label's text when the input wakes, if not set).
	/// </summary>

	public string defaultText;

	/// <summary>
	/// PlayerPrefs key the value is saved under (nothing is saved if empty).
	/// </summary>

	public string savedAs;

	/// <summary>
	/// Most characters the value may hold (0: no limit).
	/// </summary>

	public int characterLimit = 0;

	/// <summary>
	/// Whether the whole text is selected when the input gets the focus: the first character typed then replaces it
	/// (else typing appends).
	/// </summary>

	public bool selectAllTextOnFocus = true;

	/// <summary>
	/// Delegates run when the value is submitted (Return).
	/// </summary>

	public List<EventDelegate> onSubmit = new List<EventDelegate>();

	/// <summary>
	/// Delegates run when the value changes.
	/// </summary>

	public List<EventDelegate> onChange = new List<EventDelegate>();

	string mValue = "";
	bool mLoaded = false;
	int mLastKeyFrame = -1;
	bool mAllSelected = false;

	/// <summary>
	/// The text of the field. Setting it updates the label and runs onChange if it changed.
	/// </summary>

	public string value
	{
		get
		{
			if (!mLoaded) LoadValue();
			return mValue;
		}
		set
		{
			if (!mLoaded) LoadValue();
			if (value == null) value = "";
			if (characterLimit > 0 && value.Length > characterLimit) value = value.Substring(0, characterLimit);
			if (mValue == value) return;
			mValue = value;
			UpdateLabel();
			UIInput prev = current;
			current = this;
			try { EventDelegate.Execute(onChange); }
			finally { current = prev; }
		}
	}

	/// <summary>
	/// Whether this input has the focus. Setting it selects or deselects it.
	/// </summary>

	public bool isSelected
	{
		get { return UICamera.selectedObject == gameObject; }
		set
		{
			if (value) UICamera.selectedObject = gameObject;
			else if (UICamera.selectedObject == gameObject) UICamera.selectedObject = null;
		}
	}

	/// <summary>
	/// Read the value saved under savedAs, if there is one.
	/// </summary>

	public void LoadValue ()
	{
		mLoaded = true;
		if (!string.IsNullOrEmpty(savedAs) && PlayerPrefs.HasKey(savedAs)) value = PlayerPrefs.GetString(savedAs);
	}

	/// <summary>
	/// Save the value under savedAs.
	/// </summary>

	public void SaveValue ()
	{
		if (!string.IsNullOrEmpty(savedAs)) PlayerPrefs.SetString(savedAs, value);
	}

	/// <summary>
	/// Run onSubmit with UIInput.current set.
	/// </summary>

	public void Submit ()
	{
		UIInput prev = current;
		current = this;
		try { EventDelegate.Execute(onSubmit); }
		finally { current = prev; }
	}

	/// <summary>
	/// Forget the focus.
	/// </summary>

	public void RemoveFocus () { isSelected = false; }

	void Awake ()
	{
		UICamera.Install();
		if (defaultText == null) defaultText = (label != null) ? label.text : "";
	}

	void Start ()
	{
		if (!mLoaded) LoadValue();
		UpdateLabel();
	}

	void UpdateLabel ()
	{
		if (label != null) label.text = string.IsNullOrEmpty(mValue) ? (defaultText ?? "") : mValue;
	}

	void Update ()
	{
		if (!isSelected) return;
		string s = Input.inputString;
		if (string.IsNullOrEmpty(s)) return;
		string v = value;

		for (int i = 0; i < s.Length; ++i)
		{
			char ch = s[i];

			if (ch == '\n' || ch == '\r')
			{
				if (v != value) value = v;
				if (mLastKeyFrame == Time.frameCount) continue;
				mLastKeyFrame = Time.frameCount;
				Submit();
				if (this == null || !isSelected) return;
				v = value;
			}
			else if (ch == '\b')
			{
				if (mAllSelected) v = "";
				else if (v.Length > 0) v = v.Substring(0, v.Length - 1);
				mAllSelected = false;
			}
			else if (ch >= ' ')
			{
				if (mAllSelected) v = "";
				mAllSelected = false;
				v += ch;
			}
		}
		if (v != value) value = v;
	}

	void OnSelect (bool selected) { mAllSelected = selected && selectAllTextOnFocus; }

	void OnKey (KeyCode key)
	{
		if (!enabled || mLastKeyFrame == Time.frameCount) return;

		if (key == KeyCode.Return || key == KeyCode.KeypadEnter)
		{
			mLastKeyFrame = Time.frameCount;
			Submit();
		}
		else if (key == KeyCode.Backspace && string.IsNullOrEmpty(Input.inputString))
		{
			mLastKeyFrame = Time.frameCount;
			string v = value;
			if (mAllSelected) value = "";
			else if (v.Length > 0) value = v.Substring(0, v.Length - 1);
			mAllSelected = false;
		}
		else if (key == KeyCode.Escape) isSelected = false;
	}
}
