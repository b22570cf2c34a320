/*
 * Shows a title and message on a background that fades in over 0.15 seconds, waits for the
 * requested duration, and then fades out over 4 seconds. The static Show and Hide methods act on
 * the most recently enabled instance. The fade-in tween's finish callback, OnFadedIn, schedules
 * the fade-out.
 */
using UnityEngine;

// Status bar that automatically fades away
public class UIStatusBar : MonoBehaviour
{
	static UIStatusBar mInst;

	public UILabel title;
	public UILabel info;
	public UIRect background;

	public static string startingText = string.Empty;
	float mTargetAlpha;
	float mFadeOutDelay;

	void OnEnable ()
	{
		mInst = this;
		mTargetAlpha = 0f;
		if (background != null) background.alpha = 0f;
		// A message stored in startingText before the bar was enabled is shown once, then cleared
		// so that later enables don't repeat it.
		if (info != null && !string.IsNullOrEmpty(startingText))
		{
			info.text = startingText;
			startingText = null;
		}
	}

	void OnDisable ()
	{
		if (mInst == this) mInst = null;
	}

	public void OnFadedIn ()
	{
		mTargetAlpha = 0f;
		if (background != null) TweenAlpha.Begin(background.gameObject, 4f, 0f).delay = mFadeOutDelay;
	}

	public static void Hide ()
	{
		if (mInst != null)
		{
			mInst.mFadeOutDelay = 0f;
			// A target of zero means the fade-in has already finished, so the fade-out is
			// restarted with no delay. While the bar is still fading in, OnFadedIn picks up the
			// zero delay when that fade-in ends.
			if (mInst.mTargetAlpha == 0f) mInst.OnFadedIn();
		}
	}

	public static void Show (string text) { Show(null, text, 3f); }
	public static void ShowLocalized (string text) { Show(null, Localization.Get(text), 3f); }
	public static void Show (string text, float duration) { Show(null, text, duration); }
	public static void ShowLocalized (string text, float duration) { Show(null, Localization.Get(text), duration); }
	public static void ShowLocalized (string title, string text, float duration) { Show(Localization.Get(title), Localization.Get(text), duration); }

	public static void Show (string title, string text, float duration)
	{
		if (mInst != null)
		{
			if (mInst.title != null) mInst.title.text = title;
			if (mInst.info != null) mInst.info.text = (text != null) ? text.Trim() : string.Empty;

			mInst.BroadcastMessage("UpdateAnchors");

			if (mInst.background != null)
			{
				mInst.mFadeOutDelay = duration;

				// While a fade-in is running, only the duration is replaced, and OnFadedIn reads
				// it when the fade-in ends.
				if (mInst.mTargetAlpha != 1f)
				{
					mInst.mTargetAlpha = 1f;
					TweenAlpha ta = TweenAlpha.Begin(mInst.background.gameObject, 0.15f, 1f);
					ta.delay = 0f;
					EventDelegate.Set(ta.onFinished, mInst.OnFadedIn);
				}
			}
		}
	}
}
