using System.IO;
using Xunit;

/// <summary>
/// J32-J33: saves and the game without a Steam client.
/// </summary>

public class SaveTests
{
	[Fact]
	public void WithoutSteamThePlayerIsAGuestAndLinksOpenInTheBrowser ()
	{
		string screen = Play.Run("click UI Root/Useful Links\nclick UI Root/Useful Links/New Player Guide\n");
		Assert.Contains("Error: SteamAPI_Init() failed: no Steam client is running.", screen);
		Assert.Contains("OpenURL: http://steamcommunity.com/sharedfiles/filedetails/?id=349369177", screen);
		Assert.Equal(false, Play.Get("Steamworks", "isActive"));
		Assert.Equal("Guest", Play.Get("Steamworks", "username"));
	}
}
