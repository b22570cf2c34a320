// Stand-in for UnityEngine's coroutines (Coroutine, YieldInstruction, WaitForSeconds, WaitForEndOfFrame, WaitForFixedUpdate,
// AsyncOperation) (the engine can't be had here): written from the game's calls. They run on the simulated clock.

using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
/// <summary>
/// Base of the things a coroutine can yield to wait.
/// </summary>

public class YieldInstruction { }

/// <summary>
/// Wait this many simulated (scaled) seconds.
/// </summary>

public sealed class WaitForSeconds : YieldInstruction
{
	internal float mSeconds;
	public WaitForSeconds (float seconds) { mSeconds = seconds; }
}

/// <summary>
/// Wait until the end of the frame (after LateUpdate).
/// </summary>

public sealed class WaitForEndOfFrame : YieldInstruction { }

/// <summary>
/// Wait until after the next FixedUpdate and physics step.
/// </summary>

public sealed class WaitForFixedUpdate : YieldInstruction { }

/// <summary>
/// A background operation (level loading): done when the work is.
/// </summary>

public class AsyncOperation : YieldInstruction
{
	internal bool mDone = false;

	/// <summary>
	/// Whether the operation has finished.
	/// </summary>

	public bool isDone { get { return mDone; } }

	/// <summary>
	/// 0 to 1.
	/// </summary>

	public float progress { get { return mDone ? 1f : 0f; } }

	/// <summary>
	/// Kept only.
	/// </summary>

	public int priority = 0;

	/// <summary>
	/// Kept only (the level is activated as soon as it's loaded).
	/// </summary>

	public bool allowSceneActivation = true;
}

/// <summary>
/// A running coroutine. Yielding one waits until it has finished.
/// </summary>

public sealed class Coroutine : YieldInstruction
{
	enum Wait { NextFrame, Time, EndOfFrame, FixedUpdate, Routine, Async, }

	static internal List<Coroutine> mAll = new List<Coroutine>();

	internal MonoBehaviour mOwner;
	internal IEnumerator mRoot;
	internal string mMethodName;
	internal bool mDone = false;

	List<IEnumerator> mStack = new List<IEnumerator>();
	Wait mWait = Wait.NextFrame;
	float mTime = 0f;
	Coroutine mOther;
	AsyncOperation mAsync;
	int mLastFrame = -1;

	internal Coroutine (MonoBehaviour owner, IEnumerator routine, string methodName)
	{
		mOwner = owner;
		mRoot = routine;
		mMethodName = methodName;
		mStack.Add(routine);
	}

	/// <summary>
	/// Run a new coroutine up to its first yield and keep it if it isn't finished.
	/// </summary>

	static internal void Begin (Coroutine c)
	{
		c.Step();
		if (!c.mDone) mAll.Add(c);
	}

	/// <summary>
	/// Stop the owner's coroutines that match (all of them if match is null).
	/// </summary>

	static internal void StopWhere (MonoBehaviour owner, Predicate<Coroutine> match)
	{
		for (int i = 0; i < mAll.Count; ++i)
		{
			Coroutine c = mAll[i];
			if ((object)c.mOwner == (object)owner && (match == null || match(c))) c.mDone = true;
		}
	}

	/// <summary>
	/// Run until the next yield that waits (nested enumerators run in place).
	/// </summary>

	void Step ()
	{
		mLastFrame = Time.frameCount;

		while (!mDone)
		{
			if (mStack.Count == 0)
			{
				mDone = true;
				return;
			}

			IEnumerator top = mStack[mStack.Count - 1];
			bool more;

			try { more = top.MoveNext(); }
			catch (Exception ex)
			{
				Debug.LogException(ex);
				mDone = true;
				return;
			}

			if (mDone) return;

			if (!more)
			{
				mStack.RemoveAt(mStack.Count - 1);
				continue;
			}

			object cur = top.Current;

			if (cur == null)
			{
				mWait = Wait.NextFrame;
			}
			else if (cur is WaitForSeconds)
			{
				mWait = Wait.Time;
				mTime = Time.time + ((WaitForSeconds)cur).mSeconds;
			}
			else if (cur is WaitForEndOfFrame)
			{
				mWait = Wait.EndOfFrame;
			}
			else if (cur is WaitForFixedUpdate)
			{
				mWait = Wait.FixedUpdate;
			}
			else if (cur is Coroutine)
			{
				mOther = (Coroutine)cur;
				if (mOther.mDone) continue;
				mWait = Wait.Routine;
			}
			else if (cur is AsyncOperation)
			{
				mAsync = (AsyncOperation)cur;
				if (mAsync.mDone) continue;
				mWait = Wait.Async;
			}
			else if (cur is IEnumerator)
			{
				mStack.Add((IEnumerator)cur);
				continue;
			}
			else mWait = Wait.NextFrame;
			return;
		}
	}

	/// <summary>
	/// Frame loop: resume the coroutines waiting for this point of the frame.
	/// </summary>

	static void Run (bool update, bool endOfFrame, bool fixedUpdate)
	{
		if (mAll.Count == 0) return;
		int frame = Time.frameCount;
		float now = Time.time + 0.0001f;
		List<Coroutine> list = new List<Coroutine>(mAll);

		for (int i = 0; i < list.Count; ++i)
		{
			Coroutine c = list[i];
			if (c.mDone) continue;

			MonoBehaviour mb = c.mOwner;

			if (mb.mDestroyed || ReferenceEquals(mb.mGameObject, null) || !mb.mGameObject.activeInHierarchy)
			{
				c.mDone = true;
				continue;
			}

			bool resume = false;

			switch (c.mWait)
			{
				case Wait.NextFrame: resume = update && c.mLastFrame != frame; break;
				case Wait.Time: resume = update && c.mTime <= now && c.mLastFrame != frame; break;
				case Wait.EndOfFrame: resume = endOfFrame; break;
				case Wait.FixedUpdate: resume = fixedUpdate && c.mLastFrame != frame; break;
				case Wait.Routine: resume = update && c.mOther.mDone; break;
				case Wait.Async: resume = update && c.mAsync.mDone; break;
			}
			if (resume) c.Step();
		}
		mAll.RemoveAll(delegate(Coroutine c) { return c.mDone; });
	}

	static internal void RunUpdate () { Run(true, false, false); }
	static internal void RunEndOfFrame () { Run(false, true, false); }
	static internal void RunFixedUpdate () { Run(false, false, true); }
}
}
