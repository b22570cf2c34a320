using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>
/// J11, J12, J17, J34: entering a zone, sailing, death and respawn, and the world and HUD around the player.
/// </summary>

public class ZoneTests
{
	/// <summary>
	/// The dock respawn points the screen showed ("Game Root/TOWN/STYLE Dock/Respawn/0 (X, 0, Z)").
	/// </summary>

	static MatchCollection Docks (string screen)
	{
		// Only points with y exactly 0 match. Group 1 is the town, and groups 2 and 3 are x and z.
		return Regex.Matches(screen, @"Game Root/([^/\n]+)/[^/\n]+ Dock/Respawn/0 \((-?[\d.]+), 0, (-?[\d.]+)\)");
	}

	/// <summary>
	/// The flat position (x, z) of an object the index-th time the screen showed it (from the end if negative).
	/// </summary>

	static float[] At (string screen, string path, int index = -1)
	{
		// The "^" anchor together with the " (" right after the path keeps a child path, or a
		// longer path with the same ending, from matching.
		MatchCollection m = Regex.Matches(screen, "^" + Regex.Escape(path) + @" \((-?[\d.]+), (-?[\d.]+), (-?[\d.]+)\)", RegexOptions.Multiline);
		// A negative index counts from the end, so -1 is the last match. An index out of range
		// throws instead of returning null.
		Match p = m[index < 0 ? m.Count + index : index];
		// Only x and z are kept, and y (group 2) is dropped. For example, "Cloud (3.5, 20, -7)"
		// gives { 3.5, -7 }.
		return new float[] { F(p.Groups[1].Value), F(p.Groups[3].Value) };
	}

	/// <summary>
	/// InvariantCulture makes "." the decimal point whatever the machine's locale.
	/// </summary>
	static float F (string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

	/// <summary>
	/// The town whose dock respawn point the position is at, or null.
	/// </summary>

	static string TownAt (string screen, float[] pos)
	{
		foreach (Match d in Docks(screen))
			if (Math.Abs(F(d.Groups[2].Value) - pos[0]) < 0.5f && Math.Abs(F(d.Groups[3].Value) - pos[1]) < 0.5f) return d.Groups[1].Value;
		return null;
	}

	/// <summary>
	/// The numbers a label showed, in order.
	/// </summary>

	static int[] Shown (string screen, string label)
	{
		// Only labels at the origin whose text is a bare integer match. Text such as "(G) 100" is
		// skipped, and the values come back in shown order.
		MatchCollection m = Regex.Matches(screen, Regex.Escape(label) + " \\(0, 0, 0\\) \"(-?\\d+)\"");
		int[] v = new int[m.Count];
		for (int i = 0; i < v.Length; ++i) v[i] = int.Parse(m[i].Groups[1].Value);
		return v;
	}

	/// <summary>
	/// Written to the engine's output, so printed lines end up in the screen text that the asserts
	/// search.
	/// </summary>
	static void Print (string text) { ((TextWriter)Play.Get("UnityEngine.Engine", "output")).WriteLine(text); }

	/// <summary>
	/// J11: the zone is generated (terrain, pathfinding grid, towns with their docks, NPC ships: the grid finds the open water
	/// under each, the ships themselves ignored), the player's ship waits at a town's dock and the HUD shows the name,
	/// resources and XP; a combat instance also builds guard towers and lighthouses, whose light set to half its brightness
	/// shines at about half its intensity.
	/// </summary>

	[Fact]
	public void EnteringAZoneBuildsItAndPlacesTheShipAtATown ()
	{
		string screen = Play.Run(Play.Zone + "wait 6\ngrid\nshow Terrain\nshow Game Root\nshow Alice/HUD/Name\n" +
			"show UI Root/HUD/Player Name\nshow UI Root/HUD/Resource gold\nshow UI Root/HUD/Resource wood\nshow UI Root/HUD/XP\nnpcs\n", null, delegate ()
		{
			Play.Verb("grid", delegate (string rest) { Print("grid " + ((dynamic)Play.Get("Pathfinding", "instance")).isValid); });
			Play.Verb("npcs", delegate (string rest)
			{
				dynamic ships = Play.Get("GameShip", "list"), grid = Play.Get("Pathfinding", "instance");
				int npcs = 0, open = 0;

				// The open water under each NPC ship (they sail by the chart), the ships themselves ignored
				for (int i = 0; i < ships.size; ++i)
				{
					// Ships with a player are skipped, so only NPC ships are counted.
					if (ships.buffer[i].player != null) continue;
					++npcs;
					if (grid.FindClosestPassableNode(ships.buffer[i].position, float.MinValue, float.MaxValue, false, false, true) != null) ++open;
				}
				Print("npcs " + npcs + " open " + open);
			});
		});
		Assert.Contains("\nTerrain (", screen);
		Assert.Contains("grid True", screen);
		Match npcs = Regex.Match(screen, "npcs ([1-9]\\d*) open (\\d+)");
		Assert.True(npcs.Success);
		// The regex needs at least one NPC, and every NPC must have found open water.
		Assert.Equal(npcs.Groups[1].Value, npcs.Groups[2].Value);
		Assert.NotEmpty(Docks(screen));
		Assert.NotNull(TownAt(screen, At(screen, "Alice/HUD/Name")));
		Assert.Contains("UI Root/HUD/Player Name (0, 0, 0) \"Alice\"", screen);
		Assert.Contains("UI Root/HUD/Resource gold (0, 0, 0) \"(G) 100\"", screen);
		Assert.Contains("UI Root/HUD/Resource wood (0, 0, 0) \"(W) 50\"", screen);
		Assert.Contains("UI Root/HUD/XP (0, 0, 0) \"(XP) 0 / 50\"", screen);

		screen = Play.Run(Play.Zone + "wait 6\nclick UI Root/HUD/Instance\nclick UI Root/Instance Dialog/Type\n" +
			"click UI Root/Instance Dialog/Type/Combat\nclick UI Root/Instance Dialog/Create\nwait 12\nshow Game Root\nshow Alice/HUD/Name\nlamp\n", null, delegate ()
		{
			// The lighthouse's light at half its brightness, day and night: it flickers around half of its intensity (1)
			Play.Verb("lamp", delegate (string rest)
			{
				dynamic lamp = ((dynamic)Play.Call("UnityEngine.Engine", "Find", "Game Root/Lighthouse/Light")).GetComponent("GameLightSource");
				// With onlyNightTime off the light shines by day too, and the two seconds of
				// waiting let the intensity settle.
				lamp.alpha = 0.5f;
				lamp.onlyNightTime = false;
				Play.Call("UnityEngine.Engine", "Execute", "wait 2");
				Print("lamp " + ((float)lamp.light.intensity).ToString(CultureInfo.InvariantCulture));
			});
		});
		Assert.Matches(@"\nGame Root/Guard Tower S\d \(", screen);
		Assert.Contains("\nGame Root/Lighthouse (", screen);
		Assert.Contains("\nGame Root/Lighthouse/Light (", screen);
		Assert.True(Docks(screen).Count >= 2);
		Assert.NotNull(TownAt(screen, At(screen, "Alice/HUD/Name")));
		// The range is wide because the light flickers around half of its intensity.
		Assert.InRange(F(Regex.Match(screen, @"lamp (\S+)").Groups[1].Value), 0.3f, 0.7f);
	}

	/// <summary>
	/// J12: W sails off the dock (the town says farewell), Space and S stop and back the ship into the dock (docked again),
	/// the speed follows the wind's strength, Space brakes to a stop, D turns the stopped ship only while held; another run
	/// sails from Redhaven past the zone's east edge, whose neighbour is blocked (she stays), then past its north edge into
	/// the neighbouring zone.
	/// </summary>

	[Fact]
	public void SailingSteersBrakesFollowsTheWindDocksAndCrossesTheEdge ()
	{
		string screen = Play.Run(Play.Zone + "wait 6\ndocked\nhold W 4\ndocked\nhold Space 2\nhold S 10\ndocked\n" +
			"hold W 6\nshow UI Root/HUD/Speed\nwind 0\nwait 4\nshow UI Root/HUD/Speed\nwind 1\nwait 4\nshow UI Root/HUD/Speed\n" +
			"hold Space 4\nshow UI Root/HUD/Speed\nshow Alice/Cannons\nhold D 1\nwait 2\nshow Alice/Cannons\nwait 3\nshow Alice/Cannons\n", null, delegate ()
		{
			Play.Verb("docked", delegate (string rest)
			{
				dynamic town = Play.Get("MyPlayer", "dockedTown");
				Print("docked at " + (town == null ? "none" : (string)town.name));
			});
			Play.Verb("wind", delegate (string rest)
			{
				dynamic wind = ((dynamic)Play.Call("UnityEngine.Engine", "Find", "Wind")).GetComponent("GameWind");
				wind.strength = F(rest);
				// With no variance, the wind stays at exactly the strength set.
				wind.strengthVariance = 0f;
			});
		});

		// Docked at the start, not once sailing, and again after backing in
		MatchCollection docked = Regex.Matches(screen, "docked at (.+)");
		// The three captures match the three "docked" commands in the script.
		Assert.NotEqual("none", docked[0].Groups[1].Value);
		Assert.Equal("none", docked[1].Groups[1].Value);
		Assert.Equal(docked[0].Groups[1].Value, docked[2].Groups[1].Value);
		Assert.Contains("Town Farewell", screen);

		// Slower in no wind and faster in a strong one, stopped by the brake
		int[] speed = Shown(screen, "UI Root/HUD/Speed");
		// The four values come from the shows after W, with wind 0, with wind 1, and after Space,
		// in that order.
		Assert.True(speed[0] > 0);
		Assert.True(speed[1] < speed[0]);
		Assert.True(speed[2] > speed[1]);
		Assert.Equal(0, speed[3]);

		// The first cannon turns around the ship with D, and stays where it is once the turn has died out
		float[] c0 = At(screen, "Alice/Cannons/Cannon", 0), c1 = At(screen, "Alice/Cannons/Cannon", 6), c2 = At(screen, "Alice/Cannons/Cannon", 12);
		// The summed x and z change must be over 0.3 to count as turned, and under 0.1 on the next
		// line to count as still.
		Assert.True(Math.Abs(c1[0] - c0[0]) + Math.Abs(c1[1] - c0[1]) > 0.3f);
		Assert.True(Math.Abs(c2[0] - c1[0]) + Math.Abs(c2[1] - c1[1]) < 0.1f);

		// Past a blocked zone's edge: still in her zone; past the next edge: another zone, entered at its opposite edge
		string data = Play.NewData();
		Directory.CreateDirectory(Path.Combine(data, "Players"));
		// This file puts Alice in zone 3 at Redhaven, so the run starts next to the blocked east
		// edge.
		File.WriteAllText(Path.Combine(data, "Players", "Alice.player"), "Version = 2612110\n\tWorlds\n\t\t199432973\n\t\t\tzone = 3\n\t\t\tfaction = 1\n\t\t\ttown = \"Redhaven\"\n");
		screen = Play.Run(Play.Zone.Replace("Zone 12", "Zone 3") + "wait 6\nzone\nsteer 140 118\nzone\nsteer 125 140\nwait 3\nzone\nshow Alice/HUD/Name\n", data, delegate ()
		{
			Play.Verb("zone", delegate (string rest) { Print("zone " + Play.Get("GameZone", "id")); });
		});
		MatchCollection zone = Regex.Matches(screen, @"zone (\d+)");
		Assert.Equal("3", zone[0].Groups[1].Value);
		Assert.Equal("3", zone[1].Groups[1].Value);		// the zone to the east (4) is blocked
		Assert.Equal("12", zone[2].Groups[1].Value);
		// An absolute z over 100 places her near the new zone's edge rather than its middle.
		Assert.True(Math.Abs(At(screen, "Alice/HUD/Name")[1]) > 100f);
	}

	/// <summary>
	/// J17: the freshly placed ship is invulnerable ("/die" does nothing); later "/die" sinks it: its two shipments are lost
	/// and float where it sank, the ship is gone, and after the respawn delay it comes back at a town's dock, briefly
	/// invulnerable again.
	/// </summary>

	[Fact]
	public void ASunkShipDropsItsCargoAndRespawnsAtATownBrieflyInvulnerable ()
	{
		string data = Play.NewData();
		Directory.CreateDirectory(Path.Combine(data, "Players"));
		string cargo = "";
		// This builds Cargo0 and Cargo1, named "Shipment 0" and "Shipment 1", under Equipment.
		for (int i = 0; i < 2; ++i) cargo += "\t\tCargo" + i + " = PlayerItem\n\t\t\tname = \"Shipment " + i + "\"\n\t\t\ttype = \"Shipment\"\n";
		File.WriteAllText(Path.Combine(data, "Players", "Alice.player"), "Version = 1\n\tship = \"Ship0\"\n\tUnlocks\n\t\tShip0 = true\n" +
			"\tEquipment\n" + cargo);
		const string die = "click UI Root/HUD/Chat/Input\ntype /die\n";

		// Bob's joining keeps the chat box shown (with one player the game hides it)
		string zone = Play.Zone.Replace("click UI Root/World Options/Accept", "join Bob\nclick UI Root/World Options/Accept");
		// The "--" printed by mark splits the screen into three parts. parts[0] holds the first
		// /die, parts[1] the second /die through the respawn, and parts[2] the rest, including a
		// third /die.
		string[] parts = Play.Run(zone + die + "wait 12\nmark\n" + die + "wait 9\nshow Dynamic Root\nshow UI Root/Status Bar/Info\n" +
			"wait 4\nshow Alice\nwait 6\nmark\nshow Alice/HUD/Name\nshow Game Root\n" + die + "wait 12\n", data, delegate ()
		{
			Play.Verb("mark", delegate (string rest) { Print("--"); });
		}).Split("--\n");

		Assert.DoesNotContain("HUD Alice: * -", parts[0]);
		Assert.Contains("HUD Alice: * -", parts[1]);
		// There is one floating loot per lost shipment.
		Assert.Equal(2, Regex.Matches(parts[1], @"Dynamic Root/Floating Loot \(").Count);
		Assert.Contains("\"Lost Shipment 1\"", parts[1]);
		Assert.Contains("show: 'Alice' not found", parts[1]);
		Assert.Contains("HUD Alice: +BuffInvulnerable", parts[1]);
		Assert.NotNull(TownAt(parts[2], At(parts[2], "Alice/HUD/Name")));
		Assert.DoesNotContain("HUD Alice: * -", parts[2]);
		Assert.Contains("HUD Alice: -BuffInvulnerable", parts[2]);
	}

	/// <summary>
	/// J34: three minutes in a zone with the HUD in use print no error (nor does a summary row updated in the menu, where
	/// there is no summary screen): the loading screen shows a tip and then hides, the status bar names the discovered
	/// town, the stats tooltip shows the hull, the speed follows the ship, and the sun, the music, the cloud and the flocks
	/// move on; the camera rides above the ship, so the cloud shows and wraps around the view (within 60 of the point
	/// looked at). The fog of war, turned off and on again, shades again; an object kept where the camera looks (with no
	/// root object) follows that point; a second dynamic root takes the first one's place.
	/// </summary>

	[Fact]
	public void TheWorldAndHudRunForMinutesWithoutErrors ()
	{
		// Play.Zone is cut just before its final "wait 3", which assumes it ends with exactly that
		// text. This lets the first loading-screen show land while the screen is still up.
		string zone = Play.Zone.Substring(0, Play.Zone.Length - "wait 3\n".Length);
		// "row" runs before the zone script, while the game is still in the menu.
		string screen = Play.Run("row\n" + zone + "wait 1\nshow UI Root/Loading Screen\nwait 3\nshow UI Root/Loading Screen\nworld\nlook\n" +
			"show UI Root/Status Bar/Info\nshow UI Root/HUD/Pro Tip/Label\nhover UI Root/HUD/Stats/Names\nshow UI Root/Tooltip/Window/Title\n" +
			"show Cloud\nshow Bird Flock\nshow Fish Flock\nshow UI Root/HUD/Speed\nhold W 5\nshow UI Root/HUD/Speed\nhold D 2\n" +
			"hold Space 4\nwait 160\nworld\nshow Cloud\nshow Bird Flock\nshow Fish Flock\nshow UI Root/HUD/Speed\nshow Camera Target\nshow Look\nroot\n", null, delegate ()
		{
			Play.Verb("world", delegate (string rest)
			{
				dynamic music = ((dynamic)Play.Call("UnityEngine.Engine", "Find", "Music")).GetComponent("AudioSource").clip;
				dynamic cloud = ((dynamic)Play.Call("UnityEngine.Engine", "Find", "Cloud/Upper")).GetComponent("MeshRenderer").material.color;
				Print("world sun " + Play.Get("GameSun", "time") + " fog " + Play.Get("GameFOW", "isActive") + " cloud " + cloud.a + " music " + (music == null ? "none" : (string)music.name));
				Print("fog shading " + ((dynamic)Play.Call("UnityEngine.Engine", "Find", "Fog of War")).GetComponent("GameFOW").enabled);
			});

			// An object kept where the camera looks, with no root object to show or hide; the fog of war turned off and on again
			Play.Verb("look", delegate (string rest)
			{
				// The game's assembly is reached through the fog-of-war component's type.
				System.Reflection.Assembly game = ((object)((dynamic)Play.Call("UnityEngine.Engine", "Find", "Fog of War")).GetComponent("GameFOW")).GetType().Assembly;
				((dynamic)Activator.CreateInstance(((object)Play.Call("UnityEngine.Engine", "Find", "Cloud")).GetType(), "Look")).AddComponent(game.GetType("FollowCameraLookAt"));
				game.GetType("GameConfig").GetField("useFogOfWar").SetValue(null, false);
				Play.Call("GameFOW", "Refresh");
				// The flag is restored and refreshed again, so the rest of the run has fog of war
				// on.
				game.GetType("GameConfig").GetField("useFogOfWar").SetValue(null, true);
				Play.Call("GameFOW", "Refresh");
			});

			// A second dynamic root awakens: the first one goes (its objects move to the new one)
			Play.Verb("root", delegate (string rest)
			{
				dynamic first = Play.Get("Drararix.DynamicRoot", "instance");
				((dynamic)Activator.CreateInstance(((object)first.gameObject).GetType(), "Dynamic Root")).AddComponent(((object)first).GetType());
				// The short wait gives the first root time to go before it is checked.
				Play.Call("UnityEngine.Engine", "Execute", "wait 0.1");
				Print("first root gone " + (first == null));
			});
			Play.Verb("row", delegate (string rest)
			{
				// A player's summary row, updated in the menu, where there is no summary screen
				Type game = Play.Get("GamePlayer", "list").GetType().GetGenericArguments()[0];
				game.Assembly.GetType("UISummaryScreen").GetMethod("UpdateRow").Invoke(null, new object[] { null });
				Print("row updated");
			});
		});

		foreach (string line in screen.Split('\n'))
		{
			// Error lines are tolerated only when they mention Steam.
			Assert.False(line.StartsWith("Error:") && !line.Contains("Steam"), line);
			Assert.DoesNotContain("Exception", line);
		}

		Assert.Contains("row updated", screen);
		Assert.Matches("Loading Screen/Background/Label \\(0, 0, 0\\) \"[^\"]+\"", screen);
		// Only the first show finds the label, so the loading screen was hidden by the second.
		Assert.Single(Regex.Matches(screen, "Loading Screen/Background/Label"));
		Assert.Matches("Status Bar/Info \\(0, 0, 0\\) \"Discovered .+\"", screen);
		Assert.Contains("Tooltip/Window/Title (0, 0, 0) \"Hull\"", screen);
		int[] speed = Shown(screen, "UI Root/HUD/Speed");
		Assert.Equal(0, speed[0]);
		Assert.True(speed[1] > 0);
		Assert.Equal(0, speed[2]);

		// Both world prints need the fog active and the cloud at full alpha.
		MatchCollection world = Regex.Matches(screen, @"world sun ([\d.]+) fog True cloud 1 music (.+)");
		Assert.Equal(2, world.Count);
		// The sun time must have moved during the long wait.
		Assert.NotEqual(world[0].Groups[1].Value, world[1].Groups[1].Value);
		Assert.StartsWith("Normal", world[1].Groups[2].Value);
		foreach (string moving in new string[] { "Cloud", "Bird Flock/Flock Child(Clone)", "Fish Flock/Flock Child(Clone)" })
			Assert.NotEqual(At(screen, moving, 0), At(screen, moving, Regex.Matches(screen, "\n" + Regex.Escape(moving) + " \\(").Count / 2));
		float[] cloudAt = At(screen, "Cloud"), view = At(screen, "Camera Target");
		Assert.InRange(cloudAt[0] - view[0], -60f, 60f);
		Assert.InRange(cloudAt[1] - view[1], -60f, 60f);

		// The fog of war shades again once turned back on, the object follows the point looked at, the first root went
		Assert.Equal(2, Regex.Matches(screen, "fog shading True").Count);
		float[] look = At(screen, "Look");
		Assert.InRange(look[0] - view[0], -2f, 2f);
		Assert.InRange(look[1] - view[1], -2f, 2f);
		Assert.Contains("first root gone True", screen);
	}
}
