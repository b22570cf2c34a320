// Stand-in for the Unity engine's player loop and its devices (the engine can't be had here): written for the game's calls
// and the host. It runs simulated frames, loads the registered scenes and prefabs, and reads the input script's lines.

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
/// <summary>
/// The runner: frame loop, scenes, prefabs, and the keyboard / mouse / screen devices driven by an input script.
/// </summary>

static public class Engine
{
	/// <summary>
	/// Simulated seconds per frame.
	/// </summary>

	static public float frameTime = 0.05f;

	/// <summary>
	/// The screen device: Debug.Log*, `show` and other stand-ins' output go here.
	/// </summary>

	static public TextWriter output = Console.Out;

	/// <summary>
	/// The data folder (PlayerPrefs, persistentDataPath, documents): env WINDWARD_DATA, else ./data. Created on use.
	/// </summary>

	static public string dataPath = DefaultDataPath();

	/// <summary>
	/// Script verbs added by other stand-ins (TNet adds "join"): verb -> action on the rest of the line.
	/// </summary>

	static public Dictionary<string, Action<string>> commands = new Dictionary<string, Action<string>>();

	/// <summary>
	/// `show` appends each non-null string these return for an object (NGUI adds the UILabel's text).
	/// </summary>

	static public List<Func<GameObject, string>> describers = new List<Func<GameObject, string>>();

	/// <summary>
	/// Raised once a frame, before Update.
	/// </summary>

	static public event Action onFrame;

	static internal bool mLoadingScene = false;
	static internal bool mQuit = false;

	static List<KeyValuePair<string, Action>> mScenes = new List<KeyValuePair<string, Action>>();
	static Dictionary<string, Func<GameObject>> mPrefabMakers = new Dictionary<string, Func<GameObject>>();
	static Dictionary<string, GameObject> mPrefabs = new Dictionary<string, GameObject>();
	static int mPendingLevel = -1;
	static AsyncOperation mPendingOp = null;
	static readonly object mPrintLock = new object();

	static string DefaultDataPath ()
	{
		string env = Environment.GetEnvironmentVariable("WINDWARD_DATA");
		return string.IsNullOrEmpty(env) ? Path.GetFullPath("data") : Path.GetFullPath(env);
	}

	/// <summary>
	/// The data folder, created if needed.
	/// </summary>

	static internal string dataFolder
	{
		get
		{
			if (string.IsNullOrEmpty(dataPath)) dataPath = DefaultDataPath();
			if (!Directory.Exists(dataPath)) Directory.CreateDirectory(dataPath);
			return dataPath;
		}
	}

	/// <summary>
	/// Write a line to the screen device.
	/// </summary>

	static internal void Print (string text)
	{
		lock (mPrintLock)
		{
			TextWriter w = output ?? Console.Out;
			w.WriteLine(text);
			w.Flush();
		}
	}

	// ============================== Registration

	/// <summary>
	/// Add a scene: its index is the order of registration (level 0 first). The action creates its objects.
	/// </summary>

	static public void RegisterScene (string name, Action build) { mScenes.Add(new KeyValuePair<string, Action>(name, build)); }

	/// <summary>
	/// Add a prefab: Resources.Load(path) gets it, created once and kept out of the scene (it gets no messages).
	/// </summary>

	static public void RegisterPrefab (string path, Func<GameObject> create)
	{
		mPrefabMakers[path] = create;
		mPrefabs.Remove(path);
	}

	/// <summary>
	/// The registered prefab at the path, created on first use; null if none.
	/// </summary>

	static internal GameObject GetPrefab (string path)
	{
		GameObject go;
		if (mPrefabs.TryGetValue(path, out go) && go) return go;

		Func<GameObject> make;
		if (!mPrefabMakers.TryGetValue(path, out make)) return null;

		++GameObject.mAssetDepth;
		try { go = make(); }
		catch (Exception ex)
		{
			Debug.LogException(ex);
			go = null;
		}
		finally { --GameObject.mAssetDepth; }

		if (go != null)
		{
			if (string.IsNullOrEmpty(go.name) || go.name == "New Game Object") go.name = Path.GetFileName(path);
			mPrefabs[path] = go;
		}
		return go;
	}

	/// <summary>
	/// Paths of the registered prefabs.
	/// </summary>

	static internal ICollection<string> prefabPaths { get { return mPrefabMakers.Keys; } }

	/// <summary>
	/// Forget every object, scene, prefab, hook and the engine's static state (tests start clean).
	/// </summary>

	static public void Reset ()
	{
		for (int i = 0; i < GameObject.mAll.Count; ++i)
		{
			GameObject go = GameObject.mAll[i];
			for (int c = 0; c < go.mComponents.Count; ++c) go.mComponents[c].mDestroyed = true;
			go.mDestroyed = true;
		}

		GameObject.mAll.Clear();
		GameObject.mAssetDepth = 0;
		GameObject.mNeedsCompact = false;
		MonoBehaviour.mAll.Clear();
		MonoBehaviour.mInvokes.Clear();
		Coroutine.mAll.Clear();
		Object.mTimed.Clear();
		Object.mPending.Clear();

		mScenes.Clear();
		mPrefabMakers.Clear();
		mPrefabs.Clear();
		commands.Clear();
		describers.Clear();
		onFrame = null;
		mPendingLevel = -1;
		mPendingOp = null;
		mLoadingScene = false;
		mQuit = false;

		frameTime = 0.05f;
		output = Console.Out;
		dataPath = DefaultDataPath();

		Time.Reset();
		Input.Reset();
		Pointer.Clear();
		PlayerPrefs.Forget();
		Resources.Forget();
		Physics.Reset();
		Application.Reset();
	}

	// ============================== Frame loop

	/// <summary>
	/// One frame: clock and devices, Start, FixedUpdate + physics, onFrame, Update, coroutines, Invoke, LateUpdate,
	/// end-of-frame coroutines, destroys, then a requested level load.
	/// </summary>

	static public void Frame ()
	{
		Time.Advance();
		Input.BeginFrame();

		MonoBehaviour.RunStarts();

		if (Time.timeScale > 0f)
		{
			Time.mInFixedUpdate = true;
			MonoBehaviour.RunUpdate("FixedUpdate");

			try { Physics.Step(Time.fixedDeltaTime); }
			catch (Exception ex) { Debug.LogException(ex); }

			Coroutine.RunFixedUpdate();
			Time.mInFixedUpdate = false;
		}

		if (onFrame != null)
		{
			try { onFrame(); }
			catch (Exception ex) { Debug.LogException(ex); }
		}

		MonoBehaviour.RunStarts();
		MonoBehaviour.RunUpdate("Update");
		Coroutine.RunUpdate();
		MonoBehaviour.RunInvokes();
		MonoBehaviour.RunUpdate("LateUpdate");
		Coroutine.RunEndOfFrame();

		Object.ProcessDestroys();
		GameObject.Compact();

		if (mPendingLevel >= 0)
		{
			int level = mPendingLevel;
			AsyncOperation op = mPendingOp;
			mPendingLevel = -1;
			mPendingOp = null;
			LoadLevelNow(level);
			if (op != null) op.mDone = true;
		}

		Input.EndFrame();
		Pointer.Clear();
	}

	// ============================== Scenes

	static internal int sceneCount { get { return mScenes.Count; } }

	static internal string SceneName (int index) { return (index >= 0 && index < mScenes.Count) ? mScenes[index].Key : ""; }

	static internal int SceneIndex (string name)
	{
		for (int i = 0; i < mScenes.Count; ++i) if (mScenes[i].Key == name) return i;
		return -1;
	}

	/// <summary>
	/// Whether a level load is waiting for the end of the frame.
	/// </summary>

	static internal bool isLoadingLevel { get { return mPendingLevel >= 0 || mLoadingScene; } }

	/// <summary>
	/// Load the level at the end of this frame.
	/// </summary>

	static internal void RequestLevel (int index, AsyncOperation op)
	{
		if (index < 0 || index >= mScenes.Count)
		{
			Debug.LogError("Level " + index + " couldn't be loaded because it has not been added to the build settings.");
			if (op != null) op.mDone = true;
			return;
		}
		if (mPendingOp != null) mPendingOp.mDone = true;
		mPendingLevel = index;
		mPendingOp = op;
	}

	/// <summary>
	/// Load a level now: every object not kept by DontDestroyOnLoad goes, the scene's objects come and wake up,
	/// then OnLevelWasLoaded(index) is sent.
	/// </summary>

	static internal void LoadLevelNow (int index)
	{
		if (index < 0 || index >= mScenes.Count) return;

		Unload(false);

		Application.mLoadedLevel = index;
		Application.mLoadedLevelName = mScenes[index].Key;
		Time.mLevelLoadTime = Time.time;

		// Build the new level's objects; they wake once all of them exist
		mLoadingScene = true;
		try
		{
			if (mScenes[index].Value != null) mScenes[index].Value();
		}
		catch (Exception ex) { Debug.LogException(ex); }
		finally { mLoadingScene = false; }

		List<GameObject> all = new List<GameObject>(GameObject.mAll);
		for (int i = 0; i < all.Count; ++i)
		{
			GameObject go = all[i];
			if (!go.mDestroyed && !go.mAsset && ReferenceEquals(go.transform.mParent, null) && go.mActiveSelf) go.ActivateTree();
		}

		MonoBehaviour.SendToAll("OnLevelWasLoaded", index, true);
	}

	/// <summary>
	/// Destroy the loaded objects now: those of the level, or all of them (as quitting does).
	/// </summary>

	static internal void Unload (bool all)
	{
		List<GameObject> roots = new List<GameObject>();
		for (int i = 0; i < GameObject.mAll.Count; ++i)
		{
			GameObject go = GameObject.mAll[i];
			if (!go.mDestroyed && !go.mAsset && (all || !go.mKeep) && ReferenceEquals(go.transform.mParent, null)) roots.Add(go);
		}
		for (int i = 0; i < roots.Count; ++i) Object.DestroyNow(roots[i]);
		GameObject.Compact();
	}

	// ============================== Finding objects

	/// <summary>
	/// An object by its "Root/Child/Grandchild" path of names, roots of the loaded objects first, active ones preferred;
	/// null if none.
	/// </summary>

	static public GameObject Find (string path)
	{
		if (string.IsNullOrEmpty(path)) return null;
		return FindPath(path.Trim().Trim('/'), false);
	}

	static internal GameObject FindPath (string path, bool activeOnly)
	{
		string[] parts = path.Split('/');
		GameObject fallback = null;
		List<GameObject> all = GameObject.mAll;

		for (int pass = 0; pass < 2; ++pass)
		{
			for (int i = 0; i < all.Count; ++i)
			{
				GameObject go = all[i];
				if (go.mDestroyed || go.mAsset || go.mName != parts[0]) continue;
				bool isRoot = ReferenceEquals(go.transform.mParent, null);
				if (isRoot != (pass == 0)) continue;
				GameObject found = Descend(go.transform, parts, 1, ref fallback);
				if (found != null) return found;
			}
		}
		return activeOnly ? null : fallback;
	}

	static GameObject Descend (Transform t, string[] parts, int index, ref GameObject fallback)
	{
		if (index == parts.Length)
		{
			if (t.mGameObject.activeInHierarchy) return t.mGameObject;
			if (fallback == null) fallback = t.mGameObject;
			return null;
		}

		for (int i = 0; i < t.mChildren.Count; ++i)
		{
			Transform c = t.mChildren[i];
			if (c.mGameObject.mName != parts[index]) continue;
			GameObject found = Descend(c, parts, index + 1, ref fallback);
			if (found != null) return found;
		}
		return null;
	}

	/// <summary>
	/// The object's path of names from its root.
	/// </summary>

	static internal string PathOf (GameObject go)
	{
		StringBuilder sb = new StringBuilder(go.name);
		for (Transform t = go.transform.mParent; !ReferenceEquals(t, null); t = t.mParent) sb.Insert(0, t.mGameObject.name + "/");
		return sb.ToString();
	}

	// ============================== Script

	/// <summary>
	/// Load level 0, run a frame, then execute each line of the input script (frames run as the lines say).
	/// At the end of the script the application quits (OnApplicationQuit is sent).
	/// </summary>

	static public void Run (TextReader script)
	{
		mQuit = false;
		Application.mQuitting = false;
		if (mScenes.Count > 0) LoadLevelNow(0);
		Frame();

		string line;
		while (!mQuit && (line = script.ReadLine()) != null) Execute(line);

		// The end of the input closes the application, as closing its window would
		Application.Quit();
	}

	/// <summary>
	/// Execute one script line: wait, click, click-link, rclick, hover, click-at, key, hold, type, show, scroll, or a verb
	/// from 'commands'. Every line but wait is followed by one frame (blank lines and # comments do nothing).
	/// </summary>

	static public void Execute (string line)
	{
		if (line == null) return;
		line = line.Trim();
		if (line.Length == 0 || line.StartsWith("#") || line.StartsWith("//")) return;

		int space = line.IndexOf(' ');
		string verb = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
		string rest = space < 0 ? "" : line.Substring(space + 1).Trim();

		switch (verb)
		{
			case "wait":
			{
				float sec = ParseFloat(rest);
				int frames = Math.Max(1, (int)Math.Round(sec / frameTime));
				for (int i = 0; i < frames; ++i) Frame();
				return;
			}
			case "click":
			case "rclick":
			case "hover":
			{
				GameObject go = Find(rest);
				if (go == null) Print(verb + ": '" + rest + "' not found");
				Pointer.target = go;
				Pointer.kind = (verb == "click") ? Pointer.Kind.Click : (verb == "rclick") ? Pointer.Kind.RightClick : Pointer.Kind.Hover;
				if (verb == "click") Input.Press(KeyCode.Mouse0);
				else if (verb == "rclick") Input.Press(KeyCode.Mouse1);
				Frame();
				return;
			}
			case "click-link":
			{
				// click-link N PATH: a click on the Nth link of the text at PATH
				int sp = rest.IndexOf(' ');
				int n;
				int.TryParse(sp < 0 ? rest : rest.Substring(0, sp), NumberStyles.Integer, CultureInfo.InvariantCulture, out n);
				Pointer.link = n;
				Execute("click " + (sp < 0 ? "" : rest.Substring(sp + 1)));
				return;
			}
			case "click-at":
			{
				string[] p = rest.Split(new char[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
				float x = p.Length > 0 ? ParseFloat(p[0]) : 0f;
				float z = p.Length > 1 ? ParseFloat(p[1]) : 0f;
				Pointer.target = null;
				Pointer.kind = Pointer.Kind.ClickAt;
				Pointer.worldPoint = new Vector3(x, GroundHeight(x, z), z);
				Input.Press(KeyCode.Mouse0);
				Frame();
				return;
			}
			case "key":
			{
				KeyCode k;
				if (Input.ParseKey(rest, out k)) Input.Press(k);
				else Print("key: unknown key '" + rest + "'");
				Frame();
				return;
			}
			case "hold":
			{
				int sp = rest.LastIndexOf(' ');
				string name = sp < 0 ? rest : rest.Substring(0, sp).Trim();
				float sec = sp < 0 ? frameTime : ParseFloat(rest.Substring(sp + 1));
				KeyCode k;

				if (!Input.ParseKey(name, out k))
				{
					Print("hold: unknown key '" + name + "'");
					Frame();
					return;
				}

				Input.Hold(k);
				int frames = Math.Max(1, (int)Math.Round(sec / frameTime));
				for (int i = 0; i < frames; ++i) Frame();
				Input.Release(k);
				return;
			}
			case "type":
			{
				Input.mPendingText = rest;
				Frame();
				Input.mPendingText = "\n";
				Input.Press(KeyCode.Return);
				Frame();
				return;
			}
			case "scroll":
			{
				Input.mPendingScroll = ParseFloat(rest);
				Frame();
				return;
			}
			case "show":
			{
				Show(rest);
				Frame();
				return;
			}
		}

		Action<string> cmd;

		if (commands.TryGetValue(verb, out cmd) && cmd != null)
		{
			try { cmd(rest); }
			catch (Exception ex) { Debug.LogException(ex); }
		}
		else Print("Unknown command: " + line);
		Frame();
	}

	static float ParseFloat (string s)
	{
		float f;
		if (float.TryParse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out f)) return f;
		return 0f;
	}

	/// <summary>
	/// Height of the ground or water at (x, z): the terrain's height if it is above the water (at 0).
	/// </summary>

	static float GroundHeight (float x, float z)
	{
		float h = 0f;
		Terrain t = Terrain.activeTerrain;

		if (t != null)
		{
			float th = t.SampleHeight(new Vector3(x, 0f, z)) + t.transform.position.y;
			if (th > h) h = th;
		}
		return h;
	}

	/// <summary>
	/// Print the object at the path and every active object under it: path, world position and the describers' text.
	/// </summary>

	static void Show (string path)
	{
		GameObject go = Find(path);

		if (go == null)
		{
			Print("show: '" + path + "' not found");
			return;
		}
		ShowTree(go, PathOf(go), true);
	}

	static void ShowTree (GameObject go, string path, bool first)
	{
		Vector3 p = go.transform.position;
		StringBuilder sb = new StringBuilder();
		sb.Append(path);
		sb.Append(" (");
		sb.Append(Num(p.x)); sb.Append(", ");
		sb.Append(Num(p.y)); sb.Append(", ");
		sb.Append(Num(p.z)); sb.Append(")");
		if (first && !go.activeInHierarchy) sb.Append(" [inactive]");

		for (int i = 0; i < describers.Count; ++i)
		{
			string s = null;
			try { s = describers[i](go); }
			catch (Exception ex) { s = "<" + ex.GetType().Name + ">"; }
			if (!string.IsNullOrEmpty(s)) { sb.Append(' '); sb.Append(s); }
		}
		Print(sb.ToString());

		List<Transform> children = new List<Transform>(go.transform.mChildren);
		for (int i = 0; i < children.Count; ++i)
		{
			GameObject child = children[i].mGameObject;
			if (child.mActiveSelf && !child.mDestroyed) ShowTree(child, path + "/" + child.name, false);
		}
	}

	static string Num (float f) { return f.ToString("0.##", CultureInfo.InvariantCulture); }
}
}
