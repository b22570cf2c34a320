using System.IO;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>
/// J7-J10: the world map.
/// </summary>

public class WorldMapTests
{
	/// <summary>
	/// The lines that host Atlantis as Alice and accept the world options: they end on the world map.
	/// </summary>

	static readonly string Map = Play.Names("Alice", "Atlantis") +
		"click UI Root/Menu/Create\nwait 3\nclick UI Root/World Options/Accept\nwait 1\n";

	const string Zones = "UI Root/World Map/Zones/Zone ";

	/// <summary>
	/// Run the script (in the data folder, if given) with the verb "note TYPE MEMBER [CHILD]": it prints "TYPE MEMBER = VALUE",
	/// the static member's value at that line (the end of the script closes the game, which resets some of them), or the
	/// text of that DataNode's child; and with CombatTests' "broadside".
	/// </summary>

	static string Run (string script, string data = null)
	{
		return Play.Run(script, data, delegate ()
		{
			Play.Verb("note", rest =>
			{
				string[] p = rest.Split(' ');
				object v = Play.Get(p[0], p[1]);
				// With a third word, the value is read as a DataNode and the child's text is
				// printed instead.
				if (p.Length > 2) v = ((dynamic)v).GetChild<string>(p[2]);
				((TextWriter)Play.Get("UnityEngine.Engine", "output")).WriteLine(rest + " = " + v);
			});
			Play.Verb("broadside", CombatTests.Broadside);
		});
	}

	/// <summary>
	/// A data folder holding Alice's profile as text: the nodes given under its root.
	/// </summary>

	static string WithPlayer (string nodes, string data = null)
	{
		// A given folder is reused, and its profile is overwritten.
		data = data ?? Play.NewData();
		Directory.CreateDirectory(Path.Combine(data, "Players"));
		File.WriteAllText(Path.Combine(data, "Players/Alice.player"), "Version = 2612110\n" + nodes);
		return data;
	}

	[Fact]
	public void HoverShowsZoneClickChoosesFactionAndPlayLoadsZone ()
	{
		string screen = Run(Map + "hover " + Zones + "0\nshow UI Root/World Map/Region Info\n" +
			"hover " + Zones + "12\nshow UI Root/World Map/Region Info\nclick " + Zones + "12\nnote UIZoneInfo chosenFaction\n" +
			"note UIZoneInfo chosenZoneID\nclick UI Root/Region/Play\nwait 3\nnote GameZone id\nnote MyPlayer savedFaction\n" +
			"show UI Root/HUD/Player Name\n");

		Assert.Contains("* Climate: Arid\n* Temperature: 26oC to 35oC\n* 100% Fac2\n* Requires (TP) 0", screen);
		Assert.Contains("* Climate: Savanna\n* Temperature: 22oC to 32oC\n* 33% Fac0\n* 67% Fac1\n* Requires (TP) 3", screen);
		Assert.Contains("UIZoneInfo chosenFaction = 1", screen);
		// The zone chosen on the map must be the zone that Play loads.
		int chosen = int.Parse(Regex.Match(screen, "chosenZoneID = (\\d+)").Groups[1].Value);
		Assert.Contains("GameZone id = " + chosen, screen);
		Assert.Contains("MyPlayer savedFaction = 1", screen);
		Assert.Contains("Player Name (0, 0, 0) \"Alice\"", screen);
	}

	/// <summary>
	/// J7 in a zone: the HUD's World Map button opens the map, where zone 21 (her faction's, held by another) shows that
	/// she can fast-travel there and capture it; Play takes her there. In a fight choosing it is refused and Play stays
	/// disabled.
	/// </summary>

	[Fact]
	public void FastTravelFromTheZone ()
	{
		string map = "click UI Root/HUD/World Map\nhover UI Root/Windows/Region/World Map/Zones/Zone 21\n" +
			"show UI Root/Windows/Region/World Map/Region Info\nclick UI Root/Windows/Region/World Map/Zones/Zone 21\n" +
			"show UI Root/Windows/Region/Play\nclick UI Root/Windows/Region/Play\nnote MyPlayer worldData town\nwait 3\nnote GameZone id\n";
		string screen = Run(Play.Zone + map, CombatTests.DataWithAlice());
		Assert.Contains("* Can fast travel here\n* Can capture\"", screen);
		Assert.Contains("Play (0, 0, 0)\n", screen);
		Assert.Contains("MyPlayer worldData town = \n", screen);		// the town of zone 12 is no respawn point in zone 21
		Assert.Contains("GameZone id = 21", screen);

		// The broadside puts Alice in a fight before the map opens, so Play stays disabled and she
		// stays in zone 12.
		screen = Run(Play.Zone + "wait 20\nbroadside Alpha1 SkillNormalVolley\n" + map, CombatTests.DataWithAlice());
		Assert.Contains("used SkillNormalVolley", screen);
		Assert.Contains("Play (0, 0, 0) button: disabled", screen);
		Assert.Contains("GameZone id = 12", screen);
	}

	[Fact]
	public void ZoneThatCannotBeChosenIsRefused ()
	{
		// A new player: a zone of no player faction chooses nothing
		string data = Play.NewData();
		string screen = Run(Map + "click " + Zones + "40\nnote UIZoneInfo chosenZoneID\nshow UI Root/Region/Play\n", data);
		Assert.Contains("chosenZoneID = -1", screen);
		Assert.Contains("Play (0, 0, 0) button: disabled", screen);

		// A player of the first faction: another faction's zone shows that faction's info and stays unchosen
		WithPlayer("\tWorlds\n\t\t" + Play.Get("GameWorld", "seed") + "\n\t\t\tfaction = 1\n", data);
		screen = Run(Map + "click " + Zones + "73\nshow UI Root/World Map/Faction Title\nshow UI Root/World Map/Faction Info\n" +
			"note UIZoneInfo chosenZoneID\n", data);
		Assert.Contains("Faction Title (0, 0, 0) \"Fac3\"", screen);
		Assert.Contains("Faction Info (0, 0, 0) \"Fac3 Info\"", screen);
		// The faction's info shows, but the zone isn't chosen.
		Assert.DoesNotContain("chosenZoneID = 73", screen);
	}

	[Fact]
	public void EditBlocksZonesPlacesHomesAndScrollsChallenge ()
	{
		string screen = Run(Map + "click UI Root/Region/Edit\nclick " + Zones + "40\n" +
			"drag " + Zones + "41 -> " + Zones + "42\nclick UI Root/Region/Edit\n" +
			"click " + Zones + "3\nclick " + Zones + "73\nclick " + Zones + "73\nhover " + Zones + "3\nhover " + Zones + "73\n" +
			"show UI Root/World Map/Region Info\nclick " + Zones + "76\nscroll 1\nscroll 1\nshow UI Root/World Map/Region Info\n" +
			"show UI Root/Region/Edit/Label\nclick UI Root/Region/Edit\nnote UIEditWorldMap stage\n" +
			"show UI Root/Region/Edit/Label\nshow " + Zones + "41\n");

		dynamic zones = Play.Get("GameWorld", "zones");
		Assert.True(zones[40].isBlocked && zones[41].isBlocked && zones[42].isBlocked);
		Assert.Equal(13, (int)zones[40].challengeLevel);		// a blocked zone has no challenge of its own: the default, and pirates two below
		Assert.Equal(11, (int)zones[40].pirateLevel);
		Assert.Contains("Zone 41 (200, 160, 0) sprite: Zone Blocked", screen);
		Assert.Equal(8, (int)zones[3].factions[1]);
		Assert.Contains("Region Info (0, 0, 0) \"* Climate: Arctic\n* Temperature: -9oC to 2oC\n* 100% Fac0", screen);
		Assert.Equal(8, (int)zones[76].factions[2]);
		Assert.Equal(2, (int)zones[76].challengeLevel);
		Assert.Contains("100% Fac2\n* Requires (TP) 6", screen);
		Assert.Contains("Edit/Label (0, 0, 0) \"Done\"", screen);
		Assert.Contains("UIEditWorldMap stage = 0", screen);
		Assert.Contains("Edit/Label (0, 0, 0) \"Edit\"", screen);
	}

	[Fact]
	public void DoneWithoutFactionHomeIsRefused ()
	{
		string screen = Run(Map + "click UI Root/Region/Edit\nclick UI Root/Region/Edit\nshow UI Root/Region/Edit/Label\n" +
			"click UI Root/Region/Edit\nnote UIEditWorldMap stage\nshow UI Root/Region/Edit/Label\n");
		Assert.Contains("Edit/Label (0, 0, 0) \"Back\"", screen);
		Assert.Contains("UIEditWorldMap stage = 1", screen);
		Assert.Contains("Edit/Label (0, 0, 0) \"Next\"", screen);
	}

	[Fact]
	public void WorldOptionsApply ()
	{
		string o = "UI Root/World Options/";
		string screen = Play.Run(Play.Names("Alice", "Atlantis") + "click UI Root/Menu/Create\nwait 3\n" +
			"click " + o + "Allow Player Ships\nclick " + o + "Cap Player Stats\nclick " + o + "PvP\n" +
			"click " + o + "Challenge\nkey RightArrow\nkey RightArrow\nclick " + o + "Damage\nkey LeftArrow\n" +
			"show " + o + "Challenge\nshow " + o + "Damage\nclick " + o + "Accept\nwait 1\nshow UI Root/Region\n");

		Assert.Equal(true, Play.Get("GameConfig", "capPlayerStats"));
		Assert.Equal(true, Play.Get("GameConfig", "alwaysAtWar"));
		Assert.Equal(true, Play.Get("GameConfig", "allowPlayerShips"));	// fixed while this process runs the server
		Assert.Equal(0.7f, (float)Play.Get("GameConfig", "challengeScale"), 3);
		Assert.Equal(0.4f, (float)Play.Get("GameConfig", "damageScale"), 3);
		Assert.Contains("Challenge/Label (0, 0, 0) \"132%\"", screen);
		Assert.Contains("Damage/Label (0, 0, 0) \"87%\"", screen);
		Assert.Contains("UI Root/Region/Play", screen);
	}

	/// <summary>
	/// J9's options are kept with the world: played (locked) with PvP on and the challenge at 152%, the world is sent so
	/// to Bob who joined (the world, locked, ships, cap, PvP, challenge, damage), and hosted again it comes back so, at war.
	/// </summary>

	[Fact]
	public void WorldOptionsAreKeptWithTheWorld ()
	{
		string o = "UI Root/World Options/", data = Play.NewData();
		// Bob joins and the options change before Accept, so the world sent to him carries them.
		string first = Play.Run(Play.Zone.Replace("click " + o + "Accept", "join Bob\nclick " + o + "PvP\nclick " + o +
			"Challenge\nkey RightArrow\nkey RightArrow\nkey RightArrow\nclick " + o + "Accept"), data);
		Assert.Matches(@"to Bob: OnSyncWorld \[[^\]]*\] true true false true 0.8 0.5\n", first);

		// The same data folder is hosted again, so the options come from the saved world.
		string second = Play.Run(Play.Zone.Replace("click " + o + "Accept", "show " + o + "\nclick " + o + "Accept"), data);
		Assert.Contains("PvP (0, 0, 0) toggle: on; button: disabled", second);
		Assert.Contains("Challenge/Label (0, 0, 0) \"152%\"", second);
		Assert.Equal("Hostile", Play.Call("GameConfig", "GetReaction", 1, 2).ToString());
	}

	[Fact]
	public void PrivateInstanceIsCreatedAndLeft ()
	{
		string note = "note GameZone regionType\nnote TNManager channelID\nnote MyPlayer zoneID\n";
		string screen = Run(Play.Zone + Play.Instance("Questing | Trading") + note +
			"click UI Root/HUD/Instance\nshow UI Root/Dialog/Window/Text\nclick UI Root/Dialog/Window/Accept\nwait 3\n" + note);

		Assert.Contains("GameZone regionType = Questing", screen);
		// A private region's channel is numbered above 10000, apart from the zone ids.
		Assert.True(int.Parse(Regex.Match(screen, "channelID = (\\d+)").Groups[1].Value) > 10000);
		Assert.Contains("\"Leave the private region?\"", screen);
		Assert.Contains("GameZone regionType = World", screen);
		string zone = Regex.Match(screen, "zoneID = (\\d+)").Groups[1].Value;
		// Once she leaves, the channel is the zone's id again.
		Assert.Contains("TNManager channelID = " + zone, screen);
	}

	/// <summary>
	/// J10: Heroic is offered from 40 talent points on. Chosen there, it is kept as the desired instance on this machine;
	/// in the zone of a captain of fewer points (another character) the dialog offers and creates Combat instead.
	/// </summary>

	[Fact]
	public void HeroicNeedsMoreThan39TalentPoints ()
	{
		// 40 talent points take 25 * 40 * 41 = 41000 experience
		string script = Map + "click UI Root/Region/Instance\nclick UI Root/Instance Dialog/Type\nshow UI Root/Instance Dialog/Type\n";
		string data = WithPlayer("\tResources\n\t\txp = 41000\n");
		string screen = Play.Run(script + "click UI Root/Instance Dialog/Type/Heroic\n", data);
		Assert.Contains("Type/Heroic", screen);

		screen = Run(Play.Zone + "click UI Root/HUD/Instance\nclick UI Root/Instance Dialog/Type\nshow UI Root/Instance Dialog\n" +
			"click UI Root/Instance Dialog/Create\nnote GameZone regionType\n", WithPlayer("\tResources\n\t\txp = 40999\n", data));
		Assert.Contains("Type/Combat", screen);
		Assert.DoesNotContain("Type/Heroic", screen);
		Assert.Contains("Info (0, 0, 0) \"A private region for combat.", screen);
		Assert.Contains("GameZone regionType = Combat", screen);
	}
}
