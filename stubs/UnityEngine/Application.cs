// Stand-in for UnityEngine's Application (the engine can't be had here): written from the game's calls.
// Level loading goes to Engine's registered scenes; the data folder is Engine.dataPath.

using System;
using System.IO;

namespace UnityEngine
{
/// <summary>
/// Platforms the game asks about.
/// </summary>

public enum RuntimePlatform
{
	OSXEditor = 0,
	OSXPlayer = 1,
	WindowsPlayer = 2,
	OSXWebPlayer = 3,
	OSXDashboardPlayer = 4,
	WindowsWebPlayer = 5,
	WindowsEditor = 7,
	IPhonePlayer = 8,
	Android = 11,
	LinuxPlayer = 13,
	LinuxEditor = 16,
}

/// <summary>
/// The running application: levels, paths, platform, quitting.
/// </summary>

static public class Application
{
	static internal int mLoadedLevel = -1;
	static internal string mLoadedLevelName = "";
	static internal bool mQuitting = false;

	/// <summary>
	/// Kept only.
	/// </summary>

	static public bool runInBackground = true;

	/// <summary>
	/// Kept only.
	/// </summary>

	static public int targetFrameRate = -1;

	static public RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
	static public bool isEditor { get { return false; } }
	static public bool isPlaying { get { return true; } }
	static public bool isWebPlayer { get { return false; } }
	static public bool isMobilePlatform { get { return false; } }
	static public string unityVersion { get { return "4.6.0f1"; } }

	/// <summary>
	/// Index of the loaded level.
	/// </summary>

	static public int loadedLevel { get { return mLoadedLevel; } }

	/// <summary>
	/// Name of the loaded level.
	/// </summary>

	static public string loadedLevelName { get { return mLoadedLevelName; } }

	/// <summary>
	/// Number of registered levels.
	/// </summary>

	static public int levelCount { get { return Engine.sceneCount; } }

	/// <summary>
	/// Whether a level load is under way.
	/// </summary>

	static public bool isLoadingLevel { get { return Engine.isLoadingLevel; } }

	/// <summary>
	/// The data folder (created on use).
	/// </summary>

	static public string persistentDataPath { get { return Engine.dataFolder; } }

	/// <summary>
	/// A cache folder inside the data folder.
	/// </summary>

	static public string temporaryCachePath
	{
		get
		{
			string p = Path.Combine(Engine.dataFolder, "Cache");
			if (!Directory.Exists(p)) Directory.CreateDirectory(p);
			return p;
		}
	}

	/// <summary>
	/// Folder of the game's files (where the program runs from).
	/// </summary>

	static public string dataPath { get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); } }

	/// <summary>
	/// Folder of the streamed files.
	/// </summary>

	static public string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }

	/// <summary>
	/// Load the level at the end of this frame: every object not kept by DontDestroyOnLoad goes.
	/// </summary>

	static public void LoadLevel (int index) { Engine.RequestLevel(index, null); }

	/// <summary>
	/// Load the named level at the end of this frame.
	/// </summary>

	static public void LoadLevel (string name) { Engine.RequestLevel(IndexOf(name), null); }

	/// <summary>
	/// Load the level at the end of this frame; the operation is done once it is loaded.
	/// </summary>

	static public AsyncOperation LoadLevelAsync (int index)
	{
		AsyncOperation op = new AsyncOperation();
		Engine.RequestLevel(index, op);
		return op;
	}

	/// <summary>
	/// Load the named level at the end of this frame; the operation is done once it is loaded.
	/// </summary>

	static public AsyncOperation LoadLevelAsync (string name) { return LoadLevelAsync(IndexOf(name)); }

	static int IndexOf (string name)
	{
		int index = Engine.SceneIndex(name);
		if (index < 0) Debug.LogError("Level '" + name + "' (-1) couldn't be loaded because it has not been added to the build settings.");
		return index;
	}

	/// <summary>
	/// Quit: OnApplicationQuit goes to every behaviour, then every object is destroyed, and the input script stops.
	/// </summary>

	static public void Quit ()
	{
		if (mQuitting) return;
		mQuitting = true;
		MonoBehaviour.SendToAll("OnApplicationQuit", null, false);
		Engine.Unload(true);
		Engine.mQuit = true;
	}

	/// <summary>
	/// Open a web page: the screen shows "OpenURL: url".
	/// </summary>

	static public void OpenURL (string url) { Engine.Print("OpenURL: " + url); }

	/// <summary>
	/// Browser scripting (inert: there is no web page).
	/// </summary>

	static public void ExternalEval (string script) { }

	/// <summary>
	/// Browser scripting (inert: there is no web page).
	/// </summary>

	static public void ExternalCall (string functionName, params object[] args) { }

	static internal void Reset ()
	{
		mLoadedLevel = -1;
		mLoadedLevelName = "";
		mQuitting = false;
		runInBackground = true;
		targetFrameRate = -1;
	}
}
}
