// Stand-in for ManagedSteam's callback structures (ManagedSteam.CallbackStructures): written from src/Steamworks.cs's handlers.
using ManagedSteam.SteamTypes;

namespace ManagedSteam.CallbackStructures
{
	/// <summary>
	/// The overlay was opened or closed.
	/// </summary>

	public struct GameOverlayActivated { public bool Active; }

	/// <summary>
	/// The user asked to join a server.
	/// </summary>

	public struct GameServerChangeRequested { public string Server; public string Password; }

	/// <summary>
	/// The user accepted a friend's invitation.
	/// </summary>

	public struct GameRichPresenceJoinRequested { public SteamID SteamIDFriend; public string Connect; }

	/// <summary>
	/// The user's stats arrived.
	/// </summary>

	public struct UserStatsReceived { public GameID GameID; }

	/// <summary>
	/// The user's stats were stored.
	/// </summary>

	public struct UserStatsStored { public GameID GameID; }
}
