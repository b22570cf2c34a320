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
		// No data folder is given, so the run gets a new empty one.
		string screen = Play.Run("click UI Root/Useful Links\nclick UI Root/Useful Links/New Player Guide\n");
		Assert.Contains("Error: SteamAPI_Init() failed: no Steam client is running.", screen);
		Assert.Contains("OpenURL: http://steamcommunity.com/sharedfiles/filedetails/?id=349369177", screen);
		Assert.Equal(false, Play.Get("Steamworks", "isActive"));
		Assert.Equal("Guest", Play.Get("Steamworks", "username"));
	}

	/// <summary>
	/// The saved file (under the data folder) in its text form, read as the game reads it.
	/// </summary>

	static string Saved (string file) { return Play.Call("TNet.DataNode", "Read", File.ReadAllBytes(file)).ToString(); }

	[Fact]
	public void ProfileVaultWorldAndFogAreSavedAndLoadedAgain ()
	{
		// A player saved before (777 gold) and her vault holding the long guns
		string data = Play.NewData();
		string vault = Path.Combine(data, "Vault/0123456789abcdef0123456789abcdef.vault");
		Directory.CreateDirectory(Path.Combine(data, "Players"));
		Directory.CreateDirectory(Path.Combine(data, "Vault"));
		File.WriteAllText(Path.Combine(data, "Players/Alice.player"), "Version = 1\n\tship = \"Ship0\"\n\tUnlocks\n\t\tShip0 = true\n" +
			"\tResources\n\t\tgold = ObsInt(777)\n");
		File.WriteAllText(vault, "Version = 1\n\t0 = PlayerItem\n\t\tname = \"Long Guns\"\n\t\ttype = \"Cannons\"\n" +
			"\t\ticon = \"Item - Cannons\"\n\t\tquality = 10\n");
		string chat = "key Slash\nwait 0.1\ntype anon\nshow UI Root/HUD/Chat\n";

		string first = Play.Run(Play.Zone + "show UI Root/HUD/Resource gold\nclick UI Root/HUD/Inventory\n" +
			"show UI Root/Windows/Inventory/Vault/0\n" + chat + "click UI Root/HUD/Disconnect\nwait 1\n", data);
		// The seed must be read now. After the second Run, Get reads that run's game instead.
		object seed = Play.Get("GameWorld", "seed");

		// Loaded: the gold and the vault's item; saved on leaving: the profile with the change made, the vault, the world, the fog
		Assert.Contains("Resource gold (0, 0, 0) \"(G) 777\"", first);
		Assert.Contains("Vault/0/Item Icon (0, 0, 0) sprite: Item - Cannons", first);
		Assert.Contains("\"Anonymous: ON\"", first);
		string player = Saved(Path.Combine(data, "Players/Alice.player"));
		Assert.Contains("anon = true", player);
		Assert.Matches("\ttime = \\d+", player);
		Assert.Contains("name = \"Long Guns\"", Saved(vault));
		Assert.Matches("\ttime = \\d+", Saved(vault));
		Assert.True(File.Exists(Path.Combine(data, "Worlds/Atlantis.dat")));
		Assert.True(File.Exists(Path.Combine(data, "FoW/" + seed + "_3.fow")));

		// The day's backup is the first save of the day (on entering the zone), kept as it was
		string[] backups = Directory.GetFiles(Path.Combine(data, "Backup"), "Alice .player", SearchOption.AllDirectories);
		Assert.Single(backups);
		// The backup lacks anon because it was taken on entering the zone, before the chat command
		// set it.
		Assert.DoesNotContain("anon", Saved(backups[0]));

		// Playing again loads the same world (not generated anew) and the saved profile (anonymous, so the command turns it off)
		string second = Play.Run(Play.Zone + chat, data);
		Assert.DoesNotContain("Generated world", second);
		Assert.Equal(seed, Play.Get("GameWorld", "seed"));
		Assert.Contains("\"Anonymous: OFF\"", second);
	}

	[Fact]
	public void ProfileOverTheCapsIsResetOnAnotherProgramsServer ()
	{
		// Carol's profile holds the most gold allowed, Dave's one more; each plays in turn on another program's server
		string data = Play.NewData();
		Directory.CreateDirectory(Path.Combine(data, "Players"));
		foreach (string name in new string[] { "Carol", "Dave" })
			File.WriteAllText(Path.Combine(data, "Players/" + name + ".player"), "Version = 1\n\tship = \"Ship0\"\n\tUnlocks\n" +
				"\t\tShip0 = true\n\tResources\n\t\tgold = ObsInt(" + (name == "Carol" ? 100000000 : 100000001) + ")\n");
		// These lines skip the menu, which Connect has already gone through.
		string play = "click UI Root/World Options/Accept\nwait 1\nclick UI Root/World Map/Zones/Zone 12\nclick UI Root/Region/Play\nwait 3\n";

		// Player ships aren't allowed (an option only a client can change), so the server keeps the players' files
		string screen = Play.Run("server\n" + Play.Connect("Carol") + "click UI Root/World Options/Allow Player Ships\n" + play +
			"click UI Root/HUD/Disconnect\nwait 2\n" + Play.Connect("Dave") + play, data);
		string kept = Path.Combine(data, "ServerPlayers/0123456789abcdef0123456789abcdef/");
		Assert.Contains("gold = ObsInt(100000000)", Saved(kept + "Carol.player"));
		// Only Dave's gold, the one over the cap, is reset to 0. Carol's stays at 100000000.
		Assert.Contains("gold = ObsInt(0)", Saved(kept + "Dave.player"));
		Assert.Contains("server: Infraction #1 (excess gold) by Dave", screen);
	}
}
