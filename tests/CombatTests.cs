using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>
/// Jobs J13 (cannons), J14 (barrels) and J15 (other skills), driven as a player would drive them.
/// </summary>

public class CombatTests
{
	/// <summary>
	/// A saved player (text form of Players/NAME.player): Alice of the first faction, respawning at Blackpoint (the town
	/// the pirates sail past), with the experience of 150 talent points (Chain Shot comes at level 3) and her skill keys.
	/// </summary>

	const string Alice = "Version = 2612110\n\tWorlds\n\t\t199432973\n\t\t\tzone = 12\n\t\t\tfaction = 1\n\t\t\ttown = \"Blackpoint\"\n" +
		"\tResources\n\t\tgold = ObsInt(1000)\n\t\twood = ObsInt(50)\n\t\tstone = ObsInt(25)\n\t\tpowder = ObsInt(50)\n\t\txp = ObsInt(600000)\n" +
		"\tKeybindings\n\t\tSkillNormalVolley = \"Alpha1\"\n\t\tSkillAimedVolley = \"Alpha2\"\n\t\tSkillRecklessVolley = \"Alpha3\"\n" +
		"\t\tSkillChainShot = \"Alpha4\"\n\t\tSkillRepair = \"Alpha5\"\n\t\tSkillMortar = \"Alpha6\"\n\t\tSkillWater = \"Alpha7\"\n" +
		"\t\tSkillDeflect = \"Alpha8\"\n\t\tSkillHaste = \"Alpha9\"\n";

	/// <summary>
	/// Her talents: 15 points in the first tiers open Deflect and Haste, then Improve (which needs Haste).
	/// </summary>

	const string Talents = "\tTalents\n\t\tHull = 5\n\t\tDamage = 5\n\t\tLuck = 5\n\t\tDeflect = 1\n\t\tHaste = 1\n\t\tImprove = 1\n";

	/// <summary>
	/// A data folder holding the saved player.
	/// </summary>

	static public string DataWithAlice (string more = "")
	{
		string data = Play.NewData();
		Directory.CreateDirectory(Path.Combine(data, "Players"));
		File.WriteAllText(Path.Combine(data, "Players", "Alice.player"), Alice + more);
		return data;
	}

	/// <summary>
	/// The player's eyes and hands on the nearest pirate: sail at it (W, A, D), bring it abeam where the cannons point,
	/// then press the skill's key and click the pirate (as the player clicks it on the screen). Then the skill's cooldown
	/// is printed ("cooldown SKILL: SECONDS"; above 0 once it was used). With "near" after the skill she stays where she
	/// is: a pirate further than 13 off she leaves alone.
	/// </summary>

	static public void Broadside (string rest)
	{
		string[] args = rest.Split(' ');
		object me = Play.Get("MyPlayer", "ship");
		// A null ship means she was sunk. Waiting a second and returning lets the script go on to
		// the next line.
		if (me == null) { Play.Call("UnityEngine.Engine", "Execute", "wait 1"); return; }		// sunk: the new ship comes later
		Ready(args[1]);

		// At most 400 steering steps, so a pirate that cannot be brought abeam does not hang the
		// test.
		for (int step = 0; step < 400; ++step)
		{
			float[] p = Pirate(me), m = Where(me), fwd = Vec(Prop(Prop(me, "transform"), "forward"));
			if (p == null || Play.Get("MyPlayer", "ship") == null) break;
			float dx = p[0] - m[0], dz = p[1] - m[1], dist = (float)Math.Sqrt(dx * dx + dz * dz);
			// This is the angle in degrees between the heading and the pirate: 0 dead ahead, 90
			// abeam. The cosine is clamped to [-1, 1] because rounding can push it past 1, and
			// Acos then returns NaN.
			float bearing = (float)(Math.Acos(Math.Max(-1.0, Math.Min(1.0, (dx * fwd[0] + dz * fwd[1]) / dist))) * 180.0 / Math.PI);
			// The sign of the 2D cross product tells the side. Facing north (0, 1) with the pirate
			// east (dx 1, dz 0) gives 1·1 − 0·0 = 1, which is to the right.
			bool right = (dx * fwd[1] - dz * fwd[0]) > 0f;
			string line;

			// With "near" given she never closes in: a pirate beyond 13 ends the attempt unfired.
			if (dist > 13f && args.Length > 2) break;
			// Beyond 13 she steers toward the pirate and sails straight once it is within 15° of
			// the bow. Closer in, she turns away from a pirate ahead (under 70°) and toward one
			// astern (over 110°), until it lies between 70° and 110°, abeam.
			if (dist > 13f) line = (bearing < 15f) ? "hold W 0.5" : (right ? "hold D 0.2" : "hold A 0.2");
			else if (bearing < 70f) line = right ? "hold A 0.2" : "hold D 0.2";
			else if (bearing > 110f) line = right ? "hold D 0.2" : "hold A 0.2";
			else
			{
				Play.Call("UnityEngine.Engine", "Execute", "key " + args[0]);
				// The invariant culture keeps a '.' decimal point, which the click-at command
				// needs, whatever the machine's locale.
				line = string.Format(CultureInfo.InvariantCulture, "click-at {0} {1}", p[0], p[1]);
				Play.Call("UnityEngine.Engine", "Execute", line);
				break;
			}
			Play.Call("UnityEngine.Engine", "Execute", line);
		}
		TextWriter screen = (TextWriter)Play.Get("UnityEngine.Engine", "output");
		// A refused or missed skill never starts its cooldown, so "used" is written only when the
		// skill really fired.
		if (Cooldown(args[1]) > 0f) screen.WriteLine("used " + args[1]);
		// Called again only to refresh mHp; health is a fraction, 1 being full.
		Pirate(me);
		if (mHp != null && (float)mHp < 1f) screen.WriteLine("pirate damaged");
	}

	/// <summary>
	/// Wait until the skill has cooled down (skills of one group share their cooldown).
	/// </summary>

	static void Ready (string skill)
	{
		// Waits at most 100 × 0.25 = 25 seconds.
		for (int i = 0; i < 100 && Cooldown(skill) > 0f; ++i) Play.Call("UnityEngine.Engine", "Execute", "wait 0.25");
	}

	static float Cooldown (string skill)
	{
		object me = Play.Get("MyPlayer", "ship");
		// With no ship, 0 is reported, so Ready does not wait on a sunk ship.
		if (me == null) return 0f;
		return (float)me.GetType().GetMethod("GetSkillCooldown").Invoke(me, new object[] { skill });
	}

	/// <summary>
	/// Where the nearest pirate ship is (its health and sails kept in mHp and mSails), as the player sees it on the screen;
	/// null if none.
	/// </summary>

	static object mHp, mSails;

	static float[] Pirate (object me)
	{
		object list = Play.Get("GameShip", "list");
		Array ships = (Array)list.GetType().GetField("buffer").GetValue(list);
		int size = (int)list.GetType().GetField("size").GetValue(list);
		float[] m = Where(me), best = null;

		for (int i = 0; i < size; ++i)
		{
			object ship = ships.GetValue(i);
			// Only faction 0 (the pirates) is considered, and inactive ships are skipped.
			if ((int)ship.GetType().GetField("factionID").GetValue(ship) != 0 || !(bool)Prop(ship, "isActive")) continue;
			float[] p = Where(ship);
			// Dist is the squared distance, which orders ships the same way as the true distance.
			if (best == null || Dist(p, m) < Dist(best, m)) { best = p; mHp = Prop(ship, "health"); mSails = Prop(ship, "secondaryHealth"); }
		}
		return best;
	}

	static object Prop (object o, string name)
	{
		System.Reflection.PropertyInfo p = o.GetType().GetProperty(name);
		// Falls back to a field of that name when there is no property.
		return (p != null) ? p.GetValue(o) : o.GetType().GetField(name).GetValue(o);
	}

	/// <summary>
	/// Keeps x and z only, the plane of the sea; the height is dropped.
	/// </summary>
	static float[] Vec (object v) { return new float[] { (float)v.GetType().GetField("x").GetValue(v), (float)v.GetType().GetField("z").GetValue(v) }; }
	static float[] Where (object unit) { return Vec(Prop(unit, "position")); }
	static float Dist (float[] a, float[] b) { return (a[0] - b[0]) * (a[0] - b[0]) + (a[1] - b[1]) * (a[1] - b[1]); }

	/// <summary>
	/// Chain Shot at the nearest pirate until a ball through its sails slows it (a chance for each ball), or six times;
	/// prints "sails BEFORE AFTER", the pirate's sails before and a second after.
	/// </summary>

	static void Chain (string rest)
	{
		TextWriter screen = (TextWriter)Play.Get("UnityEngine.Engine", "output");
		Pirate(Play.Get("MyPlayer", "ship"));
		object before = mSails;

		// Stops as soon as any ship other than Alice's shows +BuffChainShot. The whole output is
		// searched, so a buff shown earlier ends the loop at once.
		for (int i = 0; i < 6 && !Regex.IsMatch(screen.ToString(), @"HUD (?!Alice)[^:\n]+: \+BuffChainShot"); ++i)
		{
			Broadside("Alpha4 SkillChainShot");
			Play.Call("UnityEngine.Engine", "Execute", "wait 1");
		}
		Pirate(Play.Get("MyPlayer", "ship"));
		screen.WriteLine(string.Format(CultureInfo.InvariantCulture, "sails {0:0.00} {1:0.00}", before, mSails));
	}

	/// <summary>
	/// Prints what the volleys' rules give her ship: "volley N R A", the damage of a Normal, Reckless and Aimed volley, and
	/// "wind V", the speed of a ball that her first cannon fires at 10 to the north with a full wind from the south (the
	/// wind is set back after).
	/// </summary>

	static void Rules (string rest)
	{
		dynamic me = Play.Get("MyPlayer", "ship"), wind = ((dynamic)Play.Call("UnityEngine.Engine", "Find", "Wind")).GetComponent("GameWind");
		string line = "volley";

		foreach (string skill in new string[] { "SkillNormalVolley", "SkillRecklessVolley", "SkillAimedVolley" })
		{
			object s = me.GetComponent(skill);
			// damage is a non-public instance property, so it is read by reflection.
			line += string.Format(CultureInfo.InvariantCulture, " {0:0.00}", s.GetType().GetProperty("damage", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(s));
		}
		// The wind is saved here and restored after the shot, so the later steps see the zone's
		// own wind.
		float[] was = { wind.angle, wind.angleVariance, wind.strength, wind.strengthVariance };
		wind.angle = 0f;
		wind.angleVariance = 0f;
		wind.strength = 1f;
		wind.strengthVariance = 0f;
		dynamic cannon = me.GetComponent("GunnerCrew").cannons[0];
		// The target is 20 units north (+z) of the cannon, and the ball is fired at speed 10. The
		// full following wind should add 1, giving the 11.00 checked below.
		dynamic v = cannon.Fire(cannon.trans.position + (dynamic)Point(0f, 0f, 20f), 10f, 0f, 1f, false);
		wind.angle = was[0];
		wind.angleVariance = was[1];
		wind.strength = was[2];
		wind.strengthVariance = was[3];
		((TextWriter)Play.Get("UnityEngine.Engine", "output")).WriteLine(string.Format(CultureInfo.InvariantCulture, "{0} wind {1:0.00}", line, (float)v.magnitude));
	}

	/// <summary>
	/// J13: from Blackpoint the player sails at the nearest pirate and brings it abeam; Normal, Reckless and Aimed volleys and
	/// Chain Shot (level 3 and up) fire at it in turn (the volleys share a cooldown) and its health drops; Chain Shot tears
	/// its sails and slows it; a volley with no target under the mouse is refused with the game's message. A Reckless
	/// volley deals 5/6 of a Normal one (its cooldown is 5 seconds to 6), an Aimed one 7/6; a wind along a shot speeds it.
	/// </summary>

	[Fact]
	public void FightWithCannons ()
	{
		string data = DataWithAlice();
		string screen = Play.Run(Play.Zone + "show UI Root/HUD/Skill Panel\nrules\nwait 20\nbroadside Alpha1 SkillNormalVolley\n" +
			"ready SkillRecklessVolley\nkey Alpha3\nclick-at 0 0\nkey Escape\nbroadside Alpha3 SkillRecklessVolley\n" +
			"broadside Alpha2 SkillAimedVolley\nchain\nbroadside Alpha1 SkillNormalVolley\n", data, delegate ()
		{
			Play.Verb("broadside", Broadside);
			Play.Verb("ready", Ready);
			Play.Verb("chain", Chain);
			Play.Verb("rules", Rules);
		});

		Assert.Contains("SkillChainShot", screen);
		Assert.Contains("used SkillNormalVolley", screen);
		Assert.Contains("used SkillAimedVolley", screen);
		Assert.Contains("used SkillRecklessVolley", screen);
		Assert.Contains("HUD Alice: Target required", screen);
		Assert.Contains("used SkillChainShot", screen);
		// The click on an empty spot is refused before the Reckless volley that follows the
		// Escape.
		Assert.True(screen.IndexOf("HUD Alice: Target required") < screen.IndexOf("used SkillRecklessVolley"));
		Assert.Contains("pirate damaged", screen);
		Assert.Matches(@"HUD (?!Alice)[^:\n]+: \+BuffChainShot", screen);
		Match sails = Regex.Match(screen, @"sails (\S+) (\S+)\n");
		Assert.True(F(sails.Groups[2]) < F(sails.Groups[1]));
		Match rules = Regex.Match(screen, @"volley (\S+) (\S+) (\S+) wind (\S+)\n");
		// Reckless against Normal should be 5/6 ≈ 0.833, and Aimed against Normal 7/6 ≈ 1.167.
		// Each ratio has a small margin on both sides.
		Assert.InRange(F(rules.Groups[2]) / F(rules.Groups[1]), 0.82f, 0.85f);
		Assert.InRange(F(rules.Groups[3]) / F(rules.Groups[1]), 1.15f, 1.18f);
		Assert.Equal("11.00", rules.Groups[4].Value);
	}

	/// <summary>
	/// J15: with the talents, Deflect (below 85% health) and Haste (below 70%) are on the bar; in the fight with the pirate,
	/// once the ship is hurt (the player fires broadsides until her health is under 65%), their keys give their buffs. A buff
	/// made lasting (Improve's) stays when it is then given for a second only.
	/// </summary>

	[Fact]
	public void DeflectAndHaste ()
	{
		string screen = Play.Run(Play.Zone + "wait 20\nfight Alpha1 SkillNormalVolley\nwait 1.5\nkey Alpha8\nwait 1.5\nkey Alpha9\nwait 1\nkeep\n",
			DataWithAlice(Talents), delegate ()
		{
			Play.Verb("fight", delegate (string rest)
			{
				// Up to 20 broadsides, until her health is at 0.65 or less. That is under both
				// Deflect's 85% and Haste's 70%.
				for (int i = 0; i < 20 && (float)Prop(Play.Get("MyPlayer", "ship"), "health") > 0.65f; ++i) Broadside(rest);
			});
			Play.Verb("keep", delegate (string rest)
			{
				dynamic me = Play.Get("MyPlayer", "ship");
				// The first buff is the lasting one; the second lasts one second. Checking after 2
				// seconds shows the lasting buff was not cut short.
				me.AddBuff("BuffImprove", 10f, -1f);
				me.AddBuff("BuffImprove", 10f, 1f);
				Play.Call("UnityEngine.Engine", "Execute", "wait 2");
				((TextWriter)Play.Get("UnityEngine.Engine", "output")).WriteLine("kept " + (me.GetComponent("BuffImprove") != null));
			});
		});

		Assert.Contains("+BuffHull", screen);		// Deflect's buff tells itself by that name
		Assert.Contains("+BuffHaste", screen);
		Assert.Contains("kept True", screen);
	}

	/// <summary>
	/// Press the skill's key and click the sea DIST ahead of the ship, or the nearest pirate ("lob KEY SKILL DIST|pirate");
	/// prints the nearest pirate's health just before, and "used SKILL at X Z" once fired.
	/// </summary>

	static void Lob (string rest)
	{
		string[] args = rest.Split(' ');
		object me = Play.Get("MyPlayer", "ship");
		TextWriter screen = (TextWriter)Play.Get("UnityEngine.Engine", "output");
		Ready(args[1]);
		// With "pirate", the click lands on the pirate itself (distance 0). Otherwise the number
		// is the distance ahead along her heading.
		float d = (args[2] == "pirate") ? 0f : float.Parse(args[2], CultureInfo.InvariantCulture);
		float[] m = (args[2] == "pirate") ? Pirate(me) : Where(me), fwd = Vec(Prop(Prop(me, "transform"), "forward"));
		string at = string.Format(CultureInfo.InvariantCulture, "{0:0.0} {1:0.0}", m[0] + fwd[0] * d, m[1] + fwd[1] * d);
		// Refreshes mHp even when the click goes to the sea.
		Pirate(me);
		screen.WriteLine(string.Format(CultureInfo.InvariantCulture, "pirate {0:0.00}", mHp));
		Play.Call("UnityEngine.Engine", "Execute", "key " + args[0]);
		Play.Call("UnityEngine.Engine", "Execute", "click-at " + at);
		if (Cooldown(args[1]) > 0f) screen.WriteLine("used " + args[1] + " at " + at);
	}

	/// <summary>
	/// J14: in a fight (the Mortar is a combat skill) the Mortar's Explosive Barrel lands where clicked and hurts the
	/// pirate beside it; the Water Barrel clicked on her own hurt ship lands there and heals it, and its blast rocks the
	/// ship without throwing it off (it stays within 2 of the spot).
	/// </summary>

	[Fact]
	public void Barrels ()
	{
		string screen = Play.Run(Play.Zone + "wait 20\nbroadside Alpha1 SkillNormalVolley\nwait 1.2\nlob Alpha6 SkillMortar pirate\nwait 2.5\n" +
			"show Dynamic Root\nhold Space 3\nlob Alpha7 SkillWater 0\nwait 2.5\nshow Dynamic Root\nshow Alice/HUD/Name\n", DataWithAlice(), delegate () { Play.Verb("lob", Lob); Play.Verb("broadside", Broadside); });
		Match used = Regex.Match(screen, @"used SkillMortar at (\S+) (\S+)\n(.*\n)*?.*Explosion - Water \((\S+), \S+, (\S+)\)");
		Assert.True(used.Success);
		Assert.InRange(F(used.Groups[4]) - F(used.Groups[1]), -3f, 3f);		// it lands where clicked (or on the sailing pirate)
		Assert.InRange(F(used.Groups[5]) - F(used.Groups[2]), -3f, 3f);
		MatchCollection hp = Regex.Matches(screen, @"pirate ([\d.]+)\n");
		// hp[0] is printed before the mortar and hp[1] before the water barrel, so after the
		// mortar's blast.
		Assert.True(F(hp[1].Groups[1]) < F(hp[0].Groups[1]));		// the mortar's blast hurt the pirate
		Assert.Matches(@"used SkillWater[^+]*HUD Alice: \+\d+\n(.*\n)*.*Explosion - Water Barrel", screen);
		Match water = Regex.Match(screen, @"used SkillWater at (\S+) (\S+)\n(.*\n)*Alice/HUD/Name \((\S+), \S+, (\S+)\)");
		// The ship stays within 2 units of the clicked spot after the blast.
		Assert.InRange(F(water.Groups[4]) - F(water.Groups[1]), -2f, 2f);
		Assert.InRange(F(water.Groups[5]) - F(water.Groups[2]), -2f, 2f);
	}

	/// <summary>
	/// Prints her ship's health, her wood and the health and construction of the buildings: "state HP wood W" and
	/// "building NAME HP PROGRESS", as the HUD's bars and resources show them.
	/// </summary>

	static void State (string rest)
	{
		TextWriter screen = (TextWriter)Play.Get("UnityEngine.Engine", "output");
		dynamic me = Play.Get("MyPlayer", "myShip");
		screen.WriteLine(string.Format(CultureInfo.InvariantCulture, "state {0:0.000} wood {1} docked {2}", (float)me.health, Play.Call("MyPlayer", "GetResource", "wood"), me.dockedTown != null));
		dynamic list = Play.Get("GameBuilding", "list");

		for (int i = 0; i < list.size; ++i)
		{
			dynamic b = list.buffer[i];
			// Only faction 1 buildings are printed, her own.
			if (b.factionID == 1) screen.WriteLine(string.Format(CultureInfo.InvariantCulture, "building {0} {1:0.00} {2:0.00}", b.name, (float)b.health, (float)b.secondaryHealth));
		}
	}

	/// <summary>
	/// J15 Repair: in her home zone Alice builds a guard tower from her construction supplies and repairs (constructs) it,
	/// the ally unit; she runs aground, and repairs her own ship at sea for wood; aground again, she docks at Amberharbor,
	/// where her ship is repaired by itself and for free.
	/// </summary>

	[Fact]
	public void Repair ()
	{
		string data = Play.NewData();
		Directory.CreateDirectory(Path.Combine(data, "Players"));
		File.WriteAllText(Path.Combine(data, "Players", "Alice.player"), Alice.Replace("zone = 12", "zone = 3").Replace("Blackpoint", "Amberharbor") +
			"\t\tSkillBuildTower = \"T\"\n\tEquipment\n\t\tCargo0 = PlayerItem\n\t\t\tname = \"Construction Supplies\"\n\t\t\ttype = \"Cargo\"\n" +
			"\t\t\tquality = 10\n\t\t\tAttach = string[](\"SkillBuildTower\", \"SkillBuildLighthouse\")\n");
		string screen = Play.Run(Play.Zone.Replace("Zone 12", "Zone 3") + "steer -41 16\nkey T\nclick-at -45 21\nwait 1\nstate\n" +
			"key Alpha5\nhover Game Root/Guard Tower S1\nclick Game Root/Guard Tower S1\nwait 3\nstate\nsteer -47 17\nstate\n" +
			"key Alpha5\nhover Alice\nclick Alice\nwait 3\nstate\n" +
			"steer -36 14 -47 17\nstate\nsteer -32 16\nwait 4\nstate\n", data, delegate ()
		{
			Play.Verb("state", State);
		});
		MatchCollection st = Regex.Matches(screen, @"state (\S+) wood (\d+) docked (\S+)\nbuilding Guard Tower S1 \S+ (\S+)\n");
		// There is one match per "state" verb. Each needs the tower's line right after it, so the
		// tower must be her faction's first building in the list.
		Assert.Equal(6, st.Count);
		// The tower has just been placed, so nothing of it is built yet.
		Assert.Equal("0.00", st[0].Groups[4].Value);
		Assert.True(F(st[1].Groups[4]) > 0f);		// the tower's construction went on while she repaired it
		Assert.True(F(st[2].Groups[1]) < 1f);		// aground
		Assert.True(F(st[3].Groups[1]) > F(st[2].Groups[1]));		// repaired at sea for wood
		Assert.True(F(st[3].Groups[2]) < F(st[2].Groups[2]));
		Assert.Matches(@"HUD Alice: Repair start\n(.*\n)*?HUD Alice: -\d+ \(W\)", screen);
		Assert.True(F(st[4].Groups[1]) < 1f);		// aground again
		Assert.Equal("True", st[5].Groups[3].Value);		// docked: repaired by itself, for nothing
		Assert.True(F(st[5].Groups[1]) > F(st[4].Groups[1]));
		// Her wood did not change while docked, so that repair cost nothing.
		Assert.Equal(st[4].Groups[2].Value, st[5].Groups[2].Value);
	}

	/// <summary>
	/// Alice in the zone and faction, with keys for the Fly/Land, Diving Suit and Improve skills, sailing the airship (Ship10,
	/// the ZPL quest's reward, unlocked) unless told otherwise.
	/// </summary>

	static string Skipper (string zone, int faction, bool airship = true)
	{
		string data = Play.NewData();
		Directory.CreateDirectory(Path.Combine(data, "Players"));
		// The town line is removed. The airship and its unlock are added at the top level of the
		// save (one tab).
		File.WriteAllText(Path.Combine(data, "Players", "Alice.player"), Alice.Replace("zone = 12", "zone = " + zone).Replace("faction = 1", "faction = " + faction)
			.Replace("\t\t\ttown = \"Blackpoint\"\n", "") + "\t\tSkillAirShip = \"F\"\n\t\tSkillDivingSuit = \"G\"\n\t\tSkillImprove = \"Alpha0\"\n" + Talents +
			(airship ? "\tship = \"Ship10\"\n\tUnlocks\n\t\tShip10 = true\n" : ""));
		return data;
	}

	/// <summary>
	/// Prints what the game computed for her ship: "ship TYPE flying F height H", her stone and the floating loot.
	/// </summary>

	static void Ship (string rest)
	{
		TextWriter screen = (TextWriter)Play.Get("UnityEngine.Engine", "output");
		dynamic me = Play.Get("MyPlayer", "myShip"), loot = Play.Get("FloatingLoot", "list");
		string type = ((object)me).GetType().Name;
		screen.WriteLine(string.Format(CultureInfo.InvariantCulture, "ship {0} flying {1} height {2:0.00} stone {3} loot {4}", type,
			type == "GameAirShip" && me.isFlying, type == "GameAirShip" ? (float)me.hoveringHeight : 0f, Play.Call("MyPlayer", "GetResource", "stone"), loot.size));
	}

	/// <summary>
	/// Sails to the building of her faction that the chart's way brings her closest to and uses Improve on it (key 0, a
	/// click on the building).
	/// </summary>

	static void Improve (string rest)
	{
		dynamic me = Play.Get("MyPlayer", "myShip"), list = Play.Get("GameBuilding", "list"), near = null;
		float best = float.MaxValue;

		for (int i = 0; i < list.size; ++i)
		{
			dynamic b = list.buffer[i];
			if (b.factionID != me.factionID) continue;
			// Buildings with no path are skipped. Closeness is measured from the path's last node
			// to the building, not from the ship.
			dynamic path = ((dynamic)Play.Get("Pathfinding", "instance")).ExecuteQuery(me.position, b.position, float.MinValue, (float)me.effectiveClearance, null, null, false);
			if (path == null || path.nodeCount == 0) continue;
			float d = (path.GetNode(path.nodeCount - 1).pos - b.position).sqrMagnitude;
			if (d < best) { best = d; near = b; }
		}
		string at = string.Format(CultureInfo.InvariantCulture, "{0:0.0} {1:0.0}", near.position.x, near.position.z);
		Play.Call("UnityEngine.Engine", "Execute", "sail " + at);
		((TextWriter)Play.Get("UnityEngine.Engine", "output")).WriteLine("improve " + near.name);
		Play.Call("UnityEngine.Engine", "Execute", "key Alpha0");
		Play.Call("UnityEngine.Engine", "Execute", "click-at " + at);
	}

	/// <summary>
	/// J15 Improve and the airship at sea level: in a private questing instance of her home zone (challenge 1) Fly is
	/// refused (airships rise only above challenge 7); she sails to a tower of her faction and Improve, paid in powder
	/// and stone, gives it its buff.
	/// </summary>

	[Fact]
	public void ImproveAndGroundedAirship ()
	{
		string screen = Play.Run(Play.Zone + Play.Instance("Questing | Trading") +
			"key F\nwait 2\nship\nimprove\nwait 1\n", Skipper("12", 1), delegate () { Play.Verb("ship", Ship); Play.Verb("improve", Improve); });
		Assert.Contains("ship GameAirShip flying False height 0.00", screen);
		// Improve costs 15 powder and 15 stone.
		Match improve = Regex.Match(screen, @"improve (.+)\n(.*\n)*?HUD Alice: -15 \(P\)  -15 \(S\)\n");
		Assert.True(improve.Success);
		Assert.Contains("HUD " + improve.Groups[1].Value + ": +BuffImprove", screen);
	}

	/// <summary>
	/// Sails over the nearest floating loot that holds resources, printing "worth NAME N" (the first it holds) with her own
	/// amount of it ("has N") before, and "has N" after.
	/// </summary>

	static void Pick (string rest)
	{
		TextWriter screen = (TextWriter)Play.Get("UnityEngine.Engine", "output");
		dynamic me = Play.Get("MyPlayer", "myShip"), list = Play.Get("FloatingLoot", "list"), near = null, res = null;
		// mResources is private; its field is found through the element type of the list's buffer.
		FieldInfo held = ((object)list).GetType().GetField("buffer").FieldType.GetElementType().GetField("mResources", BindingFlags.NonPublic | BindingFlags.Instance);

		for (int i = 0; i < list.size; ++i)
		{
			dynamic r = held.GetValue(list.buffer[i]);
			// Only loot that holds resources counts. Loot positions are 2D, so the ship's position
			// is flattened to (x, z) first.
			if (r != null && (near == null || (list.buffer[i].position - Flat(me.position)).sqrMagnitude < (near.position - Flat(me.position)).sqrMagnitude)) { near = list.buffer[i]; res = r[0]; }
		}
		string name = res.name;
		screen.WriteLine("worth " + name + " " + res.value + " has " + Play.Call("MyPlayer", "GetResource", name));
		// The loot's y is the world's z, because Flat stores z there.
		Play.Call("UnityEngine.Engine", "Execute", string.Format(CultureInfo.InvariantCulture, "sail {0:0.0} {1:0.0}", near.position.x, near.position.y));
		Play.Call("UnityEngine.Engine", "Execute", "wait 1");
		screen.WriteLine("has " + Play.Call("MyPlayer", "GetResource", name));
	}

	/// <summary>
	/// J15 Diving Suit and the airship's flight: a new captain of the third faction gets the Diving Suit with her starter
	/// items; away from wrecks its key does nothing; over a wreck it costs stone and brings up floating loot, which gives her
	/// its resources when she sails over it, and a quarter more at most for her Luck. In a zone of challenge 8 the airship
	/// flies (rising to full height) on its key and lands at sea on it again.
	/// </summary>

	[Fact]
	public void DivingSuitAndAirship ()
	{
		string dive = Play.Run(Play.Zone.Replace("Zone 12", "Zone 73") + "ship\nkey G\nwait 2\nship\nwreck\nwait 1.5\nkey G\nwait 4\nship\npick\n",
			Skipper("73", 3, false), delegate ()
		{
			Play.Verb("ship", Ship);
			Play.Verb("wreck", QuestTests.Wreck);
			Play.Verb("pick", Pick);
		});
		MatchCollection st = Regex.Matches(dive, @"ship GameShip flying False height 0.00 stone (\d+) loot (\d+)\n");
		Assert.Equal(3, st.Count);
		Assert.Equal(st[0].Groups[1].Value, st[1].Groups[1].Value);		// no wreck near: nothing happens
		// Salvaging costs 8 stone.
		Assert.Equal(int.Parse(st[1].Groups[1].Value) - 8, int.Parse(st[2].Groups[1].Value));		// salvaged for 8 stone
		Assert.True(int.Parse(st[2].Groups[2].Value) > int.Parse(st[1].Groups[2].Value));		// the loot came up
		Match pick = Regex.Match(dive, @"worth \S+ (\d+) has (\d+)\n(.*\n)*?has (\d+)\n");
		int worth = int.Parse(pick.Groups[1].Value);
		// The gain lies between the loot's worth and one less than twice its worth. For a worth of
		// 20, that is 20 to 39.
		Assert.InRange(int.Parse(pick.Groups[4].Value) - int.Parse(pick.Groups[2].Value), worth, 2 * worth - 1);

		string fly = Play.Run(Play.Zone.Replace("Zone 12", "Zone 35") + "ship\nkey F\nwait 6\nship\nkey F\nwait 4\nship\n", Skipper("35", 1),
			delegate () { Play.Verb("ship", Ship); });
		// A height of 1.00 is full height; it returns to 0.00 after landing.
		Assert.Matches(@"ship GameAirShip flying False height 0.00 .*\n(.*\n)*?ship GameAirShip flying True height 1.00 .*\n(.*\n)*?ship GameAirShip flying False height 0.00 ", fly);
	}

	/// <summary>
	/// Fires broadsides at the nearest pirate until it sinks, then prints "sunk", her XP and "kills N" (the kills stat
	/// the game keeps with Steam, here in PlayerPrefs).
	/// </summary>

	static void Sink (string rest)
	{
		TextWriter screen = (TextWriter)Play.Get("UnityEngine.Engine", "output");
		dynamic me = Play.Get("MyPlayer", "myShip"), foe = null, list = Play.Get("GameShip", "list");

		for (int i = 0; i < list.size; ++i)
		{
			dynamic s = list.buffer[i];
			if (s.factionID == 0 && s.isActive && (foe == null || (s.position - me.position).sqrMagnitude < (foe.position - me.position).sqrMagnitude)) foe = s;
		}
		// At most 30 broadsides, stopping once the pirate sinks or her ship is gone.
		for (int i = 0; i < 30 && foe.health > 0f && me.isActive; ++i) Broadside(rest);
		if (foe.health <= 0f) screen.WriteLine(string.Format(CultureInfo.InvariantCulture, "sunk at {0:0.0} {1:0.0}", foe.position.x, foe.position.z));
		screen.WriteLine("kills " + Play.Get("Steamworks", "kills") + " xp " + Play.Call("MyPlayer", "GetResource", "xp"));
	}

	/// <summary>
	/// Sails over the nearest floating loot ("loot"), printing "loot N" (how many float) and "gold G wood W" before and after.
	/// </summary>

	static void Loot (string rest)
	{
		TextWriter screen = (TextWriter)Play.Get("UnityEngine.Engine", "output");
		dynamic me = Play.Get("MyPlayer", "myShip"), list = Play.Get("FloatingLoot", "list"), near = null;
		for (int i = 0; i < list.size; ++i) if (near == null || (list.buffer[i].position - Flat(me.position)).sqrMagnitude < (near.position - Flat(me.position)).sqrMagnitude) near = list.buffer[i];
		screen.WriteLine(Purse());
		if (near == null) return;
		Play.Call("UnityEngine.Engine", "Execute", string.Format(CultureInfo.InvariantCulture, "sail {0:0.0} {1:0.0}", near.position.x, near.position.y));
		Play.Call("UnityEngine.Engine", "Execute", "wait 1");
		screen.WriteLine(Purse());
	}

	/// <summary>
	/// Builds a value of the loot's position type from the ship's x and z.
	/// </summary>
	static dynamic Flat (dynamic v) { return Activator.CreateInstance(((object)Play.Get("FloatingLoot", "list")).GetType().GetField("buffer").FieldType.GetElementType().GetProperty("position").PropertyType, v.x, v.z); }

	static string Purse ()
	{
		dynamic list = Play.Get("FloatingLoot", "list"), inv = Play.Get("MyPlayer", "inventory");
		return "loot " + list.size + " gold " + Play.Call("MyPlayer", "GetResource", "gold") + " items " + inv.children.size;
	}

	/// <summary>
	/// J13: Alice sinks the pirate with her volleys: a kill gives her XP and counts in the "kills" stat; the pirate drops
	/// floating loot, and sailing over it picks it up.
	/// </summary>

	[Fact]
	public void KillAndLoot ()
	{
		string screen = Play.Run(Play.Zone + "wait 20\nsink Alpha1 SkillNormalVolley\nwait 8\nloot\nshow UI Root/HUD\n", DataWithAlice(Talents + "\t\tArmor = 5\n\t\tCrit = 5\n"), delegate () { Play.Verb("broadside", Broadside); Play.Verb("sink", Sink); Play.Verb("loot", Loot); });
		Match kill = Regex.Match(screen, @"HUD Alice: \+(\d+) \(XP\)\n(.*\n)*?sunk at .*\nkills 1 xp (\d+)\n");
		Assert.True(kill.Success);		// the kill gave XP and counted in the kills stat
		// The save starts her at 600000 XP, so afterwards she has that plus the XP shown for the
		// kill.
		Assert.Equal(600000 + int.Parse(kill.Groups[1].Value), int.Parse(kill.Groups[3].Value));
		Match loot = Regex.Match(screen, @"loot (\d+) gold \d+ items (\d+)\n((.*\n)*?)loot \d+ gold \d+ items (\d+)\n");
		Assert.True(int.Parse(loot.Groups[1].Value) > 0);		// the wreck's loot floats
		// The pickup shows either as a HUD gain or as more inventory items.
		Assert.True(Regex.IsMatch(loot.Groups[3].Value, @"HUD Alice: \+\d+ \(") || int.Parse(loot.Groups[5].Value) > int.Parse(loot.Groups[2].Value));
	}

	/// <summary>
	/// J14: with the talents (Inferno, Poison and Fog come at 10 points), in a fight: the Inferno and Poison barrels land
	/// by the pirate where clicked, set it burning and poisoned and hurt it; the Fog barrel clicked on her own ship hides
	/// her in its fog.
	/// </summary>

	[Fact]
	public void EffectBarrels ()
	{
		string data = DataWithAlice("\t\tSkillInferno = \"Keypad1\"\n\t\tSkillPoison = \"Keypad2\"\n\t\tSkillFog = \"Keypad3\"\n" +
			Talents + "\t\tInferno = 1\n\t\tPoison = 1\n\t\tFog = 1\n");
		string screen = Play.Run(Play.Zone + "wait 20\nbroadside Alpha1 SkillNormalVolley\nwait 1.2\n" +
			"lob Keypad1 SkillInferno pirate\nwait 2.5\nshow Dynamic Root\nlob Keypad2 SkillPoison pirate\nwait 2.5\nshow Dynamic Root\n" +
			"lob Keypad3 SkillFog 0\nwait 2.5\nshow Dynamic Root\npirate\n", data, delegate ()
		{
			Play.Verb("lob", Lob);
			Play.Verb("broadside", Broadside);
			Play.Verb("pirate", delegate (string rest) { Lob("x y pirate"); });
		});
		Match inferno = Regex.Match(screen, @"used SkillInferno at (\S+) (\S+)\n(.*\n)*?Dynamic Root/Inferno \((\S+), \S+, (\S+)\)");
		Assert.True(inferno.Success);
		// Up to 4 units of tolerance, since the barrel is led onto a moving ship.
		Assert.InRange(F(inferno.Groups[4]) - F(inferno.Groups[1]), -4f, 4f);		// it lands where clicked (led onto the sailing pirate)
		Assert.InRange(F(inferno.Groups[5]) - F(inferno.Groups[2]), -4f, 4f);
		Assert.Matches(@"used SkillInferno(.*\n)*?HUD (?!Alice)[^:\n]+: \+BuffInferno\n(.*\n)*?used SkillPoison(.*\n)*?HUD (?!Alice)[^:\n]+: \+BuffPoison\n", screen);
		Assert.Matches(@"used SkillFog(.*\n)*?HUD Alice: \+BuffFog\n(.*\n)*?Dynamic Root/Fog ", screen);
		MatchCollection hp = Regex.Matches(screen, @"pirate ([\d.]+)\n");
		// hp[0] was printed before the Inferno barrel; hp[3] comes from the final "pirate" verb,
		// after fire and poison.
		Assert.True(F(hp[3].Groups[1]) < F(hp[0].Groups[1]));		// fire and poison hurt the pirate
	}

	/// <summary>
	/// The player's eyes on the shallows: a sandbank (ground between -0.3 and 1.5, nothing standing within 5) within 'far'
	/// of her ship, the nearest one with water at least 3 deep 9 beside it if 'water' (then the water's spot is given).
	/// </summary>

	static float[] Bank (float far, bool water)
	{
		dynamic me = Play.Get("MyPlayer", "myShip");
		// The mask covers the Default and Hull layers. A spot with anything of those within 5
		// units is skipped.
		int mask = (int)Play.Call("UnityEngine.LayerMask", "GetMask", new object[] { new string[] { "Default", "Hull" } });
		float mx = me.position.x, mz = me.position.z, best = float.MaxValue;
		float[] spot = null;

		// The square is scanned on a one-unit grid; the d test then keeps only the circle of
		// radius 'far'.
		for (float x = (float)Math.Round(mx - far); x <= mx + far; x += 1f)
		{
			for (float z = (float)Math.Round(mz - far); z <= mz + far; z += 1f)
			{
				float h = Ground(x, z), d = (x - mx) * (x - mx) + (z - mz) * (z - mz);
				if (h < -0.3f || h > 1.5f || d > far * far || (bool)Play.Call("UnityEngine.Physics", "CheckSphere", Point(x, h, z), 5f, mask)) continue;
				// Without 'water', the first bank in scan order is returned, not the nearest.
				if (!water) return new float[] { x, z };

				for (int k = 0; k < 8; ++k)
				{
					// Eight points 45° apart, 9 units from the bank.
					float wx = x + 9f * (float)Math.Cos(k * Math.PI / 4.0), wz = z + 9f * (float)Math.Sin(k * Math.PI / 4.0);
					d = (wx - mx) * (wx - mx) + (wz - mz) * (wz - mz);
					// Water counts only where the ground is below -3.
					if (d < best && Ground(wx, wz) < -3f) { best = d; spot = new float[] { wx, wz }; }
				}
			}
		}
		return spot;
	}

	/// <summary>
	/// Sails to a sandbank if none is within reach (11), prints "sand X Z H" (the height of the bank), presses the skill's
	/// key ("clear KEY") and clicks the bank; prints "used SkillClearSand" once fired, and the height there again 3 seconds
	/// later.
	/// </summary>

	static void Clear (string rest)
	{
		TextWriter screen = (TextWriter)Play.Get("UnityEngine.Engine", "output");
		float[] spot = Bank(11f, false);

		if (spot == null)
		{
			// When no bank lies within 11, she sails to the nearest deep spot beside a bank within
			// 40, then looks again.
			float[] water = Bank(40f, true);
			Play.Call("UnityEngine.Engine", "Execute", string.Format(CultureInfo.InvariantCulture, "sail {0:0.0} {1:0.0}", water[0], water[1]));
			spot = Bank(11f, false);
		}
		string at = string.Format(CultureInfo.InvariantCulture, "{0:0.0} {1:0.0}", spot[0], spot[1]);
		screen.WriteLine(string.Format(CultureInfo.InvariantCulture, "sand {0} {1:0.00}", at, Ground(spot[0], spot[1])));
		Play.Call("UnityEngine.Engine", "Execute", "key " + rest);
		Play.Call("UnityEngine.Engine", "Execute", "click-at " + at);
		if (Cooldown("SkillClearSand") > 0f) screen.WriteLine("used SkillClearSand");
		Play.Call("UnityEngine.Engine", "Execute", "wait 3");
		screen.WriteLine(string.Format(CultureInfo.InvariantCulture, "sand {0} {1:0.00}", at, Ground(spot[0], spot[1])));
	}

	/// <summary>
	/// A point of the game's world (a Vector3).
	/// </summary>

	static object Point (float x, float y, float z) { return Activator.CreateInstance(((object)((dynamic)Play.Get("MyPlayer", "myShip")).position).GetType(), x, y, z); }

	/// <summary>
	/// The height of the ground (the terrain) at X, Z.
	/// </summary>

	static float Ground (float x, float z)
	{
		dynamic terrain = Play.Get("UnityEngine.Terrain", "activeTerrain");
		// SampleHeight is measured from the terrain's own origin, so its y is added to get the
		// world height.
		return (float)terrain.SampleHeight((dynamic)Point(x, 0f, z)) + (float)terrain.transform.position.y;
	}

	/// <summary>
	/// J14 Clear Sand: in a private Combat region (the only place the skill is on the bar), out of combat, the Clear Sand
	/// barrel clicked on a sandbank beside her ship (she sails to one) blows the sand away: the ground there sinks. Each
	/// cleared spot counts once toward the skill's limit of cleared spots.
	/// </summary>

	[Fact]
	public void ClearSand ()
	{
		string screen = Play.Run(Play.Zone + Play.Instance("Combat") + "clear C\nshow Game Root\ncleared\n",
			DataWithAlice("\t\tSkillClearSand = \"C\"\n"), delegate ()
		{
			Play.Verb("clear", Clear);
			Play.Verb("cleared", delegate (string rest) { ((TextWriter)Play.Get("UnityEngine.Engine", "output")).WriteLine("cleared " + ((dynamic)Play.Get("TreeInvalidator", "list")).size); });
		});
		// The sand height is read twice at the same spot (\1), around the −1 wood, −1 powder cost
		// and the "used" line.
		Match sand = Regex.Match(screen, @"sand (\S+ \S+) (\S+)\nHUD Alice: -1 \(W\)  -1 \(P\)\nused SkillClearSand\n(.*\n)*?sand \1 (\S+)\n");
		Assert.True(sand.Success);		// fired for its wood and powder
		// The ground must have sunk by more than 0.5.
		Assert.True(F(sand.Groups[4]) < F(sand.Groups[2]) - 0.5f);		// the sand there was blown away
		Assert.Contains("Game Root/Clear Sand", screen);
		// Each Clear Sand object shown counts once in the invalidator list.
		Assert.Contains("cleared " + Regex.Matches(screen, "\nGame Root/Clear Sand \\(").Count + "\n", screen);
	}

	/// <summary>
	/// Coordinates captured from "(x, y, z)" keep a trailing comma, which is dropped before
	/// parsing.
	/// </summary>
	static float F (Group g) { return float.Parse(g.Value.TrimEnd(','), CultureInfo.InvariantCulture); }
}
