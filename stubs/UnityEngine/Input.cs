// Stand-in for UnityEngine's Input (the engine can't be had here): written from the game's calls.
// The keyboard and mouse are the input script's `key`, `hold`, `type`, `click`, `scroll` lines (see Engine.Execute).

using System;
using System.Collections.Generic;

namespace UnityEngine
{
/// <summary>
/// Keyboard, mouse buttons, axes and typed text of the current frame.
/// </summary>

static public class Input
{
	static HashSet<KeyCode> mHeld = new HashSet<KeyCode>();
	static HashSet<KeyCode> mDown = new HashSet<KeyCode>();
	static HashSet<KeyCode> mUp = new HashSet<KeyCode>();
	static HashSet<KeyCode> mPendingDown = new HashSet<KeyCode>();
	static HashSet<KeyCode> mReleaseNext = new HashSet<KeyCode>();
	static HashSet<KeyCode> mHolding = new HashSet<KeyCode>();
	static string mInputString = "";
	static float mScroll = 0f;

	static internal string mPendingText = null;
	static internal float mPendingScroll = 0f;

	/// <summary>
	/// Kept only.
	/// </summary>

	static public bool multiTouchEnabled = false;

	/// <summary>
	/// Kept only.
	/// </summary>

	static public bool imeIsSelected { get { return false; } }

	/// <summary>
	/// Text typed this frame ("\n" for Enter).
	/// </summary>

	static public string inputString { get { return mInputString; } }

	/// <summary>
	/// Text being composed by an input method: none.
	/// </summary>

	static public string compositionString { get { return ""; } }

	/// <summary>
	/// The mouse rests at the middle of the screen, or over the widget that a line last pointed at (hover, click): where
	/// that widget is drawn, the UI's origin being the middle of the screen.
	/// </summary>

	static public Vector3 mousePosition
	{
		get
		{
			Vector3 pos = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f), offset = Vector3.zero;

			GameObject go = (Pointer.target != null) ? Pointer.target : Pointer.over;

			for (Transform t = (go != null) ? go.transform : null; t != null; t = t.parent)
			{
				if (t.GetComponent<UIRoot>() != null) return pos + offset;
				offset += t.localPosition;
			}
			return pos;
		}
	}

	/// <summary>
	/// Scroll of the mouse wheel this frame (y).
	/// </summary>

	static public Vector2 mouseScrollDelta { get { return new Vector2(0f, mScroll); } }

	/// <summary>
	/// No touches.
	/// </summary>

	static public int touchCount { get { return 0; } }

	/// <summary>
	/// Whether any key or button is held.
	/// </summary>

	static public bool anyKey { get { return mHeld.Count > 0; } }

	/// <summary>
	/// Whether any key or button went down this frame.
	/// </summary>

	static public bool anyKeyDown { get { return mDown.Count > 0; } }

	// ============================== Keys

	static public bool GetKey (KeyCode key) { return mHeld.Contains(key); }
	static public bool GetKeyDown (KeyCode key) { return mDown.Contains(key); }
	static public bool GetKeyUp (KeyCode key) { return mUp.Contains(key); }

	static public bool GetKey (string name) { KeyCode k; return ParseKey(name, out k) && GetKey(k); }
	static public bool GetKeyDown (string name) { KeyCode k; return ParseKey(name, out k) && GetKeyDown(k); }
	static public bool GetKeyUp (string name) { KeyCode k; return ParseKey(name, out k) && GetKeyUp(k); }

	static public bool GetMouseButton (int button) { return button >= 0 && button < 7 && GetKey(KeyCode.Mouse0 + button); }
	static public bool GetMouseButtonDown (int button) { return button >= 0 && button < 7 && GetKeyDown(KeyCode.Mouse0 + button); }
	static public bool GetMouseButtonUp (int button) { return button >= 0 && button < 7 && GetKeyUp(KeyCode.Mouse0 + button); }

	/// <summary>
	/// A key by its KeyCode name (any case) or its Unity key name ("a", "1", "left shift", "up", "[1]", "enter"...).
	/// </summary>

	static internal bool ParseKey (string name, out KeyCode key)
	{
		key = KeyCode.None;
		if (string.IsNullOrEmpty(name)) return false;
		string s = name.Trim().ToLowerInvariant();

		if (s.Length == 1)
		{
			char ch = s[0];
			if (ch >= 'a' && ch <= 'z') { key = KeyCode.A + (ch - 'a'); return true; }
			if (ch >= '0' && ch <= '9') { key = KeyCode.Alpha0 + (ch - '0'); return true; }
			if (ch == ' ') { key = KeyCode.Space; return true; }
			if (ch < 128 && Enum.IsDefined(typeof(KeyCode), (int)ch)) { key = (KeyCode)(int)ch; return true; }
			return false;
		}

		if (s.Length == 3 && s[0] == '[' && s[2] == ']' && s[1] >= '0' && s[1] <= '9')
		{
			key = KeyCode.Keypad0 + (s[1] - '0');
			return true;
		}

		switch (s)
		{
			case "up": key = KeyCode.UpArrow; return true;
			case "down": key = KeyCode.DownArrow; return true;
			case "left": key = KeyCode.LeftArrow; return true;
			case "right": key = KeyCode.RightArrow; return true;
			case "enter": key = KeyCode.Return; return true;
			case "esc": key = KeyCode.Escape; return true;
			case "left shift": key = KeyCode.LeftShift; return true;
			case "right shift": key = KeyCode.RightShift; return true;
			case "left ctrl": key = KeyCode.LeftControl; return true;
			case "right ctrl": key = KeyCode.RightControl; return true;
			case "left alt": key = KeyCode.LeftAlt; return true;
			case "right alt": key = KeyCode.RightAlt; return true;
			case "page up": key = KeyCode.PageUp; return true;
			case "page down": key = KeyCode.PageDown; return true;
			case "[+]": key = KeyCode.KeypadPlus; return true;
			case "[-]": key = KeyCode.KeypadMinus; return true;
			case "[*]": key = KeyCode.KeypadMultiply; return true;
			case "[/]": key = KeyCode.KeypadDivide; return true;
			case "[.]": key = KeyCode.KeypadPeriod; return true;
		}

		if (s.StartsWith("mouse "))
		{
			int b;
			if (int.TryParse(s.Substring(6), out b) && b >= 0 && b < 7) { key = KeyCode.Mouse0 + b; return true; }
		}

		string compact = s.Replace(" ", "");
		int dummy;
		if (int.TryParse(compact, out dummy)) return false;

		try
		{
			key = (KeyCode)Enum.Parse(typeof(KeyCode), compact, true);
			return true;
		}
		catch (Exception) { return false; }
	}

	// ============================== Buttons and axes

	static KeyCode[] ButtonKeys (string name)
	{
		switch (name)
		{
			case "Fire1": return new KeyCode[] { KeyCode.Mouse0, KeyCode.LeftControl };
			case "Fire2": return new KeyCode[] { KeyCode.Mouse1, KeyCode.LeftAlt };
			case "Fire3": return new KeyCode[] { KeyCode.Mouse2, KeyCode.LeftShift };
			case "Jump": return new KeyCode[] { KeyCode.Space };
			case "Submit": return new KeyCode[] { KeyCode.Return, KeyCode.KeypadEnter };
			case "Cancel": return new KeyCode[] { KeyCode.Escape };
			case "Horizontal": return new KeyCode[] { KeyCode.LeftArrow, KeyCode.RightArrow, KeyCode.A, KeyCode.D };
			case "Vertical": return new KeyCode[] { KeyCode.UpArrow, KeyCode.DownArrow, KeyCode.W, KeyCode.S };
		}
		return new KeyCode[0];
	}

	static public bool GetButton (string name) { foreach (KeyCode k in ButtonKeys(name)) if (GetKey(k)) return true; return false; }
	static public bool GetButtonDown (string name) { foreach (KeyCode k in ButtonKeys(name)) if (GetKeyDown(k)) return true; return false; }
	static public bool GetButtonUp (string name) { foreach (KeyCode k in ButtonKeys(name)) if (GetKeyUp(k)) return true; return false; }

	/// <summary>
	/// "Horizontal" / "Vertical" from the arrow keys and WASD, "Mouse ScrollWheel" from the script's scroll lines; others 0.
	/// </summary>

	static public float GetAxis (string name) { return GetAxisRaw(name); }

	static public float GetAxisRaw (string name)
	{
		switch (name)
		{
			case "Horizontal":
			{
				float v = 0f;
				if (GetKey(KeyCode.RightArrow) || GetKey(KeyCode.D)) v += 1f;
				if (GetKey(KeyCode.LeftArrow) || GetKey(KeyCode.A)) v -= 1f;
				return v;
			}
			case "Vertical":
			{
				float v = 0f;
				if (GetKey(KeyCode.UpArrow) || GetKey(KeyCode.W)) v += 1f;
				if (GetKey(KeyCode.DownArrow) || GetKey(KeyCode.S)) v -= 1f;
				return v;
			}
			case "Mouse ScrollWheel": return mScroll;
		}
		return 0f;
	}

	/// <summary>
	/// Kept only.
	/// </summary>

	static public void ResetInputAxes () { }

	// ============================== Device (Engine)

	/// <summary>
	/// A key goes down on the next frame and up on the one after.
	/// </summary>

	static internal void Press (KeyCode k)
	{
		mPendingDown.Add(k);
		mHolding.Remove(k);
	}

	/// <summary>
	/// A key goes down on the next frame and stays down until Release.
	/// </summary>

	static internal void Hold (KeyCode k)
	{
		mPendingDown.Add(k);
		mHolding.Add(k);
	}

	/// <summary>
	/// A held key goes up on the next frame.
	/// </summary>

	static internal void Release (KeyCode k)
	{
		mHolding.Remove(k);
		if (mHeld.Contains(k)) mReleaseNext.Add(k);
	}

	/// <summary>
	/// Start of a frame: keys released since the last one report up, pending keys go down, typed text appears.
	/// </summary>

	static internal void BeginFrame ()
	{
		mUp.Clear();
		mDown.Clear();

		foreach (KeyCode k in mReleaseNext)
		{
			mHeld.Remove(k);
			mUp.Add(k);
		}
		mReleaseNext.Clear();

		foreach (KeyCode k in mPendingDown)
		{
			mDown.Add(k);
			mHeld.Add(k);
		}
		mPendingDown.Clear();

		mInputString = mPendingText ?? "";
		mPendingText = null;
		mScroll = mPendingScroll;
		mPendingScroll = 0f;
	}

	/// <summary>
	/// End of a frame: keys that were only pressed are released on the next one; the text is gone.
	/// </summary>

	static internal void EndFrame ()
	{
		foreach (KeyCode k in mDown) if (!mHolding.Contains(k)) mReleaseNext.Add(k);
		mInputString = "";
		mScroll = 0f;
	}

	/// <summary>
	/// Nothing held, nothing pending.
	/// </summary>

	static internal void Reset ()
	{
		mHeld.Clear();
		mDown.Clear();
		mUp.Clear();
		mPendingDown.Clear();
		mReleaseNext.Clear();
		mHolding.Clear();
		mInputString = "";
		mPendingText = null;
		mScroll = 0f;
		mPendingScroll = 0f;
	}
}
}
