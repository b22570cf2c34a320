// Stand-in for NGUI's UITweener (NGUI can't be had here): written from the game's calls.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of the tweens: moves a factor from 0 to 1 (forward) or 1 to 0 (reverse) over the duration, in simulated time,
/// after the delay, and has the tween apply it (OnUpdate). A Once tween disables itself at the end and runs onFinished.
/// </summary>

public abstract class UITweener : MonoBehaviour
{
	public enum Style
	{
		Once,
		Loop,
		PingPong,
	}

	public enum Method
	{
		Linear,
		EaseIn,
		EaseOut,
		EaseInOut,
	}

	/// <summary>
	/// The tween whose onFinished is running.
	/// </summary>

	static public UITweener current;

	public Style style = Style.Once;
	public Method method = Method.Linear;

	/// <summary>
	/// Seconds before the tween starts moving (counted from its start).
	/// </summary>

	public float delay = 0f;

	/// <summary>
	/// Seconds from one end to the other.
	/// </summary>

	public float duration = 1f;

	/// <summary>
	/// Tween group, for callers that pick tweens by group.
	/// </summary>

	public int tweenGroup = 0;

	/// <summary>
	/// Delegates run when a Once tween reaches its end.
	/// </summary>

	public List<EventDelegate> onFinished = new List<EventDelegate>();

	bool mStarted = false;
	float mElapsed = 0f;
	float mFactor = 0f;
	float mDirection = 1f;

	/// <summary>
	/// Where the tween is, 0 to 1.
	/// </summary>

	public float tweenFactor { get { return mFactor; } set { mFactor = Mathf.Clamp01(value); } }

	/// <summary>
	/// +1 playing forward, -1 in reverse.
	/// </summary>

	public float direction { get { return mDirection; } }

	/// <summary>
	/// Change in the factor per second.
	/// </summary>

	public float amountPerDelta { get { return ((duration > 0f) ? 1f / duration : 1000f) * mDirection; } }

	/// <summary>
	/// Replace the onFinished delegates with the callback.
	/// </summary>

	public void SetOnFinished (EventDelegate.Callback del) { EventDelegate.Set(onFinished, del); }

	/// <summary>
	/// Add the callback to onFinished.
	/// </summary>

	public void AddOnFinished (EventDelegate.Callback del) { EventDelegate.Add(onFinished, del); }

	/// <summary>
	/// Remove the callback from onFinished.
	/// </summary>

	public void RemoveOnFinished (EventDelegate del) { if (onFinished != null) onFinished.Remove(del); }

	/// <summary>
	/// Play toward the end.
	/// </summary>

	public void PlayForward () { Play(true); }

	/// <summary>
	/// Play toward the start.
	/// </summary>

	public void PlayReverse () { Play(false); }

	/// <summary>
	/// Play in the specified direction (the delay counts again).
	/// </summary>

	public void Play (bool forward)
	{
		mDirection = forward ? 1f : -1f;
		mStarted = false;
		enabled = true;
	}

	/// <summary>
	/// Go back to the start of the current direction.
	/// </summary>

	public void ResetToBeginning ()
	{
		mStarted = false;
		mFactor = (mDirection < 0f) ? 1f : 0f;
		Sample(mFactor, false);
	}

	/// <summary>
	/// Flip the direction.
	/// </summary>

	public void Toggle ()
	{
		mDirection = -mDirection;
		enabled = true;
	}

	protected virtual void Update ()
	{
		float delta = Time.deltaTime;

		if (!mStarted)
		{
			mStarted = true;
			mElapsed = 0f;
		}

		mElapsed += delta;
		if (mElapsed < delay) return;
		float step = Mathf.Min(delta, mElapsed - delay);
		mFactor += amountPerDelta * step;

		if (style == Style.Loop)
		{
			if (mFactor > 1f) mFactor -= Mathf.Floor(mFactor);
		}
		else if (style == Style.PingPong)
		{
			if (mFactor > 1f) { mFactor = 1f - (mFactor - 1f); mDirection = -1f; }
			else if (mFactor < 0f) { mFactor = -mFactor; mDirection = 1f; }
			mFactor = Mathf.Clamp01(mFactor);
		}

		if (style == Style.Once && (duration == 0f || mFactor > 1f || mFactor < 0f))
		{
			mFactor = Mathf.Clamp01(mFactor);
			Sample(mFactor, true);
			enabled = false;
			UITweener prev = current;
			current = this;
			try { EventDelegate.Execute(onFinished); }
			finally { current = prev; }
		}
		else Sample(mFactor, false);
	}

	/// <summary>
	/// Apply the tween at the factor (eased by the method).
	/// </summary>

	public void Sample (float factor, bool isFinished)
	{
		float val = Mathf.Clamp01(factor);
		if (method == Method.EaseIn) val = val * val;
		else if (method == Method.EaseOut) val = 1f - (1f - val) * (1f - val);
		else if (method == Method.EaseInOut) val = (val < 0.5f) ? 2f * val * val : 1f - 2f * (1f - val) * (1f - val);
		OnUpdate(val, isFinished);
	}

	/// <summary>
	/// Apply the value at the (eased) factor.
	/// </summary>

	protected abstract void OnUpdate (float factor, bool isFinished);

	/// <summary>
	/// Get or add the tween of the object and start it from the beginning over the duration, playing forward.
	/// </summary>

	static public T Begin<T> (GameObject go, float duration) where T : UITweener
	{
		T comp = go.GetComponent<T>();
		if (comp == null) comp = go.AddComponent<T>();
		comp.mStarted = false;
		comp.mFactor = 0f;
		comp.mDirection = 1f;
		comp.duration = duration;
		comp.delay = 0f;
		comp.style = Style.Once;
		comp.enabled = true;
		return comp;
	}
}
