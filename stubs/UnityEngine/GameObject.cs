// Stand-in for UnityEngine's GameObject (the engine can't be had here): written from the game's calls.
// A named node with a Transform and components; active state, component look-ups, messages and the copy used by Instantiate.

using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
/// <summary>
/// How SendMessage reacts when nothing receives the message.
/// </summary>

public enum SendMessageOptions
{
	RequireReceiver = 0,
	DontRequireReceiver = 1,
}

/// <summary>
/// Entity of the scene: a Transform plus any number of components.
/// </summary>

public sealed class GameObject : Object
{
	/// <summary>
	/// Every game object alive, in creation order (destroyed ones are dropped at the end of the frame).
	/// </summary>

	static internal List<GameObject> mAll = new List<GameObject>();
	static internal bool mNeedsCompact = false;

	/// <summary>
	/// While above zero, new game objects are assets (prefabs): out of the scene and given no messages.
	/// </summary>

	static internal int mAssetDepth = 0;

	internal List<Component> mComponents = new List<Component>();
	internal Transform mTrans;
	internal bool mActiveSelf = true;
	internal bool mAsset = false;
	internal bool mKeep = false;
	string mTag = "Untagged";

	/// <summary>
	/// Layer the object is in (0-31).
	/// </summary>

	public int layer = 0;

	/// <summary>
	/// Static flag (kept only).
	/// </summary>

	public bool isStatic = false;

	public GameObject () : this("New Game Object") { }

	public GameObject (string name)
	{
		mName = name;
		mAsset = mAssetDepth > 0;
		mTrans = new Transform();
		mTrans.mGameObject = this;
		mComponents.Add(mTrans);
		mAll.Add(this);
	}

	public GameObject (string name, params Type[] components) : this(name)
	{
		if (components != null) for (int i = 0; i < components.Length; ++i) AddComponent(components[i]);
	}

	/// <summary>
	/// The object's transform.
	/// </summary>

	public Transform transform { get { return mTrans; } }

	/// <summary>
	/// The object itself (so that code written for components reads the same).
	/// </summary>

	public GameObject gameObject { get { return this; } }

	/// <summary>
	/// Object's tag.
	/// </summary>

	public string tag { get { return mTag; } set { mTag = string.IsNullOrEmpty(value) ? "Untagged" : value; } }

	/// <summary>
	/// Whether the object has the given tag.
	/// </summary>

	public bool CompareTag (string tag) { return mTag == tag; }

	// ============================== Active state

	/// <summary>
	/// The object's own active flag.
	/// </summary>

	public bool activeSelf { get { return mActiveSelf; } }

	/// <summary>
	/// Active itself and every parent active, and in the scene (a prefab asset is not).
	/// </summary>

	public bool activeInHierarchy { get { return !mAsset && activeInTree; } }

	/// <summary>
	/// Active itself and every parent active (prefab assets included: component look-ups use this).
	/// </summary>

	internal bool activeInTree
	{
		get
		{
			if (mDestroyed) return false;
			for (Transform t = mTrans; !ReferenceEquals(t, null); t = t.mParent)
				if (!t.mGameObject.mActiveSelf) return false;
			return true;
		}
	}

	/// <summary>
	/// Old (Unity 3) name of the active flag.
	/// </summary>

	public bool active { get { return activeInHierarchy; } set { SetActive(value); } }

	/// <summary>
	/// Activate or deactivate the object: Awake (first time), OnEnable and OnDisable go to the behaviours below it.
	/// </summary>

	public void SetActive (bool value)
	{
		if (mDestroyed || mActiveSelf == value) return;
		bool was = activeInHierarchy;
		mActiveSelf = value;
		bool now = activeInHierarchy;
		if (was == now) return;
		if (now) ActivateTree();
		else DeactivateTree();
	}

	/// <summary>
	/// Activate or deactivate the object and all of its children.
	/// </summary>

	public void SetActiveRecursively (bool state)
	{
		List<Transform> list = new List<Transform>(mTrans.mChildren);
		for (int i = 0; i < list.Count; ++i) list[i].gameObject.SetActiveRecursively(state);
		SetActive(state);
	}

	/// <summary>
	/// Whether messages go to this object's behaviours now.
	/// </summary>

	internal bool messagesOn { get { return !mAsset && !mDestroyed && !Engine.mLoadingScene; } }

	/// <summary>
	/// The object became active in the hierarchy: wake its behaviours and enable them, then its active children.
	/// </summary>

	internal void ActivateTree ()
	{
		if (!messagesOn || !activeInHierarchy) return;
		List<Component> comps = new List<Component>(mComponents);

		for (int i = 0; i < comps.Count; ++i)
		{
			MonoBehaviour mb = comps[i] as MonoBehaviour;
			if (ReferenceEquals(mb, null) || mb.mDestroyed) continue;
			if (!activeInHierarchy) return;
			mb.Wake();
			mb.SetEnabledState(mb.mEnabled && activeInHierarchy);
		}

		List<Transform> children = new List<Transform>(mTrans.mChildren);
		for (int i = 0; i < children.Count; ++i)
		{
			GameObject child = children[i].mGameObject;
			if (child.mActiveSelf && !child.mDestroyed) child.ActivateTree();
		}
	}

	/// <summary>
	/// The object stopped being active in the hierarchy: OnDisable to its behaviours, their coroutines stop, its colliders
	/// lose their ignored collisions.
	/// </summary>

	internal void DeactivateTree ()
	{
		if (mAsset || mDestroyed) return;
		List<Component> comps = new List<Component>(mComponents);

		for (int i = 0; i < comps.Count; ++i)
		{
			Collider col = comps[i] as Collider;
			if (!ReferenceEquals(col, null)) Physics.ForgetIgnoredCollisions(col);
			MonoBehaviour mb = comps[i] as MonoBehaviour;
			if (ReferenceEquals(mb, null) || mb.mDestroyed) continue;
			mb.SetEnabledState(false);
			mb.StopAllCoroutines();
		}

		List<Transform> children = new List<Transform>(mTrans.mChildren);
		for (int i = 0; i < children.Count; ++i)
		{
			GameObject child = children[i].mGameObject;
			if (child.mActiveSelf && !child.mDestroyed) child.DeactivateTree();
		}
	}

	/// <summary>
	/// This object and every object below it, parents first.
	/// </summary>

	internal void CollectTree (List<GameObject> list)
	{
		list.Add(this);
		for (int i = 0; i < mTrans.mChildren.Count; ++i) mTrans.mChildren[i].mGameObject.CollectTree(list);
	}

	/// <summary>
	/// Drop the destroyed objects from the list of every object.
	/// </summary>

	static internal void Compact ()
	{
		if (!mNeedsCompact) return;
		mNeedsCompact = false;
		mAll.RemoveAll(delegate(GameObject g) { return g.mDestroyed; });
		MonoBehaviour.mAll.RemoveAll(delegate(MonoBehaviour m) { return m.mDestroyed; });
	}

	// ============================== Components

	/// <summary>
	/// Add a component of the given type (and the ones it requires). Awake and OnEnable follow right away on an active object.
	/// </summary>

	public Component AddComponent (Type type)
	{
		if (mDestroyed || type == null) return null;

		if (type.IsAbstract || !typeof(Component).IsAssignableFrom(type))
		{
			Debug.LogError("AddComponent asking for invalid type '" + type.Name + "'");
			return null;
		}

		// Components required by the type come first
		object[] reqs = type.GetCustomAttributes(typeof(RequireComponent), true);

		for (int i = 0; i < reqs.Length; ++i)
		{
			RequireComponent rc = (RequireComponent)reqs[i];
			AddRequired(rc.mType0);
			AddRequired(rc.mType1);
			AddRequired(rc.mType2);
		}

		if (type == typeof(Transform)) return mTrans;

		Component comp = CreateComponent(type);
		comp.mGameObject = this;
		mComponents.Add(comp);

		MonoBehaviour mb = comp as MonoBehaviour;

		if (!ReferenceEquals(mb, null))
		{
			if (!mAsset) MonoBehaviour.mAll.Add(mb);

			if (messagesOn && activeInHierarchy)
			{
				mb.Wake();
				if (!mb.mDestroyed) mb.SetEnabledState(mb.mEnabled && activeInHierarchy);
			}
		}
		return comp;
	}

	void AddRequired (Type t)
	{
		if (t != null && ReferenceEquals(GetComponent(t), null) && !t.IsAbstract) AddComponent(t);
	}

	/// <summary>
	/// Add a component of the given type.
	/// </summary>

	public T AddComponent<T> () where T : Component { return (T)AddComponent(typeof(T)); }

	/// <summary>
	/// Add a component by its type's name.
	/// </summary>

	public Component AddComponent (string className)
	{
		Type t = FindType(className);
		return t != null ? AddComponent(t) : null;
	}

	/// <summary>
	/// New instance of a component type, made without any engine message.
	/// </summary>

	static internal Component CreateComponent (Type type)
	{
		return (Component)Activator.CreateInstance(type, true);
	}

	/// <summary>
	/// A type by its name, searched in every loaded assembly.
	/// </summary>

	static internal Type FindType (string name)
	{
		foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
		{
			Type t = asm.GetType(name, false);
			if (t != null) return t;
		}

		foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
		{
			Type[] types;
			try { types = asm.GetTypes(); }
			catch (ReflectionTypeLoadException ex) { types = ex.Types; }

			foreach (Type t in types)
				if (t != null && t.Name == name && typeof(Component).IsAssignableFrom(t)) return t;
		}
		return null;
	}

	/// <summary>
	/// The first component of the given type (or an interface it implements), or null.
	/// </summary>

	public Component GetComponent (Type type)
	{
		if (mDestroyed) return null;
		for (int i = 0; i < mComponents.Count; ++i)
		{
			Component c = mComponents[i];
			if (!c.mDestroyed && type.IsInstanceOfType(c)) return c;
		}
		return null;
	}

	/// <summary>
	/// The first component of the given type, or null.
	/// </summary>

	public T GetComponent<T> () { return (T)(object)GetComponent(typeof(T)); }

	/// <summary>
	/// The first component whose type has the given name, or null.
	/// </summary>

	public Component GetComponent (string type)
	{
		if (mDestroyed) return null;
		for (int i = 0; i < mComponents.Count; ++i)
		{
			Component c = mComponents[i];
			if (c.mDestroyed) continue;
			for (Type t = c.GetType(); t != null; t = t.BaseType)
				if (t.Name == type) return c;
		}
		return null;
	}

	/// <summary>
	/// Every component of the given type.
	/// </summary>

	public Component[] GetComponents (Type type)
	{
		List<Component> list = new List<Component>();
		CollectComponents(type, list);
		return list.ToArray();
	}

	/// <summary>
	/// Every component of the given type.
	/// </summary>

	public T[] GetComponents<T> ()
	{
		List<Component> list = new List<Component>();
		CollectComponents(typeof(T), list);
		return Cast<T>(list);
	}

	/// <summary>
	/// Every component of the given type, written into the list.
	/// </summary>

	public void GetComponents<T> (List<T> results)
	{
		results.Clear();
		List<Component> list = new List<Component>();
		CollectComponents(typeof(T), list);
		for (int i = 0; i < list.Count; ++i) results.Add((T)(object)list[i]);
	}

	void CollectComponents (Type type, List<Component> list)
	{
		if (mDestroyed) return;
		for (int i = 0; i < mComponents.Count; ++i)
		{
			Component c = mComponents[i];
			if (!c.mDestroyed && type.IsInstanceOfType(c)) list.Add(c);
		}
	}

	static internal T[] Cast<T> (List<Component> list)
	{
		T[] result = new T[list.Count];
		for (int i = 0; i < list.Count; ++i) result[i] = (T)(object)list[i];
		return result;
	}

	/// <summary>
	/// The first component of the given type on this object or below it (depth first), active objects only.
	/// </summary>

	public Component GetComponentInChildren (Type type) { return GetComponentInChildren(type, false); }

	/// <summary>
	/// The first component of the given type on this object or below it (depth first).
	/// </summary>

	public Component GetComponentInChildren (Type type, bool includeInactive)
	{
		if (mDestroyed) return null;
		if (!includeInactive && !activeInTree) return null;
		Component c = GetComponent(type);
		if (!ReferenceEquals(c, null)) return c;

		for (int i = 0; i < mTrans.mChildren.Count; ++i)
		{
			c = mTrans.mChildren[i].mGameObject.GetComponentInChildren(type, includeInactive);
			if (!ReferenceEquals(c, null)) return c;
		}
		return null;
	}

	/// <summary>
	/// The first component of the given type on this object or below it, active objects only.
	/// </summary>

	public T GetComponentInChildren<T> () { return (T)(object)GetComponentInChildren(typeof(T), false); }

	/// <summary>
	/// The first component of the given type on this object or below it.
	/// </summary>

	public T GetComponentInChildren<T> (bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }

	/// <summary>
	/// Every component of the given type on this object and below it.
	/// </summary>

	public Component[] GetComponentsInChildren (Type type, bool includeInactive = false)
	{
		List<Component> list = new List<Component>();
		CollectInChildren(type, includeInactive, list);
		return list.ToArray();
	}

	/// <summary>
	/// Every component of the given type on this object and below it.
	/// </summary>

	public T[] GetComponentsInChildren<T> () { return GetComponentsInChildren<T>(false); }

	/// <summary>
	/// Every component of the given type on this object and below it.
	/// </summary>

	public T[] GetComponentsInChildren<T> (bool includeInactive)
	{
		List<Component> list = new List<Component>();
		CollectInChildren(typeof(T), includeInactive, list);
		return Cast<T>(list);
	}

	/// <summary>
	/// Every component of the given type on this object and below it, written into the list.
	/// </summary>

	public void GetComponentsInChildren<T> (bool includeInactive, List<T> results)
	{
		results.Clear();
		List<Component> list = new List<Component>();
		CollectInChildren(typeof(T), includeInactive, list);
		for (int i = 0; i < list.Count; ++i) results.Add((T)(object)list[i]);
	}

	/// <summary>
	/// Every component of the given type on this object and below it, written into the list.
	/// </summary>

	public void GetComponentsInChildren<T> (List<T> results) { GetComponentsInChildren<T>(false, results); }

	internal void CollectInChildren (Type type, bool includeInactive, List<Component> list)
	{
		if (!includeInactive && !activeInTree) return;
		CollectBelow(type, includeInactive, list);
	}

	void CollectBelow (Type type, bool includeInactive, List<Component> list)
	{
		if (mDestroyed) return;
		if (!includeInactive && !mActiveSelf) return;
		CollectComponents(type, list);
		for (int i = 0; i < mTrans.mChildren.Count; ++i)
			mTrans.mChildren[i].mGameObject.CollectBelow(type, includeInactive, list);
	}

	/// <summary>
	/// The first component of the given type on this object or above it.
	/// </summary>

	public Component GetComponentInParent (Type type)
	{
		for (Transform t = mTrans; !ReferenceEquals(t, null); t = t.mParent)
		{
			Component c = t.mGameObject.GetComponent(type);
			if (!ReferenceEquals(c, null)) return c;
		}
		return null;
	}

	/// <summary>
	/// The first component of the given type on this object or above it.
	/// </summary>

	public T GetComponentInParent<T> () { return (T)(object)GetComponentInParent(typeof(T)); }

	/// <summary>
	/// Every component of the given type on this object and above it.
	/// </summary>

	public T[] GetComponentsInParent<T> (bool includeInactive = false)
	{
		List<Component> list = new List<Component>();
		for (Transform t = mTrans; !ReferenceEquals(t, null); t = t.mParent)
			if (includeInactive || t.mGameObject.activeInTree) t.mGameObject.CollectComponents(typeof(T), list);
		return Cast<T>(list);
	}

	/// <summary>
	/// Every component of the given type on this object and above it.
	/// </summary>

	public Component[] GetComponentsInParent (Type type, bool includeInactive = false)
	{
		List<Component> list = new List<Component>();
		for (Transform t = mTrans; !ReferenceEquals(t, null); t = t.mParent)
			if (includeInactive || t.mGameObject.activeInTree) t.mGameObject.CollectComponents(type, list);
		return list.ToArray();
	}

	// ============================== Shortcuts (Unity 4)

	public Collider collider { get { return GetComponent<Collider>(); } }
	public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
	public Renderer renderer { get { return GetComponent<Renderer>(); } }
	public Camera camera { get { return GetComponent<Camera>(); } }
	public Light light { get { return GetComponent<Light>(); } }
	public AudioSource audio { get { return GetComponent<AudioSource>(); } }
	public Animation animation { get { return GetComponent<Animation>(); } }
	public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }

	// ============================== Messages

	/// <summary>
	/// Call the named method on every behaviour of this object.
	/// </summary>

	public void SendMessage (string methodName) { SendMessage(methodName, null, false, SendMessageOptions.RequireReceiver); }
	public void SendMessage (string methodName, object value) { SendMessage(methodName, value, true, SendMessageOptions.RequireReceiver); }
	public void SendMessage (string methodName, object value, SendMessageOptions options) { SendMessage(methodName, value, true, options); }
	public void SendMessage (string methodName, SendMessageOptions options) { SendMessage(methodName, null, false, options); }

	void SendMessage (string methodName, object value, bool hasValue, SendMessageOptions options)
	{
		bool found = Deliver(methodName, value, hasValue);
		if (!found && options == SendMessageOptions.RequireReceiver && messagesOn && activeInHierarchy)
			Debug.LogError("SendMessage " + methodName + " has no receiver!");
	}

	/// <summary>
	/// Call the named method on every behaviour of this object and of every active object below it.
	/// </summary>

	public void BroadcastMessage (string methodName) { BroadcastMessage(methodName, null, false, SendMessageOptions.RequireReceiver); }
	public void BroadcastMessage (string methodName, object parameter) { BroadcastMessage(methodName, parameter, true, SendMessageOptions.RequireReceiver); }
	public void BroadcastMessage (string methodName, object parameter, SendMessageOptions options) { BroadcastMessage(methodName, parameter, true, options); }
	public void BroadcastMessage (string methodName, SendMessageOptions options) { BroadcastMessage(methodName, null, false, options); }

	void BroadcastMessage (string methodName, object value, bool hasValue, SendMessageOptions options)
	{
		List<GameObject> all = new List<GameObject>();
		CollectTree(all);
		bool found = false;
		for (int i = 0; i < all.Count; ++i)
			if (all[i].Deliver(methodName, value, hasValue)) found = true;
		if (!found && options == SendMessageOptions.RequireReceiver && messagesOn && activeInHierarchy)
			Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
	}

	/// <summary>
	/// Call the named method on every behaviour of this object and of its parents.
	/// </summary>

	public void SendMessageUpwards (string methodName) { SendMessageUpwards(methodName, null, false, SendMessageOptions.RequireReceiver); }
	public void SendMessageUpwards (string methodName, object value) { SendMessageUpwards(methodName, value, true, SendMessageOptions.RequireReceiver); }
	public void SendMessageUpwards (string methodName, object value, SendMessageOptions options) { SendMessageUpwards(methodName, value, true, options); }
	public void SendMessageUpwards (string methodName, SendMessageOptions options) { SendMessageUpwards(methodName, null, false, options); }

	void SendMessageUpwards (string methodName, object value, bool hasValue, SendMessageOptions options)
	{
		bool found = false;
		for (Transform t = mTrans; !ReferenceEquals(t, null); t = t.mParent)
			if (t.mGameObject.Deliver(methodName, value, hasValue)) found = true;
		if (!found && options == SendMessageOptions.RequireReceiver && messagesOn && activeInHierarchy)
			Debug.LogError("SendMessageUpwards " + methodName + " has no receiver!");
	}

	/// <summary>
	/// Call the named method on each behaviour of this object (messages don't reach inactive objects). True if any had it.
	/// </summary>

	internal bool Deliver (string methodName, object value, bool hasValue)
	{
		if (!messagesOn || !activeInHierarchy) return false;
		bool found = false;
		List<Component> comps = new List<Component>(mComponents);

		for (int i = 0; i < comps.Count; ++i)
		{
			MonoBehaviour mb = comps[i] as MonoBehaviour;
			if (ReferenceEquals(mb, null) || mb.mDestroyed) continue;
			if (mb.CallMessage(methodName, value, hasValue)) found = true;
		}
		return found;
	}

	// ============================== Find

	/// <summary>
	/// An active object by name, or by a "Parent/Child" path; null if none.
	/// </summary>

	static public GameObject Find (string name)
	{
		if (string.IsNullOrEmpty(name)) return null;
		if (name.IndexOf('/') != -1) return Engine.FindPath(name.TrimStart('/'), true);

		for (int i = 0; i < mAll.Count; ++i)
		{
			GameObject go = mAll[i];
			if (!go.mDestroyed && !go.mAsset && go.mName == name && go.activeInHierarchy) return go;
		}
		return null;
	}

	/// <summary>
	/// The first active object with the given tag.
	/// </summary>

	static public GameObject FindWithTag (string tag) { return FindGameObjectWithTag(tag); }

	/// <summary>
	/// The first active object with the given tag.
	/// </summary>

	static public GameObject FindGameObjectWithTag (string tag)
	{
		GameObject[] list = FindGameObjectsWithTag(tag);
		return list.Length > 0 ? list[0] : null;
	}

	/// <summary>
	/// Every active object with the given tag.
	/// </summary>

	static public GameObject[] FindGameObjectsWithTag (string tag)
	{
		List<GameObject> list = new List<GameObject>();
		for (int i = 0; i < mAll.Count; ++i)
		{
			GameObject go = mAll[i];
			if (!go.mDestroyed && !go.mAsset && go.mTag == tag && go.activeInHierarchy) list.Add(go);
		}
		return list.ToArray();
	}

	// ============================== Copy (Instantiate)

	/// <summary>
	/// Copy this object's hierarchy: objects, components and their field values. The map gets original -> copy
	/// for every object and component; references inside the copied hierarchy are pointed at the copy.
	/// No engine message is sent here (see OnCloned).
	/// </summary>

	static internal GameObject CloneHierarchy (GameObject src, Dictionary<Object, Object> map)
	{
		List<Component> originals = new List<Component>();
		GameObject copy = CloneObjects(src, map, originals);
		for (int i = 0; i < originals.Count; ++i) CopyFields(originals[i], (Component)map[originals[i]], map);
		return copy;
	}

	static GameObject CloneObjects (GameObject src, Dictionary<Object, Object> map, List<Component> originals)
	{
		GameObject copy = new GameObject(src.mName);
		copy.mTag = src.mTag;
		copy.layer = src.layer;
		copy.isStatic = src.isStatic;
		copy.mActiveSelf = src.mActiveSelf;
		map[src] = copy;

		Transform st = src.mTrans;
		Transform ct = copy.mTrans;
		ct.mLocalPosition = st.mLocalPosition;
		ct.mLocalRotation = st.mLocalRotation;
		ct.mLocalScale = st.mLocalScale;
		map[st] = ct;

		for (int i = 0; i < src.mComponents.Count; ++i)
		{
			Component comp = src.mComponents[i];
			if (comp.mDestroyed || comp is Transform) continue;
			Component c = CreateComponent(comp.GetType());
			c.mGameObject = copy;
			copy.mComponents.Add(c);
			map[comp] = c;
			originals.Add(comp);

			MonoBehaviour mb = c as MonoBehaviour;
			if (!ReferenceEquals(mb, null))
			{
				mb.mEnabled = ((MonoBehaviour)comp).mEnabled;
				if (!copy.mAsset) MonoBehaviour.mAll.Add(mb);
			}
			else
			{
				Behaviour b = c as Behaviour;
				if (!ReferenceEquals(b, null)) b.mEnabled = ((Behaviour)comp).mEnabled;
			}
		}

		for (int i = 0; i < st.mChildren.Count; ++i)
		{
			GameObject child = CloneObjects(st.mChildren[i].mGameObject, map, originals);
			child.mTrans.mParent = ct;
			ct.mChildren.Add(child.mTrans);
		}
		return copy;
	}

	/// <summary>
	/// After a copy is complete: an active copy wakes up.
	/// </summary>

	internal void OnCloned (Dictionary<Object, Object> map)
	{
		if (activeInHierarchy) ActivateTree();
	}

	/// <summary>
	/// Copy the component's instance fields (its own classes' fields, not the engine's bases) into the copy.
	/// </summary>

	static void CopyFields (Component src, Component dst, Dictionary<Object, Object> map)
	{
		for (Type t = src.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) &&
			t != typeof(Component) && t != typeof(Object); t = t.BaseType)
		{
			CopyDeclaredFields(t, src, dst, map, 0);
		}
	}

	static void CopyDeclaredFields (Type t, object src, object dst, Dictionary<Object, Object> map, int depth)
	{
		FieldInfo[] fields = t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);

		for (int i = 0; i < fields.Length; ++i)
		{
			FieldInfo f = fields[i];
			if (f.IsInitOnly || f.IsLiteral) continue;
			object val = f.GetValue(src);

			if (val == null || f.FieldType.IsValueType || val is string)
			{
				f.SetValue(dst, val);
			}
			else if (val is Object)
			{
				f.SetValue(dst, Remap((Object)val, map));
			}
			else if (val is Delegate)
			{
				// Delegates and events are not copied: the copy keeps its own
			}
			else if (val is Array || IsList(val.GetType()) || IsUserSerializable(val.GetType()))
			{
				f.SetValue(dst, CopyValue(val, map, depth + 1));
			}
			else
			{
				// Other containers and classes: the copy keeps the one its constructor made, if any
				if (f.GetValue(dst) == null) f.SetValue(dst, val);
			}
		}
	}

	static Object Remap (Object o, Dictionary<Object, Object> map)
	{
		Object r;
		return map.TryGetValue(o, out r) ? r : o;
	}

	static bool IsList (Type t) { return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>); }

	static bool IsUserSerializable (Type t)
	{
		if (!t.IsClass || !t.IsSerializable || t.IsArray) return false;
		string ns = t.Namespace;
		if (ns != null && (ns == "System" || ns.StartsWith("System."))) return false;
		return t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
	}

	/// <summary>
	/// Copy of a serialized value: arrays and lists get new storage, serializable classes are copied field by field,
	/// and engine objects inside the copied hierarchy are pointed at the copy.
	/// </summary>

	static object CopyValue (object val, Dictionary<Object, Object> map, int depth)
	{
		if (val == null || val is string || val.GetType().IsValueType) return val;
		if (val is Object) return Remap((Object)val, map);
		if (depth > 8) return val;

		Array arr = val as Array;

		if (arr != null)
		{
			Array copy = Array.CreateInstance(arr.GetType().GetElementType(), arr.Length);
			for (int i = 0; i < arr.Length; ++i) copy.SetValue(CopyValue(arr.GetValue(i), map, depth + 1), i);
			return copy;
		}

		Type t = val.GetType();

		if (IsList(t))
		{
			IList src = (IList)val;
			IList copy = (IList)Activator.CreateInstance(t);
			for (int i = 0; i < src.Count; ++i) copy.Add(CopyValue(src[i], map, depth + 1));
			return copy;
		}

		if (IsUserSerializable(t))
		{
			object copy = Activator.CreateInstance(t, true);
			for (Type bt = t; bt != null && bt != typeof(object); bt = bt.BaseType)
				CopyDeclaredFields(bt, val, copy, map, depth);
			return copy;
		}
		return val;
	}
}
}
