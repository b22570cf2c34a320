// Stand-in for ManagedSteam's exceptions (ManagedSteam.Exceptions): written from the catch blocks in src/Steamworks.cs.
namespace ManagedSteam.Exceptions
{
	/// <summary>
	/// The native library was already loaded.
	/// </summary>

	public class AlreadyLoadedException : System.Exception
	{
		public AlreadyLoadedException (string message) : base(message) { }
	}

	/// <summary>
	/// Steam could not be initialized (no Steam client is running).
	/// </summary>

	public class SteamInitializeFailedException : System.Exception
	{
		public SteamInitializeFailedException (string message) : base(message) { }
	}

	/// <summary>
	/// The wanted interface versions could not be had.
	/// </summary>

	public class SteamInterfaceInitializeFailedException : System.Exception
	{
		public SteamInterfaceInitializeFailedException (string message) : base(message) { }
	}
}
