// Stand-in for ManagedSteam's value types (ManagedSteam.SteamTypes): written from the calls in src/Steamworks.cs.
namespace ManagedSteam.SteamTypes
{
	/// <summary>
	/// Answer of a licence check. There is no value meaning "held": the stand-in can't grant one.
	/// </summary>

	public enum UserHasLicenseForAppResult
	{
		HasNotLicense,
		NoAuth,
	}

	/// <summary>
	/// Overlay pages.
	/// </summary>

	public enum OverlayDialog
	{
		Achievements,
	}

	/// <summary>
	/// A Steam user's identifier.
	/// </summary>

	public struct SteamID
	{
		public ulong AsUInt64;
		public override string ToString () { return AsUInt64.ToString(); }
	}

	/// <summary>
	/// An application's identifier.
	/// </summary>

	public struct AppID
	{
		public ulong AsUInt64;
	}

	/// <summary>
	/// A game's identifier.
	/// </summary>

	public struct GameID
	{
		public ulong AsUInt64;
		public GameID (ulong id) { AsUInt64 = id; }
	}

	/// <summary>
	/// Result of SteamStats.GetAchievement: whether the call succeeded and whether the achievement is unlocked.
	/// </summary>

	public struct StatsGetAchievementResult
	{
		public bool result;
		public bool sender;
	}

	/// <summary>
	/// Result of SteamCloud.GetFileNameAndSize.
	/// </summary>

	public struct CloudGetFileNameAndSizeResult
	{
		public string result;
		public int size;
	}
}
