// The start's part of Unity: the scenes and prefabs that the game's scripts expect, built as code. Each object gets
// just the components and field values that the scripts look up; art is a blank placeholder.
using UnityEngine;

/// <summary>
/// Registers the scenes (level 0 the menu, then "2. WorldGen" and "3. Procedural") and the prefabs with the engine.
/// </summary>

static public partial class Host
{
	/// <summary>
	/// Register every scene and prefab (the engine loads level 0 when the script runs).
	/// </summary>

	static public void Register ()
	{
		Engine.RegisterScene("1. Menu", BuildMenu);
		Engine.RegisterScene("2. WorldGen", BuildWorldGen);
		Engine.RegisterScene("3. Procedural", BuildZone);
		RegisterPrefabs();
		RegisterPlayers();
		Engine.commands["server"] = OtherServer;
	}

	/// <summary>
	/// The `server [PORT]` line: another program's server (a friend's game or a dedicated server) starts on this machine,
	/// on the port (the game's, 5127, if none). Connect reaches it, and this game's own server stays inactive.
	/// </summary>

	static void OtherServer (string rest)
	{
		int port;
		if (!int.TryParse(rest, out port)) port = GlobalManager.port;
		if (!TNServerInstance.StartOther(port)) Debug.Log("server: port " + port + " can't be used");
	}

	/// <summary>
	/// A new object under the parent, on the parent's layer as NGUITools.AddChild makes them (a root object when the parent
	/// is null).
	/// </summary>

	static public GameObject Add (Transform parent, string name)
	{
		GameObject go = new GameObject(name);

		if (parent != null)
		{
			go.transform.parent = parent;
			go.layer = parent.gameObject.layer;
		}
		return go;
	}

	/// <summary>
	/// A new object under the parent holding a component of the type.
	/// </summary>

	static public T Add<T> (Transform parent, string name) where T : Component { return Add(parent, name).AddComponent<T>(); }

	/// <summary>
	/// A label under the parent.
	/// </summary>

	static public UILabel Label (Transform parent, string name, string text = "")
	{
		UILabel lbl = Add<UILabel>(parent, name);
		lbl.text = text;
		return lbl;
	}

	/// <summary>
	/// Give a UI object its collider, on the UI layer (5) as NGUI's objects are, so that it stays out of the world's physics.
	/// </summary>

	static public void Clickable (GameObject go)
	{
		go.AddComponent<BoxCollider>();
		go.layer = 5;
	}

	/// <summary>
	/// A clickable button (with its collider and label) under the parent.
	/// </summary>

	static public UIButton Button (Transform parent, string name, string text = null)
	{
		UIButton btn = Add<UIButton>(parent, name);
		Clickable(btn.gameObject);
		Label(btn.transform, "Label", text ?? name);
		return btn;
	}

	/// <summary>
	/// A text input (with its collider and label) under the parent, its value kept in PlayerPrefs under 'savedAs'.
	/// </summary>

	static public UIInput Input (Transform parent, string name, string savedAs = null)
	{
		GameObject go = Add(parent, name);
		Clickable(go);
		UIInput input = go.AddComponent<UIInput>();
		input.label = Label(go.transform, "Label");
		if (savedAs != null) input.savedAs = savedAs;
		return input;
	}

	/// <summary>
	/// A popup list (with its collider) under the parent.
	/// </summary>

	static public UIPopupList Popup (Transform parent, string name)
	{
		GameObject go = Add(parent, name);
		Clickable(go);
		UIPopupList list = go.AddComponent<UIPopupList>();
		list.textLabel = Label(go.transform, "Label");
		return list;
	}

	/// <summary>
	/// A toggle (with its collider) under the parent.
	/// </summary>

	static public UIToggle Toggle (Transform parent, string name)
	{
		GameObject go = Add(parent, name);
		Clickable(go);
		return go.AddComponent<UIToggle>();
	}

	/// <summary>
	/// A prefab asset made by the function, as a field of a scene object refers to one.
	/// </summary>

	static public GameObject Asset (string path, System.Func<GameObject> make)
	{
		Engine.RegisterPrefab(path, make);
		return Resources.Load(path) as GameObject;
	}

	/// <summary>
	/// The UI root with its camera: every UI scene has one.
	/// </summary>

	static public UIRoot Root ()
	{
		UIRoot root = Add<UIRoot>(null, "UI Root");
		root.gameObject.layer = 5;
		GameObject cam = Add(root.transform, "Camera");
		cam.AddComponent<Camera>();
		cam.AddComponent<UICamera>();
		return root;
	}
}
