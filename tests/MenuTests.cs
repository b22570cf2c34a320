/*
 * Menu and session tests, each driving the game through Play.Run scripts of click, type, wait, key
 * and show lines, then checking both the printed screen and static state. Play.Get reads the game
 * loaded by the most recent Play.Run, so any check after a run sees that run's final state. Tests
 * that pass the same data folder to several runs are checking what persists between separate
 * starts, since each run loads the game anew.
 */
using System.IO;
using System.Text.RegularExpressions;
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
		// No name is typed before Create, so hosting must stop at the status-bar prompt.
		string screen = Play.Run("click UI Root/Menu/Create\nwait 1\nshow UI Root/Status Bar/Info\n", data);
		Assert.Contains("Give yourself a name", screen);
		// A refused host must not have written anything under Worlds.
		Assert.False(Directory.Exists(Path.Combine(data, "Worlds")));
	}

	[Fact]
	public void HostGeneratesSavesAndMapsWorld ()
	{
		// Each start's random numbers begin from a new seed (not the tests' fixed one), so each new world is its own
		string data = Play.NewData();
		// Starts as null so the first world's seed always differs from it; later worlds are
		// compared with the one before.
		object last = null;
		foreach (string world in new string[] { "Atlantis", "Mu" })
		{
			string screen = Play.Run(Play.Names("Alice", world) + "click UI Root/Menu/Create\nwait 3\nshow UI Root/World Map/Zones\n", data,
				delegate () { Play.Call("UnityEngine.Random", "Reset"); });
			Assert.Contains("server: started on port 5127", screen);
			object seed = Play.Get("GameWorld", "seed");
			Assert.Contains("Generated world " + seed, screen);
			Assert.NotEqual(last, seed);
			last = seed;
			// Each world is saved under its typed name.
			Assert.True(File.Exists(Path.Combine(data, "Worlds/" + world + ".dat")));
			Assert.Equal("2. WorldGen", Play.Get("UnityEngine.Application", "loadedLevelName"));
			int zones = ((System.Array)Play.Get("GameWorld", "zones")).Length;
			Assert.True(zones > 1);
			// Every zone in the generated array must appear once in the map's show output, each
			// line reading like "Zones/Zone 3 (".
			Assert.Equal(zones, Regex.Matches(screen, @"Zones/Zone \d+ \(").Count);
		}
	}

	[Fact]
	public void DisconnectSavesPlayerAndReturnsToMenu ()
	{
		string data = Play.NewData();
		// Play.Zone ends in the zone as Alice, so Disconnect here leaves a running session.
		string screen = Play.Run(Play.Zone + "click UI Root/HUD/Disconnect\nwait 2\nshow UI Root/Menu/Player Name\n", data);
		Assert.Contains("server: stopped", screen);
		Assert.Equal("1. Menu", Play.Get("UnityEngine.Application", "loadedLevelName"));
		Assert.Contains("Player Name (0, 0, 0) input: Alice", screen);
		// Leaving the session writes Alice's player file, and it must now hold a faction entry.
		Assert.Contains("faction", File.ReadAllText(Path.Combine(data, "Players/Alice.player")));
	}

	[Fact]
	public void SavedFilesAreListedChosenAndDeleted ()
	{
		string data = Play.NewData();
		// The file contents are never checked; only their listing, choice and deletion are.
		Directory.CreateDirectory(Path.Combine(data, "Worlds"));
		Directory.CreateDirectory(Path.Combine(data, "Players"));
		File.WriteAllText(Path.Combine(data, "Worlds/Atlantis.dat"), "x");
		File.WriteAllText(Path.Combine(data, "Worlds/Mu.dat"), "x");
		File.WriteAllText(Path.Combine(data, "Players/Bob.player"), "x");

		// Chooses Mu and Bob, then reopens Worlds and deletes the chosen world, confirming through
		// the Status button.
		string screen = Play.Run("click UI Root/Menu/Worlds\nclick UI Root/Menu/Worlds/Mu\n" +
			"click UI Root/Menu/Players\nclick UI Root/Menu/Players/Bob\nshow UI Root/Menu\n" +
			"click UI Root/Menu/Worlds\nclick UI Root/Menu/Worlds/Delete\nshow UI Root/Menu/Status\nclick UI Root/Menu/Status\n", data);

		Assert.Contains("World Name (0, 0, 0) input: Mu", screen);
		Assert.Contains("Player Name (0, 0, 0) input: Bob", screen);
		Assert.Contains("\"Delete Mu? Yes, delete it\"", screen);
		Assert.False(File.Exists(Path.Combine(data, "Worlds/Mu.dat")));
		// Only the chosen world is removed.
		Assert.True(File.Exists(Path.Combine(data, "Worlds/Atlantis.dat")));
	}

	[Fact]
	public void ConnectJoinsRunningServerOrShowsFailure ()
	{
		string connect = Play.Connect("Carol") + "show UI Root/Status Bar/Info\n";

		// No data folder and no server, so connecting fails and the game stays in the menu.
		string screen = Play.Run(connect);
		Assert.Contains("refused", screen);
		Assert.Equal("1. Menu", Play.Get("UnityEngine.Application", "loadedLevelName"));

		// Another program's server on this machine: the game joins it as its client
		Play.Run("server\n" + connect);
		Assert.Equal("2. WorldGen", Play.Get("UnityEngine.Application", "loadedLevelName"));
		Assert.True(((System.Array)Play.Get("GameWorld", "zones")).Length > 1);
		// A successful connection remembers the address it used.
		Assert.Equal("localhost", Play.Call("UnityEngine.PlayerPrefs", "GetString", "AddressList"));
	}

	[Fact]
	public void EnabledModsLoadOnDone ()
	{
		string data = Play.NewData();
		Directory.CreateDirectory(Path.Combine(data, "Mods/Alpha"));
		Directory.CreateDirectory(Path.Combine(data, "Mods/Beta"));
		File.WriteAllText(Path.Combine(data, "Mods/Alpha/version.txt"), "2");

		// Only the first row's toggle is clicked; Beta's label shows at 200, and only Alpha has a
		// version file.
		string screen = Play.Run("show UI Root/Mods\nclick UI Root/Mods/Grid/Mod Row/Toggle\nclick UI Root/Mods/Done\nshow UI Root\n", data);
		Assert.Contains("Mod Row/Label (200, 0, 0) \"Beta\"", screen);
		Assert.Contains("UI Root/Menu/Create", screen);
		dynamic mods = Play.Get("GlobalManager", "currentlyActiveMods");
		// One mod enabled, and its version "2" comes from Alpha's version.txt.
		Assert.Equal(1, (int)mods.size);
		Assert.Equal("2", (string)mods[0].version);
	}

	[Fact]
	public void OptionsAreAppliedAndKept ()
	{
		string data = Play.NewData();
		Play.Run("click UI Root/Options/Graphics\nclick UI Root/Options/Graphics/Graphics50\nclick UI Root/Options/Music\n" +
			"key LeftArrow\nclick UI Root/Options/Enlarge UI\nclick UI Root/Options/Mouse Toggle\n", data);
		// Graphics50 maps to a quality level of 0.5.
		Assert.Equal(0.5f, Play.Get("GraphicsQuality", "level"));
		Assert.Equal(false, Play.Get("MouseControl", "allowed"));

		// A fresh load with the same data folder must show the options chosen in the first run.
		string screen = Play.Run("show UI Root/Options\n", data);
		Assert.Contains("popup: Graphics50", screen);
		Assert.Contains("slider: 0.25", screen);
		Assert.Contains("Enlarge UI (0, 0, 0) toggle: on", screen);
		Assert.Contains("Mouse Toggle (0, 0, 0) toggle: off", screen);
	}
}
