// Stand-in for UnityEngine's Object (the engine can't be had here): written from the game's calls.
// Unity's null test (a destroyed object compares equal to null), Instantiate, Destroy, DontDestroyOnLoad, FindObject(s)OfType.

using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
/// <summary>
/// Base of everything the engine keeps: game objects, components and assets.
/// </summary>

public class Object
{
	static int mNextID = 1;

	internal int mID;
	internal bool mDestroyed = false;
	internal string mName = "";

	/// <summary>
	/// Objects timed for destruction (Destroy with a delay), and the ones due at the end of this frame.
	/// </summary>

	internal class PendingDestroy { public Object obj; public float time; }
	static internal List<PendingDestroy> mTimed = new List<PendingDestroy>();
	static internal List<Object> mPending = new List<Object>();

	public Object () { mID = mNextID++; }

	/// <summary>
	/// Object's name. A component's name is its game object's name.
	/// </summary>

	public string name
	{
		get
		{
			Component c = this as Component;
			if (c != null && !ReferenceEquals(c.mGameObject, null)) return c.mGameObject.mName;
			return mName;
		}
		set
		{
			Component c = this as Component;
			if (c != null && !ReferenceEquals(c.mGameObject, null)) c.mGameObject.mName = value;
			else mName = value;
		}
	}

	/// <summary>
	/// Unique identifier of this object.
	/// </summary>

	public int GetInstanceID () { return mID; }

	public override string ToString () { return name + " (" + GetType().Name + ")"; }

	// ============================== Unity's null test

	static internal bool IsAlive (Object o) { return !ReferenceEquals(o, null) && !o.mDestroyed; }

	static public bool operator == (Object a, Object b)
	{
		bool an = !IsAlive(a);
		bool bn = !IsAlive(b);
		if (an || bn) return an && bn;
		return ReferenceEquals(a, b);
	}

	static public bool operator != (Object a, Object b) { return !(a == b); }

	static public implicit operator bool (Object o) { return IsAlive(o); }

	public override bool Equals (object o)
	{
		Object other = o as Object;
		if (o != null && ReferenceEquals(other, null)) return false;
		return this == other;
	}

	public override int GetHashCode () { return mID; }

	// ============================== Instantiate

	/// <summary>
	/// Copy of the object. A game object is copied with its children, components and field values;
	/// references that point inside the copied hierarchy are pointed at the copy.
	/// </summary>

	static public Object Instantiate (Object original)
	{
		if (!IsAlive(original)) throw new ArgumentException("The Object you want to instantiate is null.");

		GameObject go = original as GameObject;
		Component comp = original as Component;

		if (!ReferenceEquals(go, null) || !ReferenceEquals(comp, null))
		{
			GameObject src = !ReferenceEquals(go, null) ? go : comp.gameObject;
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject copy = GameObject.CloneHierarchy(src, map);
			copy.mName = src.mName + "(Clone)";

			// The copy is a root where the original is in the world
			copy.transform.localPosition = src.transform.position;
			copy.transform.localRotation = src.transform.rotation;
			copy.OnCloned(map);
			if (!ReferenceEquals(go, null)) return copy;
			return map[comp];
		}

		// Assets: a shallow copy with its own identity
		Object clone = (Object)original.MemberwiseClone();
		clone.mID = mNextID++;
		clone.mName = original.mName + "(Clone)";
		return clone;
	}

	/// <summary>
	/// Copy of the object placed at the given world position and rotation.
	/// </summary>

	static public Object Instantiate (Object original, Vector3 position, Quaternion rotation)
	{
		if (!IsAlive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
		GameObject src = original as GameObject;
		if (ReferenceEquals(src, null) && original is Component) src = ((Component)original).gameObject;
		if (ReferenceEquals(src, null)) return Instantiate(original);

		Dictionary<Object, Object> map = new Dictionary<Object, Object>();
		GameObject copy = GameObject.CloneHierarchy(src, map);
		copy.mName = src.mName + "(Clone)";
		copy.transform.localPosition = position;
		copy.transform.localRotation = rotation;
		copy.OnCloned(map);
		return (original is GameObject) ? (Object)copy : map[original];
	}

	/// <summary>
	/// Typed copy of the object.
	/// </summary>

	static public T Instantiate<T> (T original) where T : Object { return (T)Instantiate((Object)original); }

	/// <summary>
	/// Typed copy of the object placed at the given world position and rotation.
	/// </summary>

	static public T Instantiate<T> (T original, Vector3 position, Quaternion rotation) where T : Object
	{
		return (T)Instantiate((Object)original, position, rotation);
	}

	// ============================== Destroy

	/// <summary>
	/// Destroy the object at the end of the frame (or after 't' simulated seconds).
	/// </summary>

	static public void Destroy (Object obj) { Destroy(obj, 0f); }

	/// <summary>
	/// Destroy the object after 't' simulated seconds (at the end of the frame it becomes due).
	/// </summary>

	static public void Destroy (Object obj, float t)
	{
		if (!IsAlive(obj)) return;

		if (Engine.mLoadingScene)
		{
			DestroyNow(obj);
		}
		else if (t > 0f)
		{
			PendingDestroy pd = new PendingDestroy();
			pd.obj = obj;
			pd.time = Time.time + t;
			mTimed.Add(pd);
		}
		else if (!mPending.Contains(obj)) mPending.Add(obj);
	}

	/// <summary>
	/// Destroy the object right away.
	/// </summary>

	static public void DestroyImmediate (Object obj) { DestroyNow(obj); }

	/// <summary>
	/// Destroy the object right away.
	/// </summary>

	static public void DestroyImmediate (Object obj, bool allowDestroyingAssets) { DestroyNow(obj); }

	/// <summary>
	/// Keep the object (its root game object) when a new level is loaded.
	/// </summary>

	static public void DontDestroyOnLoad (Object obj)
	{
		if (!IsAlive(obj)) return;
		GameObject go = obj as GameObject;
		if (ReferenceEquals(go, null) && obj is Component) go = ((Component)obj).gameObject;
		if (!ReferenceEquals(go, null)) go.transform.root.gameObject.mKeep = true;
	}

	/// <summary>
	/// Destroy the object now: OnDisable and OnDestroy go to the behaviours, then every part reads as null.
	/// </summary>

	static internal void DestroyNow (Object obj)
	{
		if (!IsAlive(obj)) return;

		GameObject go = obj as GameObject;

		if (!ReferenceEquals(go, null))
		{
			List<GameObject> all = new List<GameObject>();
			go.CollectTree(all);

			// Behaviours are told first, while everything is still there
			for (int i = 0; i < all.Count; ++i)
			{
				List<Component> comps = new List<Component>(all[i].mComponents);
				for (int c = 0; c < comps.Count; ++c)
				{
					MonoBehaviour mb = comps[c] as MonoBehaviour;
					if (!ReferenceEquals(mb, null)) mb.SetEnabledState(false);
				}
			}

			for (int i = 0; i < all.Count; ++i)
			{
				List<Component> comps = new List<Component>(all[i].mComponents);
				for (int c = 0; c < comps.Count; ++c)
				{
					MonoBehaviour mb = comps[c] as MonoBehaviour;
					if (!ReferenceEquals(mb, null) && mb.mAwoken && !mb.mDestroyed) mb.CallMessage("OnDestroy");
				}
			}

			if (go.mDestroyed) return;

			Transform parent = go.transform.mParent;
			if (!ReferenceEquals(parent, null)) parent.mChildren.Remove(go.transform);
			go.transform.mParent = null;

			for (int i = 0; i < all.Count; ++i)
			{
				GameObject g = all[i];
				for (int c = 0; c < g.mComponents.Count; ++c) g.mComponents[c].mDestroyed = true;
				g.mDestroyed = true;
			}
			GameObject.mNeedsCompact = true;
			return;
		}

		Component comp = obj as Component;

		if (!ReferenceEquals(comp, null))
		{
			// Unity refuses to destroy a transform on its own
			if (comp is Transform) return;

			MonoBehaviour mb = comp as MonoBehaviour;

			if (!ReferenceEquals(mb, null))
			{
				mb.SetEnabledState(false);
				if (mb.mAwoken && !mb.mDestroyed) mb.CallMessage("OnDestroy");
			}
			if (!ReferenceEquals(comp.mGameObject, null)) comp.mGameObject.mComponents.Remove(comp);
			comp.mDestroyed = true;
			GameObject.mNeedsCompact = true;
			return;
		}
		obj.mDestroyed = true;
	}

	/// <summary>
	/// End of frame: destroy what is due.
	/// </summary>

	static internal void ProcessDestroys ()
	{
		if (mTimed.Count > 0)
		{
			float now = Time.time;
			for (int i = 0; i < mTimed.Count; )
			{
				if (mTimed[i].time <= now + 0.0001f)
				{
					Object o = mTimed[i].obj;
					mTimed.RemoveAt(i);
					if (!mPending.Contains(o)) mPending.Add(o);
				}
				else ++i;
			}
		}

		while (mPending.Count > 0)
		{
			List<Object> list = new List<Object>(mPending);
			mPending.Clear();
			for (int i = 0; i < list.Count; ++i) DestroyNow(list[i]);
		}
	}

	// ============================== Find

	/// <summary>
	/// The first active loaded object of the given type.
	/// </summary>

	static public Object FindObjectOfType (Type type)
	{
		Object[] all = FindObjectsOfType(type, true);
		return all.Length > 0 ? all[0] : null;
	}

	/// <summary>
	/// Every active loaded object of the given type.
	/// </summary>

	static public Object[] FindObjectsOfType (Type type) { return FindObjectsOfType(type, false); }

	static Object[] FindObjectsOfType (Type type, bool firstOnly)
	{
		List<Object> list = new List<Object>();
		List<GameObject> gos = GameObject.mAll;

		for (int i = 0, imax = gos.Count; i < imax; ++i)
		{
			GameObject go = gos[i];
			if (go.mDestroyed || go.mAsset || !go.activeInHierarchy) continue;

			if (type.IsAssignableFrom(typeof(GameObject)))
			{
				list.Add(go);
				if (firstOnly) break;
				continue;
			}

			for (int c = 0; c < go.mComponents.Count; ++c)
			{
				Component comp = go.mComponents[c];
				if (comp.mDestroyed || !type.IsInstanceOfType(comp)) continue;
				list.Add(comp);
				if (firstOnly) break;
			}
			if (firstOnly && list.Count > 0) break;
		}
		return list.ToArray();
	}

	/// <summary>
	/// The first active loaded object of the given type.
	/// </summary>

	static public T FindObjectOfType<T> () where T : Object { return (T)FindObjectOfType(typeof(T)); }

	/// <summary>
	/// Every active loaded object of the given type.
	/// </summary>

	static public T[] FindObjectsOfType<T> () where T : Object
	{
		Object[] all = FindObjectsOfType(typeof(T));
		T[] result = new T[all.Length];
		for (int i = 0; i < all.Length; ++i) result[i] = (T)all[i];
		return result;
	}
}
}
