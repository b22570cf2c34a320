using UnityEngine;
using System.Runtime.InteropServices;
using ManagedSteam;
using ManagedSteam.SteamTypes;

/// <summary>
/// Steamworks facility. In order to work, you need libsteam_api.so (Linux and Max) or steam_api.dll (PC) from the latest Steam SDK:
/// https://partner.steamgames.com/documentation/sdk_download
/// Which is composed by a compiled plugin library for each platform, placed near the corresponding application/binary.
/// The folder must be in Unity's search path, so easier is to leave it on project root folder.
/// Then you also need the steam_appid.txt (which contains just a number like "480") placed at same location as above, where your application/binary can be found.
/// </summary>

public class Steamworks : MonoBehaviour
{
	static Steamworks instance;

	// Steam Info
	static internal GameID gameID;
	static string mCountry;
	static public int kills { get { return GetInt("kills", 0); } set { SetInt("kills", value); } }
	static public int quests { get { return GetInt("quests", 0); } set { SetInt("quests", value); } }
	static public int trades { get { return GetInt("trades", 0); } set { SetInt("trades", value); } }
	// Free to Play license status
	static internal UserHasLicenseForAppResult license = UserHasLicenseForAppResult.NoAuth;

	/// <summary>
	/// The Steam interface itself.
	/// </summary>

	static Steam steam { get; set; }

	/// <summary>
	/// Whether Steam has been initialized successfully.
	/// </summary>

	static public bool isActive { get { return (steam != null && license != UserHasLicenseForAppResult.HasNotLicense); } }

	/// <summary>
	/// Logged in user identifier.
	/// </summary>

	static public string steamID { get { return (steam != null) ? steam.User.GetSteamID().ToString() : SystemInfo.deviceUniqueIdentifier; } }

	/// <summary>
	/// Logged in user name.
	/// </summary>

	static public string username { get { return (steam != null) ? steam.Friends.GetFriendPersonaName(steam.User.GetSteamID()) : "Guest"; } }

	/// <summary>
	/// 2 character country code of the IP making the current connection.
	/// </summary>

	static public string countryCode
	{
		get
		{
			if (string.IsNullOrEmpty(mCountry) && steam != null) mCountry = steam.Utils.GetIPCountry();
			return mCountry;
		}
	}

	//=================================================================================
	static public void OpenURL (string url)
	{
		if (!string.IsNullOrEmpty(url))
		{
			if (steam != null)
			{
				steam.Friends.ActivateGameOverlayToWebPage(url);
			}
			else
			{
				Application.OpenURL(url);
			}
		}
	}

	//=================================================================================
	void Awake ()
	{
		if (instance == null)
		{
			instance = this;

			bool hasFailed = false;
			Steam.RestartAppIfNecessary(326410);

			try
			{
				steam = Steam.Initialize();
			}
			catch (ManagedSteam.Exceptions.AlreadyLoadedException e)
			{
				Debug.LogError("The native dll is already loaded, this should not happen if ReleaseManagedResources is used and Steam.Initialize() is only called once.");
				Debug.LogError(e.Message, this);
				hasFailed = true;
			}
			catch (ManagedSteam.Exceptions.SteamInitializeFailedException e)
			{
				Debug.LogError("Could not initialize the native Steamworks API. This is usually caused by a missing steam_appid.txt file or if the Steam client is not running.");
				Debug.LogError(e.Message, this);
				hasFailed = true;
			}
			catch (ManagedSteam.Exceptions.SteamInterfaceInitializeFailedException e)
			{
				Debug.LogError("Could not initialize the wanted versions of the Steamworks API. Make sure that you have the correct Steamworks SDK version. See the documentation for more info.");
				Debug.LogError(e.Message, this);
				hasFailed = true;
			}
			catch (System.DllNotFoundException e)
			{
				Debug.LogError("Could not load a dll file. Make sure that the steam_api.dll/libsteam_api.dylib file is placed at the correct location. See the documentation for more info.");
				Debug.LogError(e.Message, this);
				hasFailed = true;
			}

			if (hasFailed)
			{
				steam = null;
				instance = null;
				Destroy(this);
			}
			else
			{
				license = steam.User.UserHasLicenseForApp(steam.User.GetSteamID(), steam.AppID);
				gameID = new GameID(steam.AppID.AsUInt64);
				RegisterListeners();
			}
		}
		else Destroy(this);
	}

	//=================================================================================
	void RegisterListeners ()
	{
		steam.ExceptionThrown += new Steam.ExceptionDelegate(ExceptionThrown);

		// Listen for in-game overlay state changes
		steam.Friends.GameOverlayActivated += new CallbackEvent<ManagedSteam.CallbackStructures.GameOverlayActivated>(OverlayToggle);
		steam.Friends.GameServerChangeRequested += new CallbackEvent<ManagedSteam.CallbackStructures.GameServerChangeRequested>(OnServerChange);
		steam.Friends.GameRichPresenceJoinRequested += new CallbackEvent<ManagedSteam.CallbackStructures.GameRichPresenceJoinRequested>(OnJoinRequest);

		// User stats
		steam.Stats.UserStatsReceived += new CallbackEvent<ManagedSteam.CallbackStructures.UserStatsReceived>(UserStatsReceived);
		steam.Stats.UserStatsStored += new CallbackEvent<ManagedSteam.CallbackStructures.UserStatsStored>(UserStatsStored);
		steam.Stats.RequestCurrentStats();
	}

	//=================================================================================
	void UnregisterListeners ()
	{
		// NOTE: Not necessary when using ReleaseManagedResources
		steam.ExceptionThrown -= new Steam.ExceptionDelegate(ExceptionThrown);
		steam.Friends.GameOverlayActivated -= new CallbackEvent<ManagedSteam.CallbackStructures.GameOverlayActivated>(OverlayToggle);
		steam.Friends.GameServerChangeRequested -= new CallbackEvent<ManagedSteam.CallbackStructures.GameServerChangeRequested>(OnServerChange);
		steam.Friends.GameRichPresenceJoinRequested -= new CallbackEvent<ManagedSteam.CallbackStructures.GameRichPresenceJoinRequested>(OnJoinRequest);

		steam.Stats.UserStatsReceived -= new CallbackEvent<ManagedSteam.CallbackStructures.UserStatsReceived>(UserStatsReceived);
		steam.Stats.UserStatsStored -= new CallbackEvent<ManagedSteam.CallbackStructures.UserStatsStored>(UserStatsStored);
	}

	//=================================================================================
	void UserStatsReceived (ManagedSteam.CallbackStructures.UserStatsReceived value)
	{
	}

	//=================================================================================
	void UserStatsStored (ManagedSteam.CallbackStructures.UserStatsStored value)
	{
	}

	//=================================================================================
	void OverlayToggle (ManagedSteam.CallbackStructures.GameOverlayActivated value)
	{
		if (value.Active)
		{
			UIGameWindow.PauseGame();
		}
	}

	//=================================================================================
	void OnServerChange (ManagedSteam.CallbackStructures.GameServerChangeRequested value)
	{
		NGUIDebug.Log("OnServerChange: " + value.Server);
	}

	//=================================================================================
	void OnJoinRequest (ManagedSteam.CallbackStructures.GameRichPresenceJoinRequested req)
	{
		Debug.Log("Join request: " + req.Connect + "\n" + req.SteamIDFriend);
	}

	//=================================================================================
	void ExceptionThrown (System.Exception e)
	{
		NGUIDebug.Log(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
	}

	//=================================================================================

	void Update ()
	{
		if (steam != null) steam.Update();
	}

	//=================================================================================
	void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
			Cleanup();
		}
	}

	//-----------------------
	void OnApplicationQuit ()
	{
		Cleanup();
	}

	//-----------------------
	void Cleanup()
	{
		if (steam != null)
		{
			UnregisterListeners();

			// NOTE: Shutdown isn't really needed if you use ReleaseManagedResources. However, ReleaseManagedResources should not be used if you only have one Steam singleton.
			if (Application.isEditor)
			{
				steam.ReleaseManagedResources();
			}
			else
			{
				steam.Shutdown();
			}
			steam = null;
		}
	}

	//=================================
	// Stats
	//=================================

	/// <summary>
	/// Increments the specified stat by 1.
	/// </summary>

	static internal int IncrementStat (string name, bool sync = true)
	{
		if (steam != null)
		{
			int val = 1;

			if (steam.Stats.GetStat(name, out val)) ++val;

			if (steam.Stats.SetStat(name, val) && sync)
			{
				steam.Stats.StoreStats();
			}
			return val;
		}
		SetInt(name, GetInt(name) + 1, sync);
		return GetInt(name);
	}

	/// <summary>
	/// Gets an integer value associated with the specified stat.
	/// </summary>

	static internal int GetInt (string name, int val = 0)
	{
		if (steam != null)
		{
			int i = 0;
			if (steam.Stats.GetStat(name, out i)) return i;
		}
		return PlayerPrefs.GetInt(name, val);
	}

	/// <summary>
	/// Gets a float value associated with the specified stat.
	/// </summary>

	static internal float GetFloat (string name, float val = 0f)
	{
		if (steam != null)
		{
			float f = 0f;
			if (steam.Stats.GetStat(name, out f)) return f;
		}
		return PlayerPrefs.GetFloat(name, val);
	}

	/// <summary>
	/// Sets an existing stat's integer value.
	/// </summary>

	static internal void SetInt (string name, int val, bool sync = true)
	{
		PlayerPrefs.SetInt(name, val);

		if (steam != null && steam.Stats.SetStat(name, val) && sync)
		{
			steam.Stats.StoreStats();
		}
	}

	/// <summary>
	/// Sets an existing stat's float value.
	/// </summary>

	static internal void SetFloat (string name, float val, bool sync = true)
	{
		PlayerPrefs.SetFloat(name, val);

		if (steam != null && steam.Stats.SetStat(name, val) && sync)
		{
			steam.Stats.StoreStats();
		}
	}

	//=================================
	// Achievements
	//=================================

	/// <summary>
	/// Unlock the specified achievement. Returns 'false' if already unlocked or if it failed, 'true' if succeeded.
	/// </summary>

	static internal bool UnlockAchievement (string name, bool sync = true)
	{
		if (steam != null)
		{
			if (GetAchievement(name)) return false;

			if (steam.Stats.SetAchievement(name))
			{
				if (sync) steam.Stats.StoreStats();
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Update the achievement progress indicator. Will no longer show progress if the achievement is unlocked.
	/// </summary>

	static internal void ShowAchievementProgress (string name, int current, int max, bool sync = true)
	{
		if (steam != null)
		{
			if (GetAchievement(name)) return;

			if (steam.Stats.IndicateAchievementProgress(name, (uint)current, (uint)max) && sync)
			{
				steam.Stats.StoreStats();
			}
		}
	}

	/// <summary>
	/// Clear the specified achievement.
	/// </summary>

	static internal void ClearAchievement (string name)
	{
		if (steam != null)
		{
			steam.Stats.ClearAchievement(name);
			steam.Stats.StoreStats();
		}
	}

	//=================================
	// Save / Load
	//=================================

	/// <summary>
	/// Store all stats and achievements.
	/// </summary>

	static internal void SyncStatsAndAchievements ()
	{
		if (steam != null) steam.Stats.StoreStats();
	}

	/// <summary>
	/// Return whether the specified achievement has been unlocked.
	/// </summary>

	static internal bool GetAchievement (string name)
	{
		if (steam != null)
		{
			StatsGetAchievementResult r = steam.Stats.GetAchievement(name);
			return r.result && r.sender;
		}
		return false;
	}

	/// <summary>
	/// Show the Steam Overlay user achievement page.
	/// </summary>

	static internal void ShowOverlay ()
	{
		steam.Friends.ActivateGameOverlay(OverlayDialog.Achievements);
	}

	//=================================
	// Cloud
	//=================================

	/// <summary>
	/// Create or overwrite a file in the cloud. Pass 'null' as data to delete it.
	/// </summary>

	static internal bool SaveFile (string filename, byte[] bytes)
	{
		if (steam == null) return false;

		if (bytes != null && bytes.Length > 0)
		{
			System.IntPtr array = Marshal.AllocHGlobal(bytes.Length);
			Marshal.Copy(bytes, 0, array, bytes.Length);

			bool isSuccess = steam.Cloud.Write(filename, array, bytes.Length);
			Marshal.FreeHGlobal(array);
			return isSuccess;
		}
		steam.Cloud.Delete(filename);
		return true;
	}

	/// <summary>
	/// Returns 'true' if the specified cloud file exists and the function succeeds.
	/// </summary>

	static internal bool HasFile (string filename)
	{
		string[] files = GetFiles();
		if (files != null)
		{
			for (int i = 0; i < files.Length; ++i)
				if (files[i] == filename) return true;
		}
		return false;
	}

	/// <summary>
	/// Read the specified file from the cloud.
	/// </summary>

	static internal byte[] ReadFile (string filename)
	{
		byte[] bytes = null;
		if (steam == null) return bytes;

		// Check to see how big our data file is
		int size = steam.Cloud.GetSize(filename);

		// Return nothing if no data was found
		if (size == 0) return bytes;

		// Copy the CloudFile content from native to managed
		System.IntPtr array = Marshal.AllocHGlobal(size);
		int read = steam.Cloud.Read(filename, array, size);
		if (read > 0)
		{
			bytes = new byte[read];
			Marshal.Copy(array, bytes, 0, read);
		}
		Marshal.FreeHGlobal(array);
		return bytes;
	}

	/// <summary>
	/// Delete the specified file from the Steam cloud.
	/// </summary>

	static internal void DeleteFile (string filename)
	{
		if (steam != null) steam.Cloud.Delete(filename);
	}

	/// <summary>
	/// Get a list of all files saved on the Steam cloud service.
	/// </summary>

	static internal string[] GetFiles ()
	{
		if (steam == null || steam.Cloud == null) return null;

		int count = steam.Cloud.GetFileCount();
		if (count == 0) return null;
		string[] files = new string[count];
		for (int i = 0; i < count; ++i)
		{
			CloudGetFileNameAndSizeResult result = steam.Cloud.GetFileNameAndSize(i);
			files[i] = result.result;
		}
		return files;
	}

	static internal string autoConnectString
	{
		get
		{
			try
			{
				bool found = false;

				foreach (string s in System.Environment.GetCommandLineArgs())
				{
					if (found) return s;
					if (s == "+connect") found = true;
				}
			}
			catch (System.Exception) { }
			return null;
		}
	}

	static internal void SetPublicStatus (string status, System.Net.IPEndPoint address = null)
	{
		if (steam != null)
		{
			steam.Friends.SetRichPresence("status", status);

			if (address != null)
			{
				steam.Friends.SetRichPresence("connect", "+connect " + address);
			}
			else
			{
				steam.Friends.SetRichPresence("connect", string.Empty);
			}
		}
	}
}
