// Stand-in for ManagedSteam's Steam class (the Steamworks wrapper can't be had here): written from the calls in src/Steamworks.cs.
// No Steam client runs here, so Initialize() always fails as it does without one, and the game takes its own no-Steam path.
using ManagedSteam.SteamTypes;

namespace ManagedSteam
{
	/// <summary>
	/// Delegate of Steam's callback events.
	/// </summary>

	public delegate void CallbackEvent<T> (T value);

	/// <summary>
	/// The Steam interface. It can't be created: Initialize() throws as it does when no Steam client is running.
	/// </summary>

	public class Steam
	{
		/// <summary>
		/// Delegate of the ExceptionThrown event.
		/// </summary>

		public delegate void ExceptionDelegate (System.Exception e);

		/// <summary>
		/// Raised when a callback throws.
		/// </summary>

		public event ExceptionDelegate ExceptionThrown;

		Steam () { }

		public SteamUser User { get { return null; } }
		public SteamFriends Friends { get { return null; } }
		public SteamUtils Utils { get { return null; } }
		public SteamStats Stats { get { return null; } }
		public SteamCloud Cloud { get { return null; } }
		public AppID AppID { get { return new AppID(); } }

		/// <summary>
		/// Whether the game must be restarted through the Steam client. There's no client here, so never.
		/// </summary>

		static public bool RestartAppIfNecessary (uint appID) { return false; }

		/// <summary>
		/// Fails: there is no Steam client to connect to.
		/// </summary>

		static public Steam Initialize ()
		{
			// This always throws, where the real Steam.Initialize returns the interface once a
			// Steam client is running.
			throw new Exceptions.SteamInitializeFailedException("SteamAPI_Init() failed: no Steam client is running.");
		}

		/// <summary>
		/// Empty here, while the real Update runs Steam's callbacks, so no event above is ever
		/// raised.
		/// </summary>
		public void Update () { }
		public void Shutdown () { }
		public void ReleaseManagedResources () { }
	}

	/// <summary>
	/// The user interface. No instance ever exists; nothing here answers a licence as held.
	/// </summary>

	public class SteamUser
	{
		SteamUser () { }
		public SteamID GetSteamID () { return new SteamID(); }
		public UserHasLicenseForAppResult UserHasLicenseForApp (SteamID user, AppID app) { return UserHasLicenseForAppResult.HasNotLicense; }
	}

	/// <summary>
	/// The friends and overlay interface (never created).
	/// </summary>

	public class SteamFriends
	{
		SteamFriends () { }
		public event CallbackEvent<CallbackStructures.GameOverlayActivated> GameOverlayActivated;
		public event CallbackEvent<CallbackStructures.GameServerChangeRequested> GameServerChangeRequested;
		public event CallbackEvent<CallbackStructures.GameRichPresenceJoinRequested> GameRichPresenceJoinRequested;
		public string GetFriendPersonaName (SteamID id) { return "Guest"; }
		public void ActivateGameOverlay (OverlayDialog dialog) { }
		public void ActivateGameOverlayToWebPage (string url) { }
		public bool SetRichPresence (string key, string value) { return false; }
	}

	/// <summary>
	/// The utilities interface (never created).
	/// </summary>

	public class SteamUtils
	{
		SteamUtils () { }
		public string GetIPCountry () { return "??"; }
	}

	/// <summary>
	/// The stats and achievements interface (never created). Every call fails.
	/// </summary>

	public class SteamStats
	{
		SteamStats () { }
		public event CallbackEvent<CallbackStructures.UserStatsReceived> UserStatsReceived;
		public event CallbackEvent<CallbackStructures.UserStatsStored> UserStatsStored;
		public bool RequestCurrentStats () { return false; }
		public bool GetStat (string name, out int value) { value = 0; return false; }
		public bool GetStat (string name, out float value) { value = 0f; return false; }
		public bool SetStat (string name, int value) { return false; }
		public bool SetStat (string name, float value) { return false; }
		public bool StoreStats () { return false; }
		public bool SetAchievement (string name) { return false; }
		public bool ClearAchievement (string name) { return false; }
		public bool IndicateAchievementProgress (string name, uint current, uint max) { return false; }
		public StatsGetAchievementResult GetAchievement (string name) { return new StatsGetAchievementResult(); }
	}

	/// <summary>
	/// The cloud storage interface (never created). Holds no files.
	/// </summary>

	public class SteamCloud
	{
		SteamCloud () { }
		public bool Write (string name, System.IntPtr data, int size) { return false; }
		public bool Delete (string name) { return false; }
		public int GetSize (string name) { return 0; }
		public int Read (string name, System.IntPtr data, int size) { return 0; }
		public int GetFileCount () { return 0; }
		public CloudGetFileNameAndSizeResult GetFileNameAndSize (int index) { return new CloudGetFileNameAndSizeResult(); }
	}
}
