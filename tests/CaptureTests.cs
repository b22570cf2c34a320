using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>
/// J21 (capture a town by presence), J22 (the pirates-defeated reward) and J34's summary screen, driven as a player would.
/// </summary>

public class CaptureTests
{
	/// <summary>
	/// A veteran: Alice of the first faction in zone 12 (challenge 1, with the pirate town Elderharbor), with 750 talent
	/// points (level 250), her talents in Hull, Damage, Armor and Volley, level 250 gear (dec15: the starter pack was given
	/// long ago), resources, and her volley's and IWIN's keys (and the keybinding lines given).
	/// </summary>

	static public string Veteran (string zone = "12", string keys = "")
	{
		string gear = ItemTests.Item("Hull", "Hull", "Hull", null, "Hull = 1260", "Armor = 504") +
			ItemTests.Item("Sails", "Sails", "Sails", null, "Sails = 1260", "Speed = 504") +
			ItemTests.Item("Cannons", "Cannons", "Cannons", null, "Damage = 1260", "Range = 504") +
			ItemTests.Item("Crew", "Crew", "Crew", null, "Accuracy = 1008", "Mobility = 756");
		string data = Play.NewData();
		Directory.CreateDirectory(Path.Combine(data, "Players"));
		// The keys argument goes under Keybindings, before Resources. It must be lines indented by
		// two tabs, each ending in a newline.
		File.WriteAllText(Path.Combine(data, "Players", "Alice.player"), "Version = 2612110\n\tWorlds\n\t\t199432973\n\t\t\tzone = " + zone + "\n" +
			"\t\t\tfaction = 1\n\tKeybindings\n\t\tSkillNormalVolley = \"Alpha1\"\n\t\tSkillIWIN = \"I\"\n" + keys + "\tResources\n\t\tgold = ObsInt(1000)\n" +
			"\t\twood = ObsInt(1000)\n\t\tstone = ObsInt(1000)\n\t\tpowder = ObsInt(1000)\n" +
			"\t\txp = ObsInt(14081250)\n\tdec15 = true\n\tTalents\n\t\tHull = 5\n\t\tDamage = 5\n\t\tArmor = 5\n\t\tVolley = 5\n\tEquipment\n" + gear);
		return data;
	}

	/// <summary>
	/// The pirate town (the first one of faction 0 when first asked), and what the player sees of it and of herself:
	/// "pirate town NAME owner F defeated B items N".
	/// </summary>

	static object mTown;

	static void Note (string rest)
	{
		dynamic towns = Play.Get("GameTown", "list");
		// The search only runs while no town is kept. After the capture the town is no longer
		// faction 0, so the second note must reuse the town found by the first.
		for (int i = 0; i < towns.size && mTown == null; ++i) if (towns.buffer[i].factionID == 0) mTown = towns.buffer[i];
		dynamic town = mTown, inv = Play.Get("MyPlayer", "inventory");
		((TextWriter)Play.Get("UnityEngine.Engine", "output")).WriteLine("pirate town " + town.name + " owner " + town.factionID + " defeated " +
			Play.Get("GameZone", "piratesDefeated") + " items " + inv.children.size);
	}

	/// <summary>
	/// The nearest active pirate ship, or null.
	/// </summary>

	static dynamic Pirate ()
	{
		dynamic me = Play.Get("MyPlayer", "myShip"), list = Play.Get("GameShip", "list"), foe = null;

		for (int i = 0; i < list.size; ++i)
		{
			dynamic s = list.buffer[i];
			// Squared distances keep the same order as distances, so no square root is needed.
			// Inactive ships are ignored.
			if (s.factionID == 0 && s.isActive && (foe == null || (s.position - me.position).sqrMagnitude < (foe.position - me.position).sqrMagnitude)) foe = s;
		}
		return foe;
	}

	/// <summary>
	/// Where the town's ships dock: 8 in front of its dock.
	/// </summary>

	static dynamic Berth (dynamic town)
	{
		dynamic dock = town.dock.transform;
		// 8 units along the dock's forward direction.
		return dock.position + dock.forward * 8f;
	}

	/// <summary>
	/// The line that sails by the chart to the point.
	/// </summary>

	static string SailTo (dynamic at) { return string.Format(CultureInfo.InvariantCulture, "sail {0:0.0} {1:0.0}", (float)at.x, (float)at.z); }

	/// <summary>
	/// The line that sails by the chart toward the point: to the node of the way there some 20 on, or 10 short of the point,
	/// whichever is nearer (the chart's nodes are open sea: a point off the way would have her circle it, close to the
	/// shore); to the point itself once it is that near.
	/// </summary>

	static string Toward (dynamic me, dynamic at)
	{
		dynamic path = ((dynamic)Play.Get("Pathfinding", "instance")).ExecuteQuery(me.position, at, float.MinValue, (float)me.effectiveClearance, null, null, false);
		// The limit counts path nodes, not distance: node 10 when the path has 15 or more,
		// otherwise five short of its last node. With 30 nodes she sails to node 10; with 12
		// nodes, to node 7; with 5 or fewer, n is at most 0 and she sails to the point itself.
		int n = System.Math.Min(10, (int)path.nodeCount - 5);
		return SailTo((n > 0) ? path.GetNode(n).pos : at);
	}

	/// <summary>
	/// Once her hull is mended (she repairs where she is docked), sails into the pirate town's dock (in front of it, where
	/// its ships dock) and brakes there; while the town is still the pirates', fires a volley (key and click, as the player
	/// does) at any pirate ship that comes abeam; once the town is hers, chases the pirate ships left and sinks them. Sunk,
	/// she waits for her new ship, and sails back to the dock whenever the town is the pirates'.
	/// </summary>

	static void Hunt (string rest)
	{
		dynamic town = mTown;
		object berthed = null;		// the ship that sailed to the berth
		// Health is compared against 1 as full. She waits at most 90 one-second steps for the
		// repair.
		for (int i = 0; i < 90 && (float)((dynamic)Play.Get("MyPlayer", "myShip")).health < 1f; ++i) Play.Call("UnityEngine.Engine", "Execute", "wait 1");

		// The hunt ends only when both hold: the town has left faction 0 and the zone's pirates
		// are defeated. It gives up after 300 passes.
		for (int i = 0; i < 300 && (town.factionID == 0 || !(bool)Play.Get("GameZone", "piratesDefeated")); ++i)
		{
			dynamic me = Play.Get("MyPlayer", "myShip");

			if (me == null)
			{
				Play.Call("UnityEngine.Engine", "Execute", "wait 1");		// sunk: she comes back in a new ship, in her nearest town
				continue;
			}

			// She sails to the berth once per ship: after she respawns the ship object is new, and
			// after a chase berthed is null. While she stays on the same ship she only holds, and
			// does not re-issue the sail every pass.
			if (!ReferenceEquals(me, berthed) && town.factionID == 0) Play.Call("UnityEngine.Engine", "Execute", SailTo(Berth(town)));
			berthed = me;
			dynamic foe = Pirate();

			if (town.factionID != 0 && foe != null)
			{
				Chase();
				// Chasing takes her off the berth. Clearing this makes her sail back if the
				// pirates retake the town.
				berthed = null;
				continue;
			}
			Hold(me, foe);
		}
	}

	/// <summary>
	/// Holds her ship for half a second; then, if her volley is ready and the pirate is abeam within 13, fires it at the
	/// pirate (key and click).
	/// </summary>

	static void Hold (dynamic me, dynamic foe)
	{
		Play.Call("UnityEngine.Engine", "Execute", "hold Space 0.5");
		if (foe == null || me.GetSkillCooldown("SkillNormalVolley") > 0f) return;
		dynamic to = foe.position - me.position, fwd = me.transform.forward;
		// side is the cosine between her heading and the pirate, taken on the sea plane. Between
		// -0.35 and 0.35 the pirate lies within about 20 degrees of straight abeam, on either
		// side. For example, a pirate at (10, 0) from her with her heading (0, 1) gives 0, dead
		// abeam.
		float dist = (float)to.magnitude, side = (float)(to.x * fwd.x + to.z * fwd.z) / dist;

		if (dist < 13f && side > -0.35f && side < 0.35f)
		{
			Play.Call("UnityEngine.Engine", "Execute", "key Alpha1");
			Play.Call("UnityEngine.Engine", "Execute", string.Format(CultureInfo.InvariantCulture, "click-at {0} {1}", (float)foe.position.x, (float)foe.position.z));
		}
	}

	/// <summary>
	/// The town where the last commission was taken.
	/// </summary>

	static object mOffer;

	/// <summary>
	/// Sails to the town whose listing offers a commission of the type and takes it.
	/// </summary>

	static void Take (string type)
	{
		dynamic towns = Play.Get("GameTown", "list");

		for (int i = 0; i < towns.size; ++i)
		{
			dynamic town = towns.buffer[i];

			foreach (dynamic quest in town.quests)
			{
				if (quest.data.name != type) continue;
				// The first town in list order that offers the type is used. She sails to its
				// respawn point before opening it.
				Play.Call("UnityEngine.Engine", "Execute", SailTo(town.respawnPos));
				Accept(town, type);
				return;
			}
		}
	}

	/// <summary>
	/// J21, J22, J23's capture commission and J34's summary screen: at the lowest challenge, a veteran takes the commission
	/// to capture the pirate town, sails into its dock and stays, firing at the pirates that come; once its defenders are
	/// gone her presence takes the town ("Captured Objective" rises from it; the zone being her faction's, the town may be
	/// liberated to a faction at peace with hers; her reward, and the commission completes with its own), and once no
	/// pirate is left afloat the zone's pirates are defeated: XP, resources and an item, the status bar's news and the
	/// summary screen, where her row counts the capture.
	/// </summary>

	[Fact]
	public void PresenceTakesThePirateTownAndDefeatingThePiratesIsRewarded ()
	{
		string o = "click UI Root/World Options/";
		// The Accept click becomes Challenge, five left arrows, a show of the label (checked below
		// for "50%") and then Accept.
		string script = Play.Zone.Replace(o + "Accept", o + "Challenge\nkey LeftArrow\nkey LeftArrow\nkey LeftArrow\nkey LeftArrow\nkey LeftArrow\n" +
			"show UI Root/World Options/Challenge/Label\n" + o + "Accept");
		string screen = Play.Run(script + "take QuestCapture\nnote\nhunt\nnote\nshow UI Root/Status Bar/Info\nshow UI Root/Summary/Panel\n", Veteran(), delegate ()
		{
			// mTown is static and the search only fills it when empty, so each run clears it.
			// Otherwise a town left over from another run would be reported.
			mTown = null;
			Play.Verb("note", Note);
			Play.Verb("hunt", Hunt);
			Play.Verb("take", Take);
		});

		Assert.Contains("World Options/Challenge/Label (0, 0, 0) \"50%\"", screen);
		// One line per note verb: before the hunt and after it.
		MatchCollection notes = Regex.Matches(screen, @"pirate town (.+) owner (\d+) defeated (\w+) items (\d+)\n");
		Assert.Equal(2, notes.Count);
		string town = notes[0].Groups[1].Value;
		Assert.Equal("0", notes[0].Groups[2].Value);
		Assert.Equal("False", notes[0].Groups[3].Value);
		int owner = int.Parse(notes[1].Groups[2].Value);		// the town changed hands: hers, or (liberated, a chance) a faction at peace with hers
		Assert.NotEqual(0, owner);
		// Faction 1 is hers, so the new owner must not be hostile to it.
		Assert.NotEqual("Hostile", Play.Call("GameConfig", "GetReaction", 1, owner).ToString());
		Assert.Equal("True", notes[1].Groups[3].Value);
		Assert.True(int.Parse(notes[1].Groups[4].Value) > int.Parse(notes[0].Groups[4].Value));		// the reward's item
		// Lazy gaps allow other lines in between but keep this order: the capture, the faction
		// gain, the XP, at most one resource line, and then one more gain line.
		Match won = Regex.Match(screen, "HUD " + Regex.Escape(town) + @": Captured Objective\n(.*\n)*?HUD Alice: \+2 Fac\d\n(.*\n)*?" +
			@"HUD Alice: \+\d+ \(XP\)\n(HUD Alice: \+\d+ \(\w\)[^\n]*\n)?HUD Alice: \+[^\n]+\n");
		Assert.True(won.Success);		// the capture's faction reward, then the pirates-defeated XP, resources and item
		Assert.Contains(QuestTests.Gain(screen, 0), screen);
		Assert.Contains("UI Root/Status Bar/Info (0, 0, 0) \"Pirates dead\"", screen);
		Assert.Contains("Summary/Panel/Container/Grid/Summary Row/Name (0, 0, 0) \"Alice\"", screen);
		// If no Capture cell matches, the empty group makes int.Parse throw. The test still fails,
		// but by that exception rather than by the assertion.
		Assert.True(int.Parse(Regex.Match(screen, "Grid/Summary Row/Capture \\S+ \\S+ \\S+ \"(\\d+)\"").Groups[1].Value) >= 1);
	}

	/// <summary>
	/// J21's embassy and contest: zone 9 (challenge 1) is the second faction's, and its pirates hold no town. The veteran of
	/// the first faction takes a bounty there and sinks its pirate, the last one afloat, which defeats the zone's pirates;
	/// back in that town's dock the zone's control offers an embassy, and once she accepts, the town is her faction's.
	/// Then she flies the second faction's flag (she carries it, and is its ally): her mouse over the zone's control, it
	/// offers to contest the area; accepted, the zone's other captain (Bob, joined) is asked to vote and, once the votes
	/// are in, the war starts and ends once her presence takes the embassy's town, the zone's last of another faction,
	/// with the summary screen.
	/// </summary>

	[Fact]
	public void AnEmbassyIsEstablishedAndTheZoneContested ()
	{
		string data = Veteran("9");
		string file = Path.Combine(data, "Players", "Alice.player");
		// The reputation line is inserted only after the world's faction line. The flag goes into
		// a new Inventory section appended after Equipment.
		File.WriteAllText(file, File.ReadAllText(file).Replace("faction = 1\n", "faction = 1\n\t\t\trep2 = 100.0\n") + "\tInventory\n" + ItemTests.Item("0", "Fac2 Flag", "Flag", "2"));
		const string contest = "UI Root/HUD/Zone Control/Contest";
		// The step verb writes "-- step", so the output splits into three parts: before the first
		// step, between the two steps, and after the second.
		string[] steps = Play.Run(Play.Zone.Replace("Zone 12", "Zone 9") + "take QuestPirate\nwait 3\nclear\nback\nshow " + contest + "\n" +
			"click " + contest + "\nshow UI Root/Dialog/Window/Title\nclick UI Root/Dialog/Window/Accept\nwait 1\nshow UI Root/Status Bar/Info\nowner\nstep\n" +
			"calm\nclick UI Root/HUD/Inventory\nclick UI Root/Windows/Inventory/Items/0\nclick UI Root/Windows/Inventory/Equipment/Flag\nclick UI Root/HUD/Inventory\n" +
			"join Bob\nbob StartVote\nclick UI Root/Dialog/Window/Cancel\nbob EndVote\nhover " + contest + "\nshow " + contest + "\nclick " + contest + "\nshow UI Root/Dialog/Window/Title\nclick UI Root/Dialog/Window/Accept\n" +
			"wait 16\nshow UI Root/HUD/Chat\nshow UI Root/Status Bar/Info\nhover UI Root/HUD/Zone Control\nwait 2\nshow UI Root/HUD/Zone Control/Label\nstep\nback\nwar\nowner\nshow UI Root/Status Bar/Info\nshow UI Root/Summary/Panel\n", data, delegate ()
		{
			Play.Verb("step", delegate (string s) { ((TextWriter)Play.Get("UnityEngine.Engine", "output")).WriteLine("-- step"); });
			Play.Verb("take", Take);
			Play.Verb("clear", Clear);
			Play.Verb("calm", delegate (string s)		// equipping in a fight is refused: she waits it out
			{
				// Up to 60 one-second waits for combat to end.
				for (int i = 0; i < 60 && ((dynamic)Play.Get("MyPlayer", "myShip")).isInCombat; ++i) Play.Call("UnityEngine.Engine", "Execute", "wait 1");
			});
			Play.Verb("war", delegate (string s)
			{
				// Up to 130 waits of 5 seconds for the contest to end.
				for (int i = 0; i < 130 && (bool)Play.Get("GameZone", "isContested"); ++i) Play.Call("UnityEngine.Engine", "Execute", "wait 5");
			});
			Play.Verb("back", delegate (string s) { Play.Call("UnityEngine.Engine", "Execute", SailTo(((dynamic)mOffer).respawnPos)); });
			Play.Verb("owner", delegate (string s) { ((TextWriter)Play.Get("UnityEngine.Engine", "output")).WriteLine("owner " + ((dynamic)mOffer).factionID); });
			Play.Verb("bob", Bob);
		}).Split("-- step");
		Assert.Contains("Zone Control/Contest/Label (0, 320, 0) \"Establish an Embassy\"", steps[0]);
		Assert.Contains("Dialog/Window/Title (0, 0, 0) \"Establish an Embassy\"", steps[0]);
		Assert.Matches("Status Bar/Info \\(0, 0, 0\\) \"Fac1 opened an embassy in \\w+\"", steps[0]);
		Assert.Contains("\nowner 1\n", steps[0]);

		Assert.Contains("Zone Control/Contest/Label (0, 320, 0) \"Contest the Area\"", steps[1]);
		Assert.Contains("Dialog/Window/Title (0, 0, 0) \"Contest the Area\"", steps[1]);
		Assert.Contains("to Bob: ContestResponse 1 -2\n", steps[1]);		// she voted against Bob's contest
		Assert.Contains("to Bob: StartVote 1\n", steps[1]);		// the other captain in the zone is asked
		Assert.Contains("Chat/Message (0, 0, 0) \"Sum: 2\"", steps[1]);		// her own vote, her rank with the second faction, carries it
		Assert.Contains("Status Bar/Info (0, 0, 0) \"Fac2 contests this zone: it is at war\"", steps[1]);
		Assert.Matches("Zone Control/Label \\S+ \\S+ \\S+ \"Contested zone: 9:\\d\\d\"", steps[1]);		// the war timer counts down
		Assert.Contains("\nowner 2\n", steps[2]);
		Assert.Contains("Status Bar/Info (0, 0, 0) \"The war is over: Fac2 holds the zone\"", steps[2]);
		Assert.Matches("Summary Row/Capture \\S+ \\S+ \\S+ \"[1-9]", steps[2]);
	}

	/// <summary>
	/// What Bob's client sends to the zone: "bob StartVote", his contest of it (Alice is asked) with his own vote, +1;
	/// "bob EndVote", its end (Alice's vote against it made the sum -1).
	/// </summary>

	static void Bob (string rfc)
	{
		dynamic bob = Play.Call("TNServerInstance", "FindJoined", "Bob");
		// The Target values are parsed by name at run time from the assembly TNServerInstance's
		// objects come from.
		System.Type target = ((object)bob).GetType().Assembly.GetType("TNet.Target");
		// The RFCs are addressed to the zone object's uid. That object is read from GameZone's
		// private static mInst through reflection. GameZone's type is resolved from the ship's
		// assembly.
		dynamic inst = ((object)Play.Get("MyPlayer", "myShip")).GetType().Assembly.GetType("GameZone")
			.GetField("mInst", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
		object all = System.Enum.Parse(target, "All"), others = System.Enum.Parse(target, "Others");
		// EndVote carries -1 and goes to everyone.
		if (rfc == "EndVote") Play.Call("TNServerInstance", "Send", (object)bob, (uint)inst.tno.uid, rfc, all, new object[] { -1 });
		else
		{
			// StartVote goes to the others, so Alice is asked. Bob's +1 is then sent as a separate
			// ContestResponse, after the start.
			Play.Call("TNServerInstance", "Send", (object)bob, (uint)inst.tno.uid, rfc, others, new object[] { (int)bob.id });
			Play.Call("TNServerInstance", "Send", (object)bob, (uint)inst.tno.uid, "ContestResponse", all, new object[] { (int)bob.id, 1 });
		}
	}

	/// <summary>
	/// Fires broadsides at the nearest pirate until the zone's pirates are defeated.
	/// </summary>

	static void Clear (string rest)
	{
		for (int i = 0; i < 200 && !(bool)Play.Get("GameZone", "piratesDefeated"); ++i) Chase();
	}

	/// <summary>
	/// One broadside at the nearest pirate; when it's far, she first sails to it by the chart (a straight line may cross
	/// land, and ramming the shore costs her hull).
	/// </summary>

	static void Chase ()
	{
		dynamic me = Play.Get("MyPlayer", "myShip"), foe = (me == null) ? null : Pirate();
		// 13 is the range Hold fires within. Farther than that, she closes in first.
		if (foe != null && (float)(foe.position - me.position).magnitude > 13f) Play.Call("UnityEngine.Engine", "Execute", SailTo(foe.position));
		CombatTests.Broadside("Alpha1 SkillNormalVolley");
	}

	/// <summary>
	/// J22's raids: once the veteran has defeated zone 9's pirates (its bounty's pirate was the last), none is afloat; the
	/// raid timer (25 to 35 minutes) brings pirate ships back, as the neighbouring zone to the north is the pirates'.
	/// </summary>

	[Fact]
	public void PirateRaidsStartOnTheirTimer ()
	{
		string screen = Play.Run(Play.Zone.Replace("Zone 12", "Zone 9") + "take QuestPirate\nwait 3\nclear\nraid\n", Veteran("9"), delegate ()
		{
			Play.Verb("take", Take);
			Play.Verb("clear", Clear);
			Play.Verb("raid", delegate (string s)
			{
				TextWriter output = (TextWriter)Play.Get("UnityEngine.Engine", "output");
				float start = (float)Play.Get("UnityEngine.Time", "time");
				output.WriteLine("pirate " + (Pirate() != null));
				// At most 45 waits of 60 seconds. Time is in seconds, so dividing by 60 gives
				// minutes: 1800 seconds reads 30.
				for (int i = 0; i < 45 && Pirate() == null; ++i) Play.Call("UnityEngine.Engine", "Execute", "wait 60");
				output.WriteLine(System.FormattableString.Invariant($"pirate {Pirate() != null} after {((float)Play.Get("UnityEngine.Time", "time") - start) / 60f}"));
			});
		});
		Match raid = Regex.Match(screen, "pirate False\n(.*\n)*?pirate True after ([\\d.]+)\n");
		Assert.True(raid.Success);
		// Checks are a minute apart, so the reported time can trail the raid's arrival by up to a
		// minute.
		Assert.InRange(float.Parse(raid.Groups[2].Value, CultureInfo.InvariantCulture), 24f, 40f);
	}

	/// <summary>
	/// J23's tower commission: in zone 21 (challenge 1, the first faction's with pirate towns) the veteran takes by
	/// presence the pirate town whose listing offers a tower and takes that commission there; she builds the tower from
	/// her ship near the town (trying spots until one takes it), which completes the commission with its reward.
	/// </summary>

	[Fact]
	public void ATowerBuiltNearTheTownCompletesItsCommission ()
	{
		string data = Veteran("21", "\t\tSkillBuildTower = \"K\"\n");
		string screen = Play.Run(Play.Zone.Replace("Zone 12", "Zone 21") + "siege QuestTower\nwait 2\ntowers\nbuild\nshow UI Root/Status Bar/Info\nwait 1\ntowers\n", data, delegate ()
		{
			Play.Verb("towers", delegate (string s)
			{
				dynamic list = Play.Get("GameBuilding", "list"), town = mOffer;
				int count = 0;
				// A tower counts if it is within 22 of the town. Build only clicks within 20, so
				// any tower it places is counted.
				for (int i = 0; i < list.size; ++i) if (list.buffer[i].name.StartsWith("Guard Tower") && list.buffer[i].factionID == 1 &&
					(list.buffer[i].position - town.position).magnitude < 22f) ++count;
				((TextWriter)Play.Get("UnityEngine.Engine", "output")).WriteLine("towers " + count);
			});
			Play.Verb("siege", Siege);
			Play.Verb("build", Build);
		});
		MatchCollection towers = Regex.Matches(screen, "\ntowers (\\d+)\n");
		// The second count must be exactly one more than the first: one tower from Build.
		Assert.Equal(int.Parse(towers[0].Groups[1].Value) + 1, int.Parse(towers[1].Groups[1].Value));
		Assert.Contains(QuestTests.Gain(screen, 0).Substring("HUD Alice: ".Length), screen);		// on the HUD, or the status bar in a fight
	}

	/// <summary>
	/// J23's subdue: the veteran, her cannons lighter (Damage 600: her gun crew's broadside, its balls landing at once,
	/// can't sink the pirate between the commission's checks for its surrender), takes Elderhaven (zone 21), whose listing
	/// offers the commission, and takes it; she sails by the chart toward the pirate it names and holds there, her gun crew
	/// wearing it down (no volley), until it surrenders. It follows her: she stays by it while either is in a fight (firing
	/// at the pirates that come abeam) and goes back to it when it falls behind; she mends her hull (her repair's key, and
	/// a click on her ship) and sails back to the town's dock, which completes it with its reward.
	/// </summary>

	[Fact]
	public void ASubduedPirateBroughtToTownCompletesItsCommission ()
	{
		string data = Veteran("21", "\t\tSkillRepair = \"R\"\n"), file = Path.Combine(data, "Players", "Alice.player");
		// Only the cannons carry "Damage = 1260"; the talent line "Damage = 5" does not match.
		File.WriteAllText(file, File.ReadAllText(file).Replace("Damage = 1260", "Damage = 600"));
		string screen = Play.Run(Play.Zone.Replace("Zone 12", "Zone 21") + "siege QuestSubdue\nwait 2\nsubdue\n", data, delegate ()
		{
			Play.Verb("siege", Siege);
			Play.Verb("subdue", delegate (string s)
			{
				dynamic me = Play.Get("MyPlayer", "myShip");
				System.Type type = ((object)me).GetType().Assembly.GetType("QuestSubdue");

				// QuestSubdue stays on her ship while the commission runs. Its removal ends the
				// loop, which is capped at 400 passes.
				for (int i = 0; i < 400 && me.GetComponent(type) != null; ++i)
				{
					dynamic foe = me.GetComponent(type).targetUnit;
					// subdueStage 1 is taken as the pirate's surrender.
					bool subdued = me.GetComponent(type).subdueStage == 1;
					float dist = (foe == null) ? 0f : (float)(foe.position - me.position).magnitude;
					if (dist > 15f) Play.Call("UnityEngine.Engine", "Execute", Toward(me, foe.position));
					else if (!subdued || (bool)foe.isInCombat || (bool)me.isInCombat) Hold(me, subdued ? Pirate() : null);
					else
					{
						// At most 30 passes until health reaches 0.9. Every fifth pass (k = 0, 5,
						// ..., 25) presses the repair key and clicks her own position; the others
						// hold for 2 seconds.
						for (int k = 0; k < 30 && (float)me.health < 0.9f; ++k)
						{
							if (k % 5 == 0) Play.Call("UnityEngine.Engine", "Execute", "key R");
							Play.Call("UnityEngine.Engine", "Execute", (k % 5 == 0) ? string.Format(CultureInfo.InvariantCulture, "click-at {0} {1}", (float)me.position.x, (float)me.position.z) : "hold Space 2");
						}
						// Only one leg toward the berth per pass. The loop then re-checks the
						// distance, so she goes back for the pirate if it falls behind.
						Play.Call("UnityEngine.Engine", "Execute", Toward(me, Berth(mOffer)));
						Play.Call("UnityEngine.Engine", "Execute", "hold Space 2");
					}
				}
			});
		});
		Assert.Matches("HUD [^:\n]+: Surrender\\d\n", screen);
		Assert.Contains(QuestTests.Gain(screen, 0).Substring("HUD Alice: ".Length), screen);
	}

	/// <summary>
	/// J23's smuggling: in a world at war (its PvP option: any faction may take any town), the veteran takes by presence
	/// Amberford (zone 29, all the pirates'), whose listing offers the commission, and takes it; sailing as a pirate, she
	/// reaches its target town, which completes it with its reward.
	/// </summary>

	[Fact]
	public void SmuggledGoodsReachTheirTown ()
	{
		string screen = Play.Run(AtWar("29") + "siege QuestSmuggle\nsmuggle\n", Veteran("29"), delegate ()
		{
			Play.Verb("siege", Siege);
			Play.Verb("smuggle", s => Play.Call("UnityEngine.Engine", "Execute", SailTo(Berth(Play.Call("GameTown", "Find", Attached("QuestSmuggle").target)))));
		});
		Assert.Contains(QuestTests.Gain(screen, 0), screen);
	}

	/// <summary>
	/// J23's colonists: in a world at war, the veteran takes Blackpoint (zone 40, all the pirates') by presence and its
	/// colonists' commission; she waits out the fight there (firing at the pirates that come abeam: Build Town is a
	/// peaceful skill), then Build Town shows her the free spots for a town; she sails to the nearest (a pirate tower
	/// watches it, but the skill is on), marks it, and the name she types founds the town there, which completes it with
	/// its reward.
	/// </summary>

	[Fact]
	public void ColonistsFoundTheirTown ()
	{
		string screen = Play.Run(AtWar("40") + "siege QuestColonists\ncalm\nkey H\nspot\nwait 0.5\nclick Game Root/Ground Target(Clone)\n" +
			"click UI Root/Windows/Create Town/Town Name\ntype Newport\nwait 1\n", Veteran("40", "\t\tSkillBuildTown = \"H\"\n"), delegate ()
		{
			Play.Verb("siege", Siege);
			Play.Verb("calm", delegate (string s)
			{
				for (int i = 0; i < 400 && ((dynamic)Play.Get("MyPlayer", "myShip")).isInCombat; ++i) Hold(Play.Get("MyPlayer", "myShip"), Pirate());
			});
			Play.Verb("spot", delegate (string s)
			{
				dynamic spots = ((dynamic)Play.Get("ProceduralTowns", "instance")).spots, me = Play.Get("MyPlayer", "myShip"), spot = null;
				for (int i = 0; i < spots.size; ++i) if (spot == null || (spots.buffer[i].pos - me.position).sqrMagnitude < (spot.pos - me.position).sqrMagnitude) spot = spots.buffer[i];
				// At most five legs to the spot's sea node, until she is within 8 of the spot.
				for (int i = 0; i < 5 && (float)(spot.pos - me.position).magnitude > 8f; ++i) Play.Call("UnityEngine.Engine", "Execute", SailTo(spot.seaNode.pos));
				Play.Call("UnityEngine.Engine", "Execute", "hold Space 1");
			});
		});
		Assert.Contains(QuestTests.Gain(screen, 0), screen);
	}

	/// <summary>
	/// J23's raid and small boss, and the raid's mistake: in a world at war the veteran takes Stonehold (zone 27) and its
	/// raid commission, and stays in its dock until a pirate is in sight (unseen, the raid's pirates can't be fought and take
	/// no town). Then she leaves the town to them and sails to Blackpoint: the pirates take Stonehold back, which fails the
	/// raid. She takes Blackpoint and its commission for a pirate captain, and holds its dock till the captain comes; she
	/// turns her broadside to it and sinks it, which completes that commission.
	/// </summary>

	[Fact]
	public void LosingTheRaidedTownFailsTheRaidAndTheCaptainSunkCompletesTheSmallBoss ()
	{
		string screen = Play.Run(AtWar("27") + "siege QuestRaid\nmeet\nguard QuestRaid\nsiege QuestSmallBoss\nsink\n", Veteran("27"), delegate ()
		{
			Play.Verb("siege", Siege);
			Play.Verb("guard", Guard);
			Play.Verb("meet", delegate (string s)
			{
				for (int i = 0; i < 300; ++i)
				{
					dynamic me = Play.Get("MyPlayer", "myShip"), foe = Pirate();
					// Only a pirate the player has discovered counts; it must also be within 18.
					if (foe != null && foe.discoveredByPlayer && (float)(foe.position - me.position).magnitude < 18f) break;
					Play.Call("UnityEngine.Engine", "Execute", "hold Space 1");
				}
				Play.Call("UnityEngine.Engine", "Execute", SailTo(Berth(Play.Call("GameTown", "Find", "Blackpoint"))));
			});
			Play.Verb("sink", delegate (string s)
			{
				// Ends when her ship is gone, the commission is gone, or after 3600 passes.
				for (int i = 0; i < 3600 && Play.Get("MyPlayer", "myShip") != null && Attached("QuestSmallBoss") != null; ++i)
				{
					dynamic me = Play.Get("MyPlayer", "myShip"), foe = Play.Call("GameUnit", "Find", (string)Attached("QuestSmallBoss").target);
					if (foe != null && (float)(foe.position - me.position).magnitude < 13f) CombatTests.Broadside("Alpha1 SkillNormalVolley");
					else Hold(me, Pirate());
				}
			});
		});
		Assert.Contains("HUD Alice: Quest failed: Defend Stonehold from a raid", screen);
		Assert.Matches("HUD Captain [^:\n]+: -\\d+\nHUD Alice: \\+\\d+ \\(XP\\)\nHUD Alice: \\+\\d Fac1\nHUD Alice: \\+\\d+ \\(XP\\)\n", screen);		// sunk, then the commission's XP
	}

	/// <summary>
	/// J23's raid: in a world at war the veteran takes Stonehold (zone 27) and its raid commission; she holds her ship in
	/// its dock, firing at the pirates of the raid as they come, until the last is sunk, which completes it with its reward.
	/// </summary>

	[Fact]
	public void ARaidFoughtOffCompletesItsCommission ()
	{
		string screen = Play.Run(AtWar("27") + "siege QuestRaid\nguard QuestRaid\nshow UI Root/Status Bar/Info\n", Veteran("27"), delegate ()
		{
			Play.Verb("siege", Siege);
			Play.Verb("guard", Guard);
		});
		Assert.Contains(QuestTests.Gain(screen, 0).Substring("HUD Alice: ".Length), screen);		// on the HUD, or the status bar while the town's window is open
	}

	/// <summary>
	/// Holds her ship where it is, firing a volley (key and click) at any pirate ship that comes abeam, until her
	/// commission of the type is gone (done, failed, or lost with her ship).
	/// </summary>

	static void Guard (string type)
	{
		for (int i = 0; i < 3600 && Play.Get("MyPlayer", "myShip") != null && Attached(type) != null; ++i) Hold(Play.Get("MyPlayer", "myShip"), Pirate());
	}

	/// <summary>
	/// The lines that create a world at war (its PvP option) and play the zone.
	/// </summary>

	static string AtWar (string zone)
	{
		string o = "click UI Root/World Options/";
		// The PvP click is inserted just before Accept, then the zone is swapped.
		return Play.Zone.Replace(o + "Accept", o + "PvP\n" + o + "Accept").Replace("Zone 12", "Zone " + zone);
	}

	/// <summary>
	/// The player's quest of the type, or null.
	/// </summary>

	static dynamic Attached (string type)
	{
		dynamic me = Play.Get("MyPlayer", "myShip");
		// The quest type is resolved by name from the game's assembly. GetComponent gives null
		// when she has none.
		return me.GetComponent(((object)me).GetType().Assembly.GetType(type));
	}

	/// <summary>
	/// Sails into the dock of the last listed pirate town that offers a commission of the type and stays until her presence
	/// takes the town; then takes the commission.
	/// </summary>

	static void Siege (string type)
	{
		dynamic towns = Play.Get("GameTown", "list");
		mOffer = null;

		for (int i = 0; i < towns.size; ++i)
			foreach (dynamic quest in towns.buffer[i].quests) if (quest.data.name == type && towns.buffer[i].factionID == 0) mOffer = towns.buffer[i];
		dynamic town = mOffer;
		Play.Call("UnityEngine.Engine", "Execute", SailTo(Berth(town)));
		// She holds for at most 300 seconds, until the town's faction changes.
		for (int i = 0; i < 300 && town.factionID == 0; ++i) Play.Call("UnityEngine.Engine", "Execute", "hold Space 1");
		Accept(town, type);
	}

	/// <summary>
	/// Opens the town's window (she is in its dock) and takes its commission of the type; the town is kept in mOffer.
	/// </summary>

	static void Accept (dynamic town, string type)
	{
		// Trim drops the trailing newline, so no empty line is executed. Each line runs as its own
		// step.
		foreach (string line in ("click " + town.name + "\nwait 1\n" + QuestTests.Take(type)).Trim().Split('\n')) Play.Call("UnityEngine.Engine", "Execute", line);
		// Kept so later verbs (back, owner, towers, the berth) use the town where the commission
		// was taken.
		mOffer = town;
	}

	/// <summary>
	/// The tower's key, then a click on a spot near the ship and within 20 of the commission's town, spot after spot until
	/// the commission is done (the ship says why a spot won't do: too far, blocked, invalid).
	/// </summary>

	static void Build (string rest)
	{
		dynamic town = mOffer, me = Play.Get("MyPlayer", "myShip");
		System.Type tower = ((object)me).GetType().Assembly.GetType("QuestTower");

		// Rings of radius 2, 4, 6, 8 and 10, with a spot every 20 degrees, 18 per ring. The search
		// stops as soon as the QuestTower component is gone. For example, r = 10 and a = 90 clicks
		// 10 along z from her.
		for (int r = 2; r <= 10 && me.GetComponent(tower) != null; r += 2)
		{
			for (int a = 0; a < 360 && me.GetComponent(tower) != null; a += 20)
			{
				float x = (float)me.position.x + r * (float)System.Math.Cos(a * System.Math.PI / 180.0);
				float z = (float)me.position.z + r * (float)System.Math.Sin(a * System.Math.PI / 180.0);
				float dx = x - (float)town.position.x, dz = z - (float)town.position.z;
				// 400 is 20 squared. Spots farther than 20 from the town are skipped before the
				// key is pressed.
				if (dx * dx + dz * dz > 400f) continue;
				Play.Call("UnityEngine.Engine", "Execute", "key K");
				Play.Call("UnityEngine.Engine", "Execute", string.Format(CultureInfo.InvariantCulture, "click-at {0} {1}", x, z));
			}
		}
	}

	/// <summary>
	/// J15 IWIN: after ten minutes in combat (the veteran holds her ship in a pirate town's dock in a zone of challenge 8,
	/// and sails back there if she is sunk) the skill is given; used, it costs its resources and hurts the hostile ships in sight, and it is gone.
	/// </summary>

	[Fact]
	public void TenMinutesOfCombatGiveIwin ()
	{
		string screen = Play.Run(Play.Zone.Replace("Zone 12", "Zone 35") + "stay\nbar\nkey I\nwait 2\nbar\n", Veteran("35"), delegate ()
		{
			Play.Verb("stay", delegate (string s)
			{
				dynamic towns = Play.Get("GameTown", "list"), me = Play.Get("MyPlayer", "myShip"), town = null;

				for (int i = 0; i < towns.size; ++i)
				{
					dynamic t = towns.buffer[i];
					// The pirate town chosen is the one whose dock position is nearest her.
					if (t.factionID == 0 && (town == null || (t.dockPos - me.position).sqrMagnitude < (town.dockPos - me.position).sqrMagnitude)) town = t;
				}
				dynamic at = Berth(town);
				// The berth is fixed, so the sail line is built once.
				string sail = SailTo(at);

				for (int i = 0; i < 120 && !Has("SkillIWIN"); ++i)
				{
					me = Play.Get("MyPlayer", "myShip");		// back from her respawn town, if she was sunk
					// Farther than 12 from the berth she sails back; otherwise she holds for 10
					// seconds. 120 passes bound the wait.
					Play.Call("UnityEngine.Engine", "Execute", ((me.position - at).magnitude > 12f) ? sail : "hold Space 10");
				}
			});
			Play.Verb("bar", s => ((TextWriter)Play.Get("UnityEngine.Engine", "output")).WriteLine("IWIN on the bar " + Has("SkillIWIN")));
		});
		Assert.Matches("HUD Alice: IWIN ready\n(.*\n)*?IWIN on the bar True\n", screen);
		Match used = Regex.Match(screen, "IWIN on the bar True\n((.*\n)*?)IWIN on the bar False\n");
		Assert.True(used.Success);
		Assert.Matches("HUD Alice: Die\n", used.Groups[1].Value);
		// Using the skill is expected to cost wood, stone and powder, in that order on one line.
		Assert.Matches("HUD Alice: -\\d+ \\(W\\)  -\\d+ \\(S\\)  -\\d+ \\(P\\)", used.Groups[1].Value);
		// The negative lookahead requires damage on a unit other than Alice.
		Assert.Matches("HUD (?!Alice:)[^:\n]+: (\\* )?-\\d+", used.Groups[1].Value);
	}

	/// <summary>
	/// Whether her ship has the skill.
	/// </summary>

	static bool Has (string skill)
	{
		dynamic me = Play.Get("MyPlayer", "myShip");
		return me.GetComponent(((object)me).GetType().Assembly.GetType(skill)) != null;
	}
}
