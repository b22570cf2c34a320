// Stand-in for NGUI's EventDelegate (NGUI can't be had here): written from the game's calls.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// A callback kept in a widget's event list (onClick, onChange, onSubmit, onFinished...): either a plain delegate,
/// or a target behaviour and the name of a method without parameters on it. Serializable, so that a copied object's
/// named-method delegates point at the copy's behaviours.
/// </summary>

[System.Serializable]
public class EventDelegate
{
	/// <summary>
	/// The delegate form of the callback.
	/// </summary>

	public delegate void Callback ();

	/// <summary>
	/// If set, the delegate is removed from its list after it runs once.
	/// </summary>

	public bool oneShot = false;

	Callback mCallback;
	MonoBehaviour mTarget;
	string mMethodName;

	public EventDelegate () { }
	public EventDelegate (Callback call) { mCallback = call; }
	public EventDelegate (MonoBehaviour target, string methodName) { mTarget = target; mMethodName = methodName; }

	/// <summary>
	/// Target behaviour of the named-method form.
	/// </summary>

	public MonoBehaviour target { get { return mTarget; } set { mTarget = value; mCallback = null; } }

	/// <summary>
	/// Method name of the named-method form.
	/// </summary>

	public string methodName { get { return mMethodName; } set { mMethodName = value; mCallback = null; } }

	/// <summary>
	/// Whether there is something to call.
	/// </summary>

	public bool isValid { get { return mCallback != null || (mTarget != null && !string.IsNullOrEmpty(mMethodName)); } }

	/// <summary>
	/// Whether this delegate stands for the specified callback.
	/// </summary>

	public bool Matches (Callback call)
	{
		if (call == null) return false;
		if (mCallback != null) return mCallback == call;
		return mTarget != null && (object)call.Target == (object)mTarget && call.Method.Name == mMethodName;
	}

	/// <summary>
	/// Run the callback. Returns whether something was called.
	/// </summary>

	public bool Execute ()
	{
		if (mCallback != null)
		{
			mCallback();
			return true;
		}

		if (mTarget != null && !string.IsNullOrEmpty(mMethodName))
		{
			MethodInfo mi = mTarget.GetType().GetMethod(mMethodName,
				BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, System.Type.EmptyTypes, null);

			if (mi != null)
			{
				mi.Invoke(mTarget, null);
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Run every delegate of the list (one-shot ones are removed).
	/// </summary>

	static public void Execute (List<EventDelegate> list)
	{
		if (list == null || list.Count == 0) return;
		EventDelegate[] copy = list.ToArray();

		for (int i = 0; i < copy.Length; ++i)
		{
			EventDelegate del = copy[i];
			if (del == null) continue;
			if (del.oneShot) list.Remove(del);
			del.Execute();
		}
	}

	/// <summary>
	/// Whether the list holds at least one valid delegate.
	/// </summary>

	static public bool IsValid (List<EventDelegate> list)
	{
		if (list != null) for (int i = 0; i < list.Count; ++i) if (list[i] != null && list[i].isValid) return true;
		return false;
	}

	/// <summary>
	/// Replace the list's contents with the specified callback.
	/// </summary>

	static public EventDelegate Set (List<EventDelegate> list, Callback callback)
	{
		if (list == null) return null;
		EventDelegate del = new EventDelegate(callback);
		list.Clear();
		list.Add(del);
		return del;
	}

	/// <summary>
	/// Replace the list's contents with the specified delegate.
	/// </summary>

	static public void Set (List<EventDelegate> list, EventDelegate del)
	{
		if (list == null) return;
		list.Clear();
		list.Add(del);
	}

	/// <summary>
	/// Add the callback unless the list already has it.
	/// </summary>

	static public EventDelegate Add (List<EventDelegate> list, Callback callback) { return Add(list, callback, false); }

	/// <summary>
	/// Add the callback unless the list already has it, optionally as a one-shot delegate.
	/// </summary>

	static public EventDelegate Add (List<EventDelegate> list, Callback callback, bool oneShot)
	{
		if (list == null) return null;

		for (int i = 0; i < list.Count; ++i)
			if (list[i] != null && list[i].Matches(callback)) return list[i];

		EventDelegate del = new EventDelegate(callback);
		del.oneShot = oneShot;
		list.Add(del);
		return del;
	}

	/// <summary>
	/// Add the delegate to the list.
	/// </summary>

	static public void Add (List<EventDelegate> list, EventDelegate ev)
	{
		if (list != null && ev != null && !list.Contains(ev)) list.Add(ev);
	}

	/// <summary>
	/// Remove the callback from the list. Returns whether it was there.
	/// </summary>

	static public bool Remove (List<EventDelegate> list, Callback callback)
	{
		if (list == null) return false;

		for (int i = 0; i < list.Count; ++i)
		{
			if (list[i] != null && list[i].Matches(callback))
			{
				list.RemoveAt(i);
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Remove the delegate from the list.
	/// </summary>

	static public bool Remove (List<EventDelegate> list, EventDelegate ev) { return list != null && list.Remove(ev); }
}
