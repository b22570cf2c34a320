using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>
/// J16: building guard towers, siege towers and lighthouses, and founding a colony, driven as a player would drive them.
/// </summary>

public class BuildTests
{
	/// <summary>
	/// A saved player (text form of Players/NAME.player): Alice of the first faction in her home zone (3), at Amberharbor,
	/// in a ship with five cargo slots holding the construction supplies (tower and lighthouse; the advanced ones: siege
	/// tower), the one-off guard tower and lighthouse kits and the colonists (Build Town), with the keys of their skills.
	/// </summary>

	static readonly string Alice = "Version = 2612110\n\tship = \"Ship6\"\n\tUnlocks\n\t\tShip6 = true\n\tWorlds\n\t\t199432973\n\t\t\tzone = 3\n" +
		"\t\t\tfaction = 1\n\t\t\ttown = \"Amberharbor\"\n\tResources\n\t\tgold = ObsInt(1000)\n\t\twood = ObsInt(500)\n\t\tstone = ObsInt(500)\n" +
		"\t\tpowder = ObsInt(500)\n\t\txp = ObsInt(600000)\n\tKeybindings\n\t\tSkillBuildTower = \"T\"\n\t\tSkillBuildSiege = \"Y\"\n" +
		"\t\tSkillBuildLighthouse = \"L\"\n\t\tSkillBuildOneTower = \"U\"\n\t\tSkillBuildOneLighthouse = \"I\"\n\t\tSkillBuildTown = \"H\"\n" +
		"\tEquipment\n" + Cargo(0, "Construction Supplies", "SkillBuildTower", "SkillBuildLighthouse") +
		Cargo(1, "Advanced Construction Supplies", "SkillBuildSiege", "SkillBuildLighthouse") + Cargo(2, "Guard Tower Item", "SkillBuildOneTower") +
		Cargo(3, "Lighthouse Item", "SkillBuildOneLighthouse") + Cargo(4, "Colonists", "SkillBuildTown");

	/// <summary>
	/// A cargo item in the slot, attaching the skills.
	/// </summary>

	static string Cargo (int slot, string name, params string[] skills)
	{
		return "\t\tCargo" + slot + " = PlayerItem\n\t\t\tname = \"" + name + "\"\n\t\t\ttype = \"Cargo\"\n\t\t\ticon = \"Item - Crates\"\n" +
			"\t\t\tquality = 10\n\t\t\tAttach = string[](\"" + string.Join("\", \"", skills) + "\")\n";
	}

	/// <summary>
	/// Prints the zone's towns and buildings: "building NAME faction F at X Z" (and "town ...").
	/// </summary>

	static void Buildings (string rest)
	{
		TextWriter screen = (TextWriter)Play.Get("UnityEngine.Engine", "output");

		foreach (string kind in new string[] { "GameBuilding", "GameTown" })
		{
			dynamic list = Play.Get(kind, "list");

			for (int i = 0; i < list.size; ++i)
			{
				dynamic b = list.buffer[i];
				screen.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0} {1} faction {2} at {3:0} {4:0}",
					kind == "GameTown" ? "town" : "building", b.name, b.factionID, b.position.x, b.position.z));
			}
		}
	}

	/// <summary>
	/// Prints how near the free spots for a town come to a building: "spots N nearest D".
	/// </summary>

	static void Spots (string rest)
	{
		dynamic spots = ((dynamic)Play.Get("ProceduralTowns", "instance")).spots, list = Play.Get("GameBuilding", "list");
		double nearest = double.MaxValue;

		for (int i = 0; i < spots.size; ++i)
		{
			for (int b = 0; b < list.size; ++b)
			{
				dynamic d = spots.buffer[i].pos - list.buffer[b].position;
				nearest = Math.Min(nearest, Math.Sqrt((float)d.x * (float)d.x + (float)d.z * (float)d.z));
			}
		}
		((TextWriter)Play.Get("UnityEngine.Engine", "output")).WriteLine(string.Format(CultureInfo.InvariantCulture, "spots {0} nearest {1:0.0}", spots.size, nearest));
	}

	/// <summary>
	/// J16: from Amberharbor Alice builds, each at a free spot of land within reach of her ship: with the one-off kit a
	/// guard tower south of the town (the kit is used up); sailing round the big island, a siege tower, after a first spot
	/// on a slope was refused (the ground all round a building must be flat enough); a lighthouse, after a
	/// guard tower's spot within 20 of the siege tower was refused; the guard tower further on; a lighthouse from its
	/// one-off kit. Build Town finds the free spots for a town (none within 6 of a building); at the unclaimed one it marks
	/// the spot, the create-town window shows the survey, and the name she types founds her colony there. A spot beyond
	/// the zone's bounds is refused. A building whose material has the third building shader rises with the third
	/// construction shader.
	/// </summary>

	[Fact]
	public void BuildTowersLighthousesAndAColony ()
	{
		string data = Play.NewData();
		Directory.CreateDirectory(Path.Combine(data, "Players"));
		File.WriteAllText(Path.Combine(data, "Players", "Alice.player"), Alice);
		string screen = Play.Run(Play.Zone.Replace("Zone 12", "Zone 3") +
			"steer -38 4 -36 -4 -31 -8 -25 -14\nkey U\nclick-at -22 -8\nsteer -22 -18\nsteer -30 -20\nsteer -40 -6\nsteer -41 16\n" +
			"steer -40.5 20.5\nkey Y\nclick-at -43 23\nclick-at -45 21\nwait 1\nkey T\nclick-at -40 24\nkey Escape\nwait 1\nkey L\nclick-at -40 24\n" +
			"steer -52 8 -62 5 -72 5\nkey T\nclick-at -72 10\nsteer -80 2 -86 11\nkey I\nclick-at -83 16\n" +
			"steer -92 8 -104 16 -102 22\nsteer -102 27\nkey H\nwait 0.5\nspots\nclick Game Root/Ground Target(Clone)\nshow UI Root/Windows/Create Town/Survey\n" +
			"click UI Root/Windows/Create Town/Town Name\ntype Newport\nwait 1\n" +
			"steer -124 27\nkey T\nclick-at -130 27\nbuildings\nshow UI Root/HUD/Skill Panel\nrise\n", data, delegate ()
		{
			Play.Verb("buildings", Buildings);
			Play.Verb("spots", Spots);
			Play.Verb("rise", delegate (string rest)
			{
				object root = Play.Call("UnityEngine.Engine", "Find", "Game Root");
				dynamic go = Activator.CreateInstance(root.GetType(), "Hall");
				go.AddComponent(root.GetType().Assembly.GetType("UnityEngine.MeshRenderer"));
				go.renderer.sharedMaterial = (dynamic)Activator.CreateInstance(root.GetType().Assembly.GetType("UnityEngine.Material"), "Windward/Diffuse Bump AO2");
				Play.Call("TweenBuildingHeight", "Begin", go, 1f, 0f, 1f);
				((TextWriter)Play.Get("UnityEngine.Engine", "output")).WriteLine("rising with " + go.renderer.sharedMaterial.shader.name);
			});
		});

		foreach (string b in new string[] { "Guard Tower S1 faction 1 at -22 -8", "Guard Tower S1 faction 1 at -45 21",
			"Lighthouse faction 1 at -40 24", "Guard Tower S1 faction 1 at -72 10", "Lighthouse faction 1 at -83 16" })
			Assert.Contains("building " + b + "\n", screen);
		Assert.Equal(5, Regex.Matches(screen, "building ").Count);		// nothing at the refused spots
		Assert.Equal(3, Regex.Matches(screen, @"HUD Alice: -40 \(W\)  -10 \(S\)  -10 \(P\)").Count);
		Assert.Equal(2, Regex.Matches(screen, @"HUD Alice: -20 \(W\)  -20 \(S\)").Count);
		Assert.InRange(screen.IndexOf("HUD Alice: Too close 2"), 0, screen.LastIndexOf("HUD Alice: -40 (W)"));		// then built further off
		Assert.Matches("Create Town/Survey .*\"(.*\n)*?A town here can grow to size \\d+\"", screen);
		Assert.Matches("town Newport faction 1 at -96 2[68]\n", screen);
		Assert.InRange(screen.IndexOf("HUD Alice: Too steep"), 0, screen.IndexOf("HUD Alice: Too close 2"));
		Assert.True(double.Parse(Regex.Match(screen, "spots [1-9]\\d* nearest ([\\d.]+)").Groups[1].Value, CultureInfo.InvariantCulture) >= 6.0);		// none next to a building
		Assert.Single(Regex.Matches(screen, "HUD Alice: Invalid location"));
		Assert.True(screen.LastIndexOf("HUD Alice: Invalid location") > screen.LastIndexOf("HUD Alice: -20 (W)"));
		Assert.Contains("Skill Bar/SkillBuildTower ", screen);
		Assert.DoesNotContain("SkillBuildOneTower", screen.Substring(screen.LastIndexOf("building ")));	// the kits are used up
		Assert.DoesNotContain("SkillBuildOneLighthouse", screen.Substring(screen.LastIndexOf("building ")));
		Assert.Contains("rising with Windward/Under Construction Bump AO2\n", screen);
	}
}
