using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>
/// J23: quests are taken from a town's listing, attach to the player's ship and complete by their own condition.
/// </summary>

public class QuestTests
{
	/// <summary>
	/// A saved player (text form of Players/NAME.player): Alice of the first faction, respawning in the faction's
	/// home zone (3) at the town {0}, with a key for the lighthouse that the lighthouse commission attaches.
	/// </summary>

	const string Alice = "Version = 2612110\n\tWorlds\n\t\t199432973\n\t\t\tzone = 3\n\t\t\tfaction = 1\n\t\t\ttown = \"{0}\"\n" +
		"\tKeybindings\n\t\tSkillBuildLighthouse = \"L\"\n";

	/// <summary>
	/// The lines that play zone 3 and open the town's window (the ship is docked there).
	/// </summary>

	static string At (string town) { return Play.Zone.Replace("Zone 12", "Zone 3") + "click " + town + "\nwait 1\n"; }

	/// <summary>
	/// The lines that take the town's commission of the given type: its row in the listing, then Accept in the offer.
	/// </summary>

	static public string Take (string type) { return "click UI Root/Windows/Town/Quests/" + type + "\nshow UI Root/Dialog/Window/Rewards\nclick UI Root/Dialog/Window/Accept\n"; }

	/// <summary>
	/// A data folder holding the saved player, who respawns at the town.
	/// </summary>

	static string DataWithAlice (string town, string more = "")
	{
		string data = Play.NewData();
		Directory.CreateDirectory(Path.Combine(data, "Players"));
		// 'more' is appended after formatting, so it is not scanned for placeholders. The template
		// itself must hold no braces other than {0}. Its world key is the world that seed 0 gives,
		// which Play.Run sets before every run.
		File.WriteAllText(Path.Combine(data, "Players", "Alice.player"), string.Format(Alice, town) + more);
		return data;
	}

	/// <summary>
	/// The attached quests: type, source and target of each.
	/// </summary>

	static List<string> Attached ()
	{
		List<string> list = new List<string>();

		foreach (object q in (IEnumerable)Play.Get("Quest", "list"))
		{
			System.Type t = q.GetType();
			// A null source prints as nothing: "QuestTutorial0  -> Blackhold". Split on ' ', that
			// gives ["QuestTutorial0", "", "->", "Blackhold"], so the target stays at index 3.
			// This holds only while town names contain no spaces.
			list.Add(t.Name + " " + t.GetProperty("source").GetValue(q) + " -> " + t.GetProperty("target").GetValue(q));
		}
		return list;
	}

	/// <summary>
	/// The reward offered the index-th time the screen showed one, a line each ("(G) 64\n(W) 2").
	/// </summary>

	static string Offer (string screen, int index)
	{
		// Shows are counted in the order the screen printed them. An index past the last show
		// throws.
		return Regex.Matches(screen, "Rewards \\(0, 0, 0\\) \"\n([^\"]*)\"")[index].Groups[1].Value;
	}

	/// <summary>
	/// What the HUD shows for the reward offered the index-th time ("HUD Alice: +64 (G)  +2 (W)").
	/// </summary>

	static public string Gain (string screen, int index)
	{
		List<string> parts = new List<string>();

		foreach (string line in Offer(screen, index).Split('\n'))
		{
			int space = line.IndexOf(' ');
			// Each line splits at its first space: "(G) 64" becomes "+64 (G)". A line without a
			// space makes Substring throw.
			parts.Add("+" + line.Substring(space + 1) + " " + line.Substring(0, space));
		}
		return "HUD Alice: " + string.Join("  ", parts);
	}

	/// <summary>
	/// Lighthouse: the commission attaches the lighthouse skill; built near the town, it completes the quest with the
	/// offered reward, XP and reputation with the town's faction.
	/// </summary>

	[Fact]
	public void LighthouseBuiltNearTheTownCompletesItsCommission ()
	{
		string screen = Play.Run(At("Blackhold") + Take("QuestLighthouse") + "wait 2\n" +
			"sail -100 102\nkey L\nclick-at -100 96\nwait 3\nshow UI Root/HUD/Resource gold\nshow UI Root/Status Bar/Info\n",
			DataWithAlice("Blackhold"));
		string gold = Regex.Match(Offer(screen, 0), "\\(G\\) (\\d+)").Groups[1].Value;

		Assert.Contains("HUD Alice: -20 (W)  -20 (S)", screen);
		Assert.Contains(Gain(screen, 0), screen);
		Assert.Contains("HUD Alice: +1 Fac1", screen);
		Assert.Matches("HUD Alice: \\+\\d+ \\(XP\\)", screen);
		// The expected balance is 100 plus the offered gold, as 100 + 51 = 151 in the delivery
		// test.
		Assert.Contains("Resource gold (0, 0, 0) \"(G) " + (100 + int.Parse(gold)) + "\"", screen);
		Assert.Contains("Status Bar/Info (0, 0, 0) \"Quest complete: " + Offer(screen, 0).Replace("\n", "  ") + "\"", screen);
	}

	/// <summary>
	/// A veteran: Alice of the first faction in zone 3 at Blackhold, with 30 talent points (level 10), 15 of them spent,
	/// level 10 gear in every slot (dec15: the starter pack was given long ago) and her volley's key.
	/// </summary>

	static string Veteran ()
	{
		string gear = ItemTests.Item("Hull", "Hull", "Hull", null, "Hull = 60", "Armor = 24") +
			ItemTests.Item("Sails", "Sails", "Sails", null, "Sails = 60", "Speed = 24") +
			ItemTests.Item("Cannons", "Cannons", "Cannons", null, "Damage = 60", "Range = 24") +
			ItemTests.Item("Ammo", "Ammo", "Ammo", null, "Damage = 36", "Piercing = 24", "Crit = 24") +
			ItemTests.Item("Crew", "Crew", "Crew", null, "Accuracy = 48", "Mobility = 36") +
			ItemTests.Item("Captain", "Captain", "Captain", null, "Diplomacy = 36", "Crit = 24");
		// The first appended line is indented two tabs, so it continues the Keybindings block that
		// ends the template. The volley key Alpha1 is what Broadside presses. The talents add up
		// to 5 + 5 + 5 = 15 spent.
		string data = DataWithAlice("Blackhold", "\t\tSkillNormalVolley = \"Alpha1\"\n\tResources\n\t\tgold = ObsInt(100)\n\t\txp = ObsInt(23250)\n" +
			"\tdec15 = true\n\tTalents\n\t\tHull = 5\n\t\tDamage = 5\n\t\tLuck = 5\n\tEquipment\n" + gear);
		return data;
	}

	/// <summary>
	/// Sails to the nearest wreck on the sea floor.
	/// </summary>

	static public void Wreck (string rest)
	{
		// The float literal is needed because Call matches the overload by argument type. pos2d.y
		// is the Z of the sail line.
		dynamic w = Play.Call("Shipwreck", "GetClosest", 1000f);
		// The invariant culture keeps the decimal point that F on the other side parses.
		Play.Call("UnityEngine.Engine", "Execute", string.Format(System.Globalization.CultureInfo.InvariantCulture, "sail {0} {1}", w.pos2d.x, w.pos2d.y));
	}

	/// <summary>
	/// Sails at the nearest pirate and fires broadsides at it until no bounty (pirate or defence) is left attached.
	/// </summary>

	static void Hunt (string rest)
	{
		// At most 40 broadsides. The attached bounties are checked before each one, so the loop
		// fires none once both are gone.
		for (int i = 0; i < 40; ++i)
		{
			bool left = false;
			foreach (string q in Attached()) if (q.StartsWith("QuestPirate") || q.StartsWith("QuestDefend")) left = true;
			if (!left) break;
			CombatTests.Broadside("Alpha1 SkillNormalVolley");
		}
	}

	/// <summary>
	/// A veteran takes Blackhold's pirate bounty and its defence commission (they leave the listing and attach, each one's
	/// pirate sailing under the name the offer gave it), sails at their pirates and sinks them: each bounty completes with
	/// its offered reward.
	/// </summary>

	[Fact]
	public void BountiesCompleteWhenTheirPiratesSink ()
	{
		List<string> left = null;
		string screen = Play.Run(At("Blackhold") + Take("QuestPirate") + Take("QuestDefend") + "wait 3\n" +
			"show UI Root/Windows/Town/Quest Count\nhunt\nwait 2\nquests\n", Veteran(), delegate ()
		{
			Play.Verb("hunt", Hunt);
			Play.Verb("quests", delegate (string s) { left = Attached(); });
		});
		Assert.Contains("UI Root/Windows/Town/Quest Count (0, 0, 0) \"1\"", screen);		// both left the listing
		Assert.Empty(left);
		Assert.Contains(Gain(screen, 0), screen);
		Assert.Contains(Gain(screen, 1), screen);
	}

	/// <summary>
	/// The defence commission fails once its town is lost: the veteran takes Blackhold's and sails to Redhaven; ten minutes
	/// in, her first task (Tutorial0) turns the town farthest from her, Blackhold, pirate. She sails back and takes it
	/// (her ship in its dock until it is hers, firing from there at a pirate that protects it), which completes the task
	/// with its gold and item.
	/// </summary>

	[Fact]
	public void DefenceFailsWhenItsTownIsLostAndRetakingItCompletesTheFirstTask ()
	{
		List<string> flipped = null;
		string screen = Play.Run(At("Blackhold") + Take("QuestDefend") + "wait 2\nsail 80 122\nflip\nquests\nshow UI Root/Dialog/Window\n" +
			"click UI Root/Dialog/Window/OK\nsail -110 102\nhold S 2\nretaken\nshow UI Root/Status Bar/Info\n", Veteran(), delegate ()
		{
			// Up to 40 seconds in her dock, until the task completes (the status bar tells it until another message comes); at
			// a pirate that protects the town (the game makes it her target as she docks) she fires from there till it sinks
			Play.Verb("retaken", delegate (string s)
			{
				for (int i = 0; i < 40 && string.Join(" ", Attached()).Contains("QuestTutorial0"); ++i)
				{
					dynamic foe = Play.Get("MyPlayer", "target");
					// GameShip is looked up in the target's own assembly, because the test can't
					// reference the run's types.
					bool ship = foe != null && ((object)foe).GetType().Assembly.GetType("GameShip").IsInstanceOfType(foe);
					// She fires only at a ship target that is still of faction 0 and active, at
					// most 40 broadsides per wait.
					for (int k = 0; k < 40 && ship && foe.factionID == 0 && foe.isActive; ++k) CombatTests.Broadside("Alpha1 SkillNormalVolley near");
					Line("wait 1");
				}
			});
			Play.Verb("flip", delegate (string s)
			{
				// At most 130 waits of 5 seconds, 650 s in all, which covers the ten minutes
				// before the task attaches.
				for (int i = 0; i < 130 && !string.Join(" ", Attached()).Contains("QuestTutorial0"); ++i) Play.Call("UnityEngine.Engine", "Execute", "wait 5");
			});
			Play.Verb("quests", delegate (string s) { flipped = Attached(); });
		});
		Assert.Equal(new string[] { "QuestTutorial0  -> Blackhold" }, flipped.ToArray());		// the defence is gone
		Assert.Contains("HUD Alice: Quest failed: Defend Blackhold from Captain ", screen);
		Assert.Contains("UI Root/Dialog/Window/Title (0, 0, 0) \"Capture Blackhold\"", screen);
		Assert.Matches("HUD Blackhold: Captured Objective\n(.*\n)*HUD Alice: \\+[^\n]+\nHUD Alice: \\+250 \\(G\\)", screen);
		Assert.Contains("Status Bar/Info (0, 0, 0) \"Quest complete: (G) 250\"", screen);
	}

	/// <summary>
	/// Delivery, Wreck and Discover: taken at Kingsbay, the delivery completes on reaching its target town, Redhaven; the
	/// wreck commission taken there completes over a wreck on the sea floor; the discovery completes once its hidden
	/// town, Blackhold, comes in sight. Each gives its offered reward.
	/// </summary>

	[Fact]
	public void DeliveryWreckAndDiscoveryCompleteWhereTheyLead ()
	{
		List<string> left = null;
		string screen = Play.Run(At("Kingsbay") + Take("QuestDelivery") + Take("QuestDiscover") + "wait 2\n" +
			"sail 80 122\nwait 2\nshow UI Root/HUD/Resource gold\nshow UI Root/Status Bar/Info\n" +
			"click Redhaven\nwait 1\n" + Take("QuestWreck") + "wait 1\nwreck\nwait 2\nsail -108 106\nwait 3\nquests\n",
			DataWithAlice("Kingsbay"), delegate ()
		{
			Play.Verb("wreck", Wreck);
			Play.Verb("quests", delegate (string s) { left = Attached(); });
		});

		Assert.Empty(left);
		Assert.Contains("UI Root/Dialog/Window/Rewards (0, 0, 0) \"\n(G) 51\n(S) 1\"", screen);
		Assert.Contains("HUD Alice: +51 (G)  +1 (S)", screen);
		Assert.Contains("Resource gold (0, 0, 0) \"(G) 151\"", screen);
		Assert.Contains("Status Bar/Info (0, 0, 0) \"Quest complete: (G) 51  (S) 1\"", screen);
		// Shows 1 and 2 are the Discover and Wreck offers, in the order they were taken. Show 0,
		// the delivery, is checked in full above.
		Assert.Contains(Gain(screen, 1), screen);
		Assert.Contains(Gain(screen, 2), screen);
	}

	/// <summary>
	/// A quest found in a wreck: the shipment to uncover (in her hold, as picked up) names its town when it sets itself up;
	/// docked there, she advances it from its slot's menu, which completes it with the gold it offered. The town now makes
	/// more than one shipment of the uncovered good: a commission for goods in excess can be offered there.
	/// </summary>

	[Fact]
	public void AFoundShipmentIsUncoveredAtItsTown ()
	{
		// The found quest rides in Cargo0, the slot Advance right-clicks. step = -1 leaves it to
		// set itself up.
		string data = DataWithAlice("Kingsbay", "\tEquipment\n" + ItemTests.Item("Cargo0", "QuestUncoverShipment", "Shipment", null) +
			"\t\t\tQuest = \"QuestUncoverShipment\"\n\t\t\t\tstep = -1\n");
		string screen = Play.Run(Play.Zone.Replace("Zone 12", "Zone 3") + "wait 1\nshow UI Root/Dialog/Window\nclick UI Root/Dialog/Window/OK\n" +
			Advance + "show UI Root/Dialog/Window/Title\nexcess\n", data, delegate ()
		{
			ToTarget();
			Play.Verb("excess", Excess);
		});
		Assert.Contains(Gain(screen, 0).Substring("HUD Alice: ".Length), screen);
		Assert.Equal(2, Regex.Matches(screen, "Window/Title \\(0, 0, 0\\) \"Lost Shipment\"").Count);		// found, then uncovered
		Assert.Matches("excess [^\n]+ True\n", screen);
		Assert.DoesNotMatch("excess [^\n]+ False\n", screen);
	}

	/// <summary>
	/// Prints "excess TOWN OFFERED" for each town that makes more than one shipment of a good: whether a commission for
	/// goods in excess (a quest type whose target is "Excess") can be offered there.
	/// </summary>

	static void Excess (string rest)
	{
		dynamic towns = Play.Get("GameTown", "list");

		for (int i = 0; i < towns.size; ++i)
		{
			// QuestEntry is created by reflection for the same reason: its type exists only in the
			// run's context.
			dynamic town = towns.buffer[i], entry = System.Activator.CreateInstance(((object)town).GetType().GetNestedType("QuestEntry"));
			bool excess = false;
			// Only towns with some production count above 1 are printed.
			foreach (dynamic p in town.production) if (p.count > 1) excess = true;
			if (!excess) continue;
			entry.data = ((dynamic)Play.Call("GameConfig", "GetQuest", "QuestDelivery")).Clone();
			entry.data.SetChild("target", "Excess");
			((TextWriter)Play.Get("UnityEngine.Engine", "output")).WriteLine("excess " + town.name + " " + entry.Validate(town));
		}
	}

	/// <summary>
	/// A found exchange sets itself up asking for a shipment of a resource that the zone's climate doesn't produce, for one of
	/// its towns; advancing it there without one is refused. With such a shipment in her hold (bought where it is produced),
	/// advancing it docked at that town takes the shipment and completes it with the reward item it showed.
	/// </summary>

	[Fact]
	public void AFoundExchangeTakesAShipmentFromAnotherClimate ()
	{
		string data = DataWithAlice("Kingsbay", "\tEquipment\n" + ItemTests.Item("Cargo0", "QuestExchange", "Shipment", null) +
			"\t\t\tQuest = \"QuestExchange\"\n\t\t\t\tstep = -1\n");
		string screen = Play.Run(Play.Zone.Replace("Zone 12", "Zone 3") + "wait 1\nshow UI Root/Dialog/Window\n" +
			"click UI Root/Dialog/Window/OK\n" + Advance + "wait 15\n", data, ToTarget);
		string res = Regex.Match(screen, "trade for a shipment of (Res\\d+)").Groups[1].Value;
		Assert.Contains("Window/Title (0, 0, 0) \"Exchange Offer\"", screen);
		string produced = (string)Play.Call("GameConfig", "GetTownResources", ((dynamic)Play.Get("GameWorld", "zones"))[3].climate);
		// The digits after "Res" index the climate's resource string. The test expects '.' there
		// for a resource this climate doesn't make.
		Assert.Equal('.', produced[int.Parse(res.Substring(3))]);
		Assert.Contains("Info (0, 0, 0) \"No shipment of " + res + " in your hold\"", screen);
		string reward = Regex.Match(screen, "Window/Item Icon/Icon \\(0, 0, 0\\) sprite: (.+)").Groups[1].Value;

		// Her saved hold gets the shipment, as bought in a zone whose climate produces it
		string player = ItemTests.Saved(data, "Players/Alice.player");
		// The shipment is inserted directly after the Equipment header of the saved profile, so
		// the second run loads it in Cargo1.
		File.WriteAllText(Path.Combine(data, "Players", "Alice.player"), player.Replace("\tEquipment\n", "\tEquipment\n" + ItemTests.Item("Cargo1", "Shipment", "Shipment", null, res + " = 1")));
		screen = Play.Run(Play.Zone.Replace("Zone 12", "Zone 3") + Advance + "show UI Root/Windows/Inventory\n", data, ToTarget);
		Assert.Contains("Info (0, 0, 0) \"Quest complete:\"", screen);
		Assert.Contains("Items/0/Item Icon (0, 0, 0) sprite: " + reward, screen);
		Assert.DoesNotContain("Cargo0/Item Icon", screen);
		Assert.DoesNotContain("Cargo1/Item Icon", screen);
	}

	/// <summary>
	/// Quests carried in, in a ship of four cargo slots at Kingsbay: a great project at its second stage (Blackhold's,
	/// wanting a shipment of Res1), advanced away from Blackhold, is refused and leaves her shipment in her hold; a chart
	/// of wrecks taken in another region (12) fails as she enters this one, and leaves her hold; sightseers from Kingsbay
	/// who have seen Amberharbor, taken to Redhaven, name the one town they haven't seen, Blackhold, as the next.
	/// </summary>

	[Fact]
	public void QuestsCarriedInKeepTheirCargoFailInAnotherRegionAndLeadOn ()
	{
		string data = DataWithAlice("Kingsbay", "\tship = \"Ship4\"\n\tUnlocks\n\t\tShip4 = true\n\tEquipment\n" +
			ItemTests.Item("Cargo0", "Plans", "Scroll", null) + "\t\t\tQuest = \"QuestZPL\"\n\t\t\t\tstep = 2\n\t\t\t\tsource = \"Blackhold\"\n" +
			ItemTests.Item("Cargo1", "Shipment", "Shipment", null, "Res1 = 1") +
			ItemTests.Item("Cargo2", "Chart of wrecks", "Map", null) + "\t\t\tQuest = \"QuestWreck\"\n\t\t\t\tregion = 12\n" +
			ItemTests.Item("Cargo3", "Sightseers", "Migrants", null) + "\t\t\tQuest = \"QuestSightseeing\"\n\t\t\t\tstep = 2\n" +
			"\t\t\t\tsource = \"Kingsbay\"\n\t\t\t\ttarget = \"Redhaven\"\n\t\t\t\tvisited = List<string>(\"Amberharbor\")\n");
		string screen = Play.Run(Play.Zone.Replace("Zone 12", "Zone 3") + "wait 1\nclick UI Root/HUD/Inventory\n" +
			"rclick UI Root/Windows/Inventory/Equipment/Cargo0\nclick UI Root/Windows/Popup/Advance\nshow UI Root/Status Bar/Info\ncargo\n" +
			"sail 80 122\nwait 2\nquests\n", data, delegate ()
		{
			Play.Verb("quests", s => ((TextWriter)Play.Get("UnityEngine.Engine", "output")).WriteLine("quests " + string.Join(", ", Attached())));
			Play.Verb("cargo", delegate (string s)
			{
				dynamic slots = ((dynamic)Play.Get("MyPlayer", "equipment")).children;
				string names = "cargo";
				for (int i = 0; i < slots.size; ++i) if (slots.buffer[i].name.StartsWith("Cargo")) names += " " + slots.buffer[i].name;
				((TextWriter)Play.Get("UnityEngine.Engine", "output")).WriteLine(names);
			});
		});
		Assert.Contains("Status Bar/Info (0, 0, 0) \"Only docked at Blackhold\"", screen);
		// Cargo2 is gone from the list because the chart of wrecks left the hold when its quest
		// failed.
		Assert.Contains("\ncargo Cargo0 Cargo1 Cargo3\n", screen);
		Assert.Contains("HUD Alice: Quest failed: Find a shipwreck", screen);
		Assert.Contains(", QuestSightseeing Kingsbay -> Blackhold\n", screen);
	}

	/// <summary>
	/// The lines that sail to the found quest's town ("to target") and advance it from its slot's menu (Cargo0).
	/// </summary>

	const string Advance = "to target\nwait 1\nclick UI Root/HUD/Inventory\nrclick UI Root/Windows/Inventory/Equipment/Cargo0\n" +
		"click UI Root/Windows/Popup/Advance\nshow UI Root/Status Bar/Info\n";

	/// <summary>
	/// The verb "to target": sails to the dock of the first attached quest's target town.
	/// </summary>

	static void ToTarget () { Play.Verb("to", s => Dock(Attached()[0].Split(' ')[3])); }

	/// <summary>
	/// Sails to the named town's dock.
	/// </summary>

	static void Dock (string town)
	{
		// The town's respawn point is used as its dock.
		dynamic t = Play.Call("GameTown", "Find", town);
		Line(string.Format(System.Globalization.CultureInfo.InvariantCulture, "sail {0} {1}", t.respawnPos.x, t.respawnPos.z));
	}

	/// <summary>
	/// Runs an input line.
	/// </summary>

	static void Line (string line) { Play.Call("UnityEngine.Engine", "Execute", line); }

	/// <summary>
	/// The commissions the captain took and did (type, source and target), in order.
	/// </summary>

	static List<string> mDone = new List<string>();

	/// <summary>
	/// For each commission done, the index of its offer among the offers shown (an offer taken too late is shown but not done).
	/// </summary>

	static List<int> mOffered = new List<int>();

	/// <summary>
	/// The attached quests once the round trip reached its far town.
	/// </summary>

	static string mHalf;

	/// <summary>
	/// A captain reads the region's listings for a migrants, a round-trip and a sightseeing commission (again after each
	/// of two resets, until she has done all three): she sails to the town offering one and takes it, then carries the
	/// migrants to their town, sails to the far town and back, or takes the sightseers from town to town.
	/// </summary>

	static void Commission (string rest)
	{
		// These statics are reset for each call and read by the test after Run returns. Tests
		// share them, which is only sound because runs are not parallel.
		mDone.Clear();
		mOffered.Clear();
		mHalf = null;

		// At most three rounds, ending early once all three types are done.
		for (int round = 0; round < 3 && mDone.Count < 3; ++round)
		{
			if (round > 0) Line("wait 1510");

			foreach (string type in new string[] { "QuestMigrants", "QuestRoundtrip", "QuestSightseeing" })
			{
				dynamic towns = Play.Get("GameTown", "list");
				string source = null, target = null;

				// A type already done is skipped. The first town listing it wins.
				for (int i = 0; i < towns.size && source == null && !string.Join(" ", mDone).Contains(type); ++i)
				{
					foreach (dynamic q in towns.buffer[i].quests)
					{
						if (q.data.name == type && source == null) { source = towns.buffer[i].name; target = q.target; }
					}
				}
				if (source == null) continue;

				Dock(source);
				Line("click " + source);
				Line("wait 1");
				foreach (string line in Take(type).Trim().Split('\n')) Line(line);
				if (!string.Join(" ", Attached()).Contains(type)) continue;		// the listing changed before she docked
				Line("wait 1");
				Dock(target);

				if (type == "QuestRoundtrip")
				{
					Line("wait 1");
					// At the far town the attached list is recorded so the test can check that the
					// round trip turned back toward its source.
					mHalf = string.Join(" ", Attached());
					Dock(source);
				}

				// The sightseers name the next town on reaching each (back out of its harbour when they name the same one)
				for (int i = 0; i < 6 && Sights() != null; ++i)
				{
					Line("wait 1");
					if (Sights() == target) Dock(source);
					target = Sights();
					if (target != null) Dock(target);
				}
				Line("wait 2");
				mDone.Add(type + " " + source + " -> " + target);
				// The offer just taken is the latest shown, because Take prints the rewards before
				// Accept. Its index is the count of shows minus 1.
				mOffered.Add(Regex.Matches(Play.Get("UnityEngine.Engine", "output").ToString(), "Rewards \\(0, 0, 0\\) \"\n").Count - 1);
			}
		}
	}

	/// <summary>
	/// The town the attached sightseeing commission leads to next (none once it's done).
	/// </summary>

	static string Sights ()
	{
		// The text after " -> " is the target of the sightseeing quest.
		foreach (string quest in Attached()) if (quest.StartsWith("QuestSightseeing ")) return quest.Substring(quest.IndexOf(" -> ") + 4);
		return null;
	}

	/// <summary>
	/// Migrants, Roundtrip and Sightseeing, in a private questing region: Alice does each of them where the listings offer
	/// it; each completes with its offered reward, a round trip only back at its town (at the far town it turns back), the
	/// sightseers after the towns they name one by one. The region's id is 10001 + her XP + her name's hash: with 9 XP its
	/// five towns are of size 2 and 3 and offer all three (Migrants asks size 3); with none, three of its four are size 1.
	/// </summary>

	[Fact]
	public void MigrantsRoundtripAndSightseeingCompleteWithTheirRewards ()
	{
		List<string> left = null;
		string screen = Play.Run(At("Blackhold") + Play.Instance("Questing | Trading") + "commission\nquests\n",
			DataWithAlice("Blackhold", "\tResources\n\t\txp = ObsInt(9)\n"), delegate ()
		{
			Play.Verb("commission", Commission);
			Play.Verb("quests", delegate (string s) { left = Attached(); });
		});
		Assert.Equal(3, mDone.Count);		// each of the three types, once
		Assert.DoesNotMatch("QuestMigrants|QuestRoundtrip|QuestSightseeing", string.Join(" ", left));		// (a quest found in loot may ride along)

		for (int i = 0; i < mDone.Count; ++i)
		{
			Assert.Contains(Gain(screen, mOffered[i]), screen);
			string[] trip = mDone[i].Split(' ');
			// At the far town a round trip reads "source -> source", because its target is now its
			// own town.
			if (trip[0] == "QuestRoundtrip") Assert.Contains("QuestRoundtrip " + trip[1] + " -> " + trip[1], mHalf);
		}
	}
}
