using UnityEngine;
using TNet;

/// <summary>
/// Object that outlives the scenes: starts and joins game sessions and keeps track of the mods.
/// Mods are the folders under "Mods" in the documents folder; each may hold a "version.txt" and script libraries (*.dll).
/// </summary>

public class GlobalManager : MonoBehaviour
{
	/// <summary>
	/// Port the game's server listens on.
	/// </summary>

	public const int port = 5127;

	/// <summary>
	/// Mod entry: its name, its version and whether the player has enabled it.
	/// </summary>

	public class Mod
	{
		public string name;
		public string version = "1";
		[System.NonSerialized] public bool isEnabled = false;
		[System.NonSerialized] public string path;
	}

	static GlobalManager mInst;
	static List<Mod> mAvailable;
	static System.Collections.Generic.List<System.Reflection.Assembly> mAssemblies = new System.Collections.Generic.List<System.Reflection.Assembly>();
	static System.Collections.Generic.Dictionary<string, System.Type> mTypes = new System.Collections.Generic.Dictionary<string, System.Type>();

	/// <summary>
	/// Mods that are currently loaded.
	/// </summary>

	static public List<Mod> currentlyActiveMods = new List<Mod>();

	/// <summary>
	/// The global manager, created on first use if the scene doesn't have one.
	/// </summary>

	static public GlobalManager instance
	{
		get
		{
			if (mInst == null) mInst = new GameObject("Global Manager").AddComponent<GlobalManager>();
			return mInst;
		}
	}

	void Awake ()
	{
		if (mInst != null && mInst != this) { Destroy(gameObject); return; }
		mInst = this;
		DontDestroyOnLoad(gameObject);
	}

	/// <summary>
	/// Start the local server and connect to it. Open worlds accept other players.
	/// </summary>

	public bool StartServer (bool open)
	{
		if (!TNServerInstance.Start(port, open)) return false;
		TNManager.Connect("127.0.0.1", port);
		return true;
	}

	/// <summary>
	/// Connect to the server at the specified address ("host" or "host:port", port 5127 if none).
	/// </summary>

	public void ConnectTo (string address) { TNManager.Connect(string.IsNullOrEmpty(address) ? "127.0.0.1" : address); }

	/// <summary>
	/// Mods found in the mods folder.
	/// </summary>

	static public List<Mod> availableMods
	{
		get
		{
			if (mAvailable == null)
			{
				mAvailable = new List<Mod>();
				string dir = System.IO.Path.Combine(Application.persistentDataPath, "Mods");

				if (System.IO.Directory.Exists(dir))
				{
					string[] dirs = System.IO.Directory.GetDirectories(dir);
					System.Array.Sort(dirs);

					foreach (string d in dirs)
					{
						Mod mod = new Mod();
						mod.name = System.IO.Path.GetFileName(d);
						mod.path = d;
						string ver = System.IO.Path.Combine(d, "version.txt");
						if (System.IO.File.Exists(ver)) mod.version = System.IO.File.ReadAllText(ver).Trim();
						mAvailable.Add(mod);
					}
				}
			}
			return mAvailable;
		}
	}

	/// <summary>
	/// Load the script libraries of the enabled mods, making them the currently active ones.
	/// </summary>

	static public void LoadEnabledMods ()
	{
		currentlyActiveMods.Clear();

		for (int i = 0; i < availableMods.size; ++i)
		{
			Mod mod = availableMods[i];
			if (!mod.isEnabled) continue;
			currentlyActiveMods.Add(mod);

			foreach (string dll in System.IO.Directory.GetFiles(mod.path, "*.dll"))
			{
				try
				{
					System.Reflection.Assembly asm = System.Reflection.Assembly.LoadFrom(dll);
					if (!mAssemblies.Contains(asm)) mAssemblies.Add(asm);
				}
				catch (System.Exception ex) { Debug.LogError(mod.name + ": " + ex.Message); }
			}
		}
		mTypes.Clear();
	}

	/// <summary>
	/// Whether every mod of the list is active. Exact matching also wants the same versions and no other active mod.
	/// </summary>

	static public bool MatchMods (List<Mod> mods, bool exact)
	{
		if (exact && mods.size != currentlyActiveMods.size) return false;

		for (int i = 0; i < mods.size; ++i)
		{
			Mod active = null;

			for (int b = 0; b < currentlyActiveMods.size; ++b)
				if (currentlyActiveMods[b].name == mods[i].name) active = currentlyActiveMods[b];

			if (active == null || (exact && active.version != mods[i].version)) return false;
		}
		return true;
	}

	/// <summary>
	/// Find the script type of the specified name in the game or in the loaded mods. Returns null if there is none.
	/// </summary>

	static public System.Type GetType (string typeName)
	{
		if (string.IsNullOrEmpty(typeName)) return null;
		System.Type type;
		if (mTypes.TryGetValue(typeName, out type)) return type;
		type = typeof(GlobalManager).Assembly.GetType(typeName);
		for (int i = 0; type == null && i < mAssemblies.Count; ++i) type = mAssemblies[i].GetType(typeName);
		mTypes[typeName] = type;
		return type;
	}
}
