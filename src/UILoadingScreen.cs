/*
 * Shows a loading screen with a progress bar over the scene through static calls. Show and Hide
 * act on the one instance that Awake registers. When no instance exists, they only record the
 * wanted visibility, and Awake later replaces that value from the background's state. Hiding fades
 * the screen out. When the fade ends, OnHidden deactivates the background.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Loading screen that can be shown and hidden via static methods.
/// You don't need one in your scene -- it's just for convenience.
/// </summary>

public class UILoadingScreen : MonoBehaviour
{
	static UILoadingScreen mInst;
	/// <summary>
	/// This is the shared visibility flag. Show and Hide set it even without an instance, but Awake
	/// recomputes it.
	/// </summary>
	static bool mIsVisible = false;

	public static bool isVisible { get { return mIsVisible; } }

	public UIRect background;
	public UILabel label;
	public UIProgressBar progress;

	[System.NonSerialized]
	Camera mCam;

	/// <summary>
	/// Show the loading screen.
	/// </summary>

	static public void Show (string text = null, float progress = 0f)
	{
		if (mInst != null)
		{
			if (mInst.progress != null) mInst.progress.value = progress;

			// Progress below 1 shows the screen and progress of 1 or more hides it. For example,
			// Show(null, 0.5f) while hidden calls ShowNow, and Show(null, 1f) while visible calls
			// HideNow.
			if (progress < 1f && !mIsVisible)
			{
				mInst.ShowNow();
			}
			else if (progress >= 1f && mIsVisible)
			{
				mInst.HideNow();
			}
		}
		else
		{
			mIsVisible = (progress < 1f);
		}
	}

	/// <summary>
	/// Hide the loading screen.
	/// </summary>

	static public void Hide ()
	{
		if (mInst != null && mIsVisible)
		{
			mInst.progress.value = 1f;
			mInst.HideNow();
		}
		else
		{
			mIsVisible = false;
		}
	}

	void Awake ()
	{
		mInst = this;
		// The screen counts as visible only when the background is active and its alpha is above
		// 0.01.
		mIsVisible = (background != null && NGUITools.GetActive(background) && background.alpha > 0.01f);
	}

	void Start ()
	{
		mCam = Camera.main;

		// When the screen starts out visible, the main camera is turned off and the label shows a
		// tip from GameConfig.
		if (mCam != null && mIsVisible)
		{
			mCam.enabled = false;
			label.text = GameConfig.GetRandomTip();
		}
	}

	void OnDestroy () { mInst = null; }

	static void OnShown ()
	{
		if (mInst != null && mInst.mCam != null)
			mInst.mCam.enabled = false;
	}

	static void OnHidden ()
	{
		if (mInst != null)
			mInst.background.gameObject.SetActive(false);
	}

	[ContextMenu("Show")]
	void ShowNow ()
	{
		mIsVisible = true;

		if (mInst.mCam != null)
			mInst.mCam.enabled = true;

		background.gameObject.SetActive(true);
		mInst.GetComponent<UIRect>().alpha = 1f;
		OnShown();

		StartCoroutine("LoadTimer");
	}

	IEnumerator LoadTimer ()
	{
		// This loop runs once per frame while a channel join is in progress. For example, a load
		// progress of 0.9 sets the bar to 0.09.
		while (TNManager.isJoiningChannel)
		{
			if (TNManager.loadLevelOperation != null)
				progress.value = TNManager.loadLevelOperation.progress * 0.1f;
			yield return null;
		}
	}

	[ContextMenu("Hide")]
	void HideNow ()
	{
		mIsVisible = false;

		if (mInst.mCam != null)
			mInst.mCam.enabled = true;

		// Fades this object's alpha to 0 over one second after a one-second delay, and then
		// OnHidden deactivates the background.
		UITweener twn = TweenAlpha.Begin(mInst.gameObject, 1f, 0);
		twn.delay = 1f;
		twn.SetOnFinished(OnHidden);
	}
}
