using System.IO;
using Xunit;

/// <summary>
/// J1-J6: the menu and the session.
/// </summary>

public class MenuTests
{
	[Fact]
	public void HostWithoutNameIsRefused ()
	{
		string data = Play.NewData();
		string screen = Play.Run("click UI Root/Menu/Create\nwait 1\nshow UI Root/Status Bar/Info\n", data);
		Assert.Contains("Give yourself a name", screen);
		Assert.False(Directory.Exists(Path.Combine(data, "Worlds")));
	}
}
