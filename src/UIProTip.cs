/*
 * Shows tips through one static instance. Whether each integer tip has been seen is cached in
 * mDict and saved in PlayerPrefs under "ProTip" plus the key. Show(int) skips a tip whose stored
 * count is above expected. Close, and Hide with permanently set, mark the tip as seen.
 * Show(string) uses key -1, so its text is never tracked.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// "Pro-Tip" window that only appears once.
/// </summary>

public class UIProTip : MonoBehaviour
{
	static UIProTip mInst;

	public UILabel label;
	public UISprite sprite;
	public UIButton closeButton;

	bool mVisible = false;
	int mKey;

	static Dictionary<int, int> mDict = new Dictionary<int, int>();

	void Awake ()
	{
		mInst = this;
		label.alpha = 0f;
		mVisible = false;
		EventDelegate.Set(closeButton.onClick, Close);
	}

	void Close ()
	{
		Increment(mKey);
		TweenAlpha.Begin(label.gameObject, 0.2f, 0f);
		mVisible = false;
	}

	void OnDestroy () { mInst = null; }

	static int Get (int key)
	{
		int val;

		// A key is read from PlayerPrefs once and then served from the cache.
		if (!mDict.TryGetValue(key, out val))
		{
			val = PlayerPrefs.GetInt("ProTip" + key, 0);
			mDict[key] = val;
		}
		return val;
	}

	static void Set (int key, int val)
	{
		mDict[key] = val;
		PlayerPrefs.SetInt("ProTip" + key, val);
	}

	static void Increment (int key)
	{
		int val = Get(key);
		// Only a stored 0 changes, to 1, so repeated closes never count higher.
		if (val == 0) Set(key, ++val);
	}

	static public void Show (int key, string icon = null, int expected = 0)
	{
		if (mInst != null)
		{
			// Showing the tip already on screen does nothing, so its typing does not restart.
			if (mInst.mVisible && mInst.mKey == key) return;

			int val = Get(key);
			// With the default expected of 0, a tip closed once has a stored 1 and never shows
			// again.
			if (val > expected) return;

			TypewriterEffect tw = mInst.label.GetComponent<TypewriterEffect>();
			// Finishing the old text first and resetting after the new text is set restarts the
			// typewriter on the new tip.
			if (tw != null) tw.Finish();

			mInst.mVisible = true;
			mInst.mKey = key;
			mInst.sprite.spriteName = (icon != null) ? icon : "Skill - Help";
			mInst.label.text = Localization.Get("ProTip" + key);
			mInst.label.ProcessText();
			mInst.label.BroadcastMessage("ResetAndUpdateAnchors");
			if (tw != null) tw.ResetToBeginning();
			TweenAlpha.Begin(mInst.label.gameObject, 0.15f, 1f);
		}
	}

	static public void Show (string text, string icon = null, int expected = 0)
	{
		if (mInst != null)
		{
			if (mInst.mVisible && mInst.label.text == text) return;

			TypewriterEffect tw = mInst.label.GetComponent<TypewriterEffect>();
			if (tw != null) tw.Finish();

			mInst.mVisible = true;
			mInst.mKey = -1;
			mInst.sprite.spriteName = (icon != null) ? icon : "Skill - Help";
			mInst.label.text = text;
			mInst.label.ProcessText();
			mInst.label.BroadcastMessage("ResetAndUpdateAnchors");
			if (tw != null) tw.ResetToBeginning();
			TweenAlpha.Begin(mInst.label.gameObject, 0.15f, 1f);
		}
	}

	static public void ShowKey (string key)
	{
		int val;
		// Skips the first six characters, the length of "ProTip", so "ProTip16" shows tip 16. Text
		// that does not parse is ignored.
		if (int.TryParse(key.Substring(6), out val)) Show(val);
	}

	static public bool Hide ()
	{
		if (mInst != null && mInst.mVisible)
		{
			mInst.Close();
			return true;
		}
		// Returns whether a visible tip was closed.
		return false;
	}

	static public void Hide (int key, bool permanently = true)
	{
		if (mInst != null && mInst.mVisible && mInst.mKey == key)
		{
			// Without permanently, the tip only fades out and can appear again.
			if (permanently) Increment(key);
			TweenAlpha.Begin(mInst.label.gameObject, 0.15f, 0f);
			mInst.mVisible = false;
		}
	}

	static public void HideKey (string key, bool permanently = true)
	{
		int val;
		if (int.TryParse(key.Substring(6), out val)) Hide(val, permanently);
	}
}
