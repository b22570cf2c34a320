// Stand-in for NGUI's NGUITools (NGUI can't be had here): written from the game's calls.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Helpers of the UI: sounds, children, components, activation, depths and key captions.
/// </summary>

static public class NGUITools
{
	static float mSoundVolume = 1f;
	static bool mSoundLoaded = false;
	static GameObject mSoundObject;

	/// <summary>
	/// Volume of the UI's sounds, 0 to 1, kept in PlayerPrefs ("Sound").
	/// </summary>

	static public float soundVolume
	{
		get
		{
			if (!mSoundLoaded)
			{
				mSoundLoaded = true;
				mSoundVolume = PlayerPrefs.GetFloat("Sound", 1f);
			}
			return mSoundVolume;
		}
		set
		{
			mSoundLoaded = true;

			if (mSoundVolume != value)
			{
				mSoundVolume = value;
				PlayerPrefs.SetFloat("Sound", value);
			}
		}
	}

	/// <summary>
	/// Play the clip once at the listener (the audio listener's object, else the main camera's, else a sound object of
	/// NGUI's own). Returns the audio source that plays it, or null when there's no clip or it would not be heard.
	/// </summary>

	static public AudioSource PlaySound (AudioClip clip, float volume = 1f, float pitch = 1f)
	{
		volume *= soundVolume;
		if (clip == null || volume <= 0.01f) return null;
		GameObject go = null;
		AudioListener listener = Object.FindObjectOfType(typeof(AudioListener)) as AudioListener;
		if (listener != null && listener.enabled && listener.gameObject.activeInHierarchy) go = listener.gameObject;

		if (go == null)
		{
			Camera cam = Camera.main;
			if (cam != null) go = cam.gameObject;
		}

		if (go == null)
		{
			if (mSoundObject == null)
			{
				mSoundObject = new GameObject("NGUI Sound");
				Object.DontDestroyOnLoad(mSoundObject);
			}
			go = mSoundObject;
		}

		AudioSource source = go.AddMissingComponent<AudioSource>();
		source.pitch = pitch;
		source.PlayOneShot(clip, volume);
		return source;
	}

	/// <summary>
	/// Add an empty child object (at the parent's origin, on its layer).
	/// </summary>

	static public GameObject AddChild (GameObject parent)
	{
		GameObject go = new GameObject("GameObject");
		Attach(parent, go);
		return go;
	}

	/// <summary>
	/// Add an instance of the prefab as a child (at the parent's origin, on its layer), named as the prefab.
	/// </summary>

	static public GameObject AddChild (GameObject parent, GameObject prefab)
	{
		if (prefab == null) return AddChild(parent);
		GameObject go = Object.Instantiate(prefab) as GameObject;
		go.name = prefab.name;
		Attach(parent, go);
		return go;
	}

	static void Attach (GameObject parent, GameObject go)
	{
		if (parent == null) return;
		Transform t = go.transform;
		t.parent = parent.transform;
		t.localPosition = Vector3.zero;
		t.localRotation = Quaternion.identity;
		t.localScale = Vector3.one;
		go.layer = parent.layer;
	}

	/// <summary>
	/// The component of the specified type on the object, added if it is missing.
	/// </summary>

	static public T AddMissingComponent<T> (this GameObject go) where T : Component
	{
		T comp = go.GetComponent<T>();
		if (comp == null) comp = go.AddComponent<T>();
		return comp;
	}

	/// <summary>
	/// The first component of the type on the object or one of its parents.
	/// </summary>

	static public T FindInParents<T> (GameObject go) where T : Component
	{
		return (go != null) ? FindInParents<T>(go.transform) : null;
	}

	/// <summary>
	/// The first component of the type on the transform's object or one of its parents.
	/// </summary>

	static public T FindInParents<T> (Transform trans) where T : Component
	{
		for (Transform t = trans; t != null; t = t.parent)
		{
			T comp = t.GetComponent<T>();
			if (comp != null) return comp;
		}
		return null;
	}

	/// <summary>
	/// Activate or deactivate the object.
	/// </summary>

	static public void SetActive (GameObject go, bool state)
	{
		if (go != null) go.SetActive(state);
	}

	/// <summary>
	/// Activate or deactivate the object's children.
	/// </summary>

	static public void SetActiveChildren (GameObject go, bool state)
	{
		if (go == null) return;
		Transform t = go.transform;
		for (int i = 0; i < t.childCount; ++i) t.GetChild(i).gameObject.SetActive(state);
	}

	/// <summary>
	/// Whether the behaviour is enabled on an active object.
	/// </summary>

	static public bool GetActive (Behaviour mb) { return mb != null && mb.enabled && mb.gameObject.activeInHierarchy; }

	/// <summary>
	/// Whether the object is active in the hierarchy.
	/// </summary>

	static public bool GetActive (GameObject go) { return go != null && go.activeInHierarchy; }

	/// <summary>
	/// Destroy the object (a game object is first taken out of its parent, so it is gone from the hierarchy at once).
	/// </summary>

	static public void Destroy (Object obj)
	{
		if (obj == null) return;
		if (obj is Transform) obj = ((Transform)obj).gameObject;
		GameObject go = obj as GameObject;
		if (go != null) go.transform.parent = null;
		Object.Destroy(obj);
	}

	/// <summary>
	/// Destroy every child of the transform.
	/// </summary>

	static public void DestroyChildren (this Transform t)
	{
		if (t == null) return;
		List<GameObject> children = new List<GameObject>();
		for (int i = 0; i < t.childCount; ++i) children.Add(t.GetChild(i).gameObject);
		for (int i = 0; i < children.Count; ++i) Destroy(children[i]);
	}

	/// <summary>
	/// The object's path of names from its root ("Root/Child/Object").
	/// </summary>

	static public string GetHierarchy (GameObject obj)
	{
		if (obj == null) return "";
		string path = obj.name;

		for (Transform t = obj.transform.parent; t != null; t = t.parent)
			path = t.name + "/" + path;
		return path;
	}

	/// <summary>
	/// Add the adjustment to the depth of every widget and panel under the object. Returns 1 if any depth changed.
	/// </summary>

	static public int AdjustDepth (GameObject go, int adjustment)
	{
		if (go == null || adjustment == 0) return 0;
		int changed = 0;

		foreach (UIWidget w in go.GetComponentsInChildren<UIWidget>(true)) { w.depth += adjustment; changed = 1; }
		foreach (UIPanel p in go.GetComponentsInChildren<UIPanel>(true)) { p.depth += adjustment; changed = 1; }
		return changed;
	}

	/// <summary>
	/// Renumber the depths of the widgets under the object 0, 1, 2... keeping their order.
	/// </summary>

	static public void NormalizeWidgetDepths (GameObject go)
	{
		if (go == null) return;
		List<UIWidget> list = new List<UIWidget>(go.GetComponentsInChildren<UIWidget>(true));

		for (int i = 1; i < list.Count; ++i)
		{
			UIWidget w = list[i];
			int j = i - 1;
			while (j >= 0 && list[j].depth > w.depth) { list[j + 1] = list[j]; --j; }
			list[j + 1] = w;
		}
		for (int i = 0; i < list.Count; ++i) list[i].depth = i;
	}

	/// <summary>
	/// Make the object's widget clickable. Clicks reach objects by their path here (UICamera), so nothing is needed.
	/// </summary>

	static public void AddWidgetCollider (GameObject go) { }

	/// <summary>
	/// Short caption of a key, as shown on a key binding ("1", "K1", "LShift", "M1"...).
	/// </summary>

	static public string KeyToCaption (KeyCode key)
	{
		if (key == KeyCode.None) return null;
		string s = key.ToString();
		switch (key)
		{
			case KeyCode.Escape: return "Esc";
			case KeyCode.Return: return "Enter";
			case KeyCode.Backspace: return "BS";
			case KeyCode.Delete: return "Del";
			case KeyCode.Insert: return "Ins";
			case KeyCode.PageUp: return "PgUp";
			case KeyCode.PageDown: return "PgDn";
			case KeyCode.UpArrow: return "Up";
			case KeyCode.DownArrow: return "Down";
			case KeyCode.RightArrow: return "Right";
			case KeyCode.LeftArrow: return "Left";
			case KeyCode.BackQuote: return "`";
			case KeyCode.Minus: return "-";
			case KeyCode.Equals: return "=";
			case KeyCode.LeftBracket: return "[";
			case KeyCode.RightBracket: return "]";
			case KeyCode.Semicolon: return ";";
			case KeyCode.Quote: return "'";
			case KeyCode.Comma: return ",";
			case KeyCode.Period: return ".";
			case KeyCode.Slash: return "/";
			case KeyCode.Backslash: return "\\";
		}

		if (s.StartsWith("Alpha") && s.Length == 6) return s.Substring(5);
		if (s.StartsWith("Keypad") && s.Length == 7) return "K" + s.Substring(6);
		if (s.StartsWith("Mouse") && s.Length == 6) return "M" + (s[5] - '0' + 1);
		if (s.StartsWith("Left")) return "L" + s.Substring(4);
		if (s.StartsWith("Right")) return "R" + s.Substring(5);

		return s;
	}
}
