using System;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>
/// J18-J20: the town window, commissions and the towns' economy.
/// </summary>

public class TownTests
{
	/// <summary>
	/// Dock at the town and open its window, with the inventory beside it.
	/// </summary>

	const string Open = "click UI Root/Clickable UI Target\nclick UI Root/HUD/Inventory\nshow UI Root/Windows/Town\n";

	/// <summary>
	/// The verbs of the runs: "step" marks the end of a step on the screen; "then PATTERN => LINE" reads the screen as the
	/// player does (the town's goods and quests change from one run to the next): it runs the line (its " ; " parts one
	/// after the other) with $1... taken from the last match of the pattern on the screen so far.
	/// </summary>

	static void Then ()
	{
		Play.Verb("then", delegate (string rest)
		{
			// The rest must hold " => ", or parts[1] is missing; only the first two parts are
			// used, so a line that itself contains " => " is cut there.
			string[] parts = rest.Split(new string[] { " => " }, StringSplitOptions.None);
			string screen = Play.Get("UnityEngine.Engine", "output").ToString();
			// RightToLeft makes the single match found the last one on the screen, so the pattern
			// reads the latest state of the window rather than the first time it showed.
			Match m = new Regex(parts[0], RegexOptions.RightToLeft).Match(screen);
			// With no match, the line that runs carries the pattern's text instead of a click on
			// an empty $1.
			string lines = m.Success ? m.Result(parts[1]) : "then: nothing matches " + parts[0];
			// Each " ; " part runs in order, after $1... have been filled in, so one matched name
			// can drive several clicks.
			foreach (string line in lines.Split(" ; ")) Play.Call("UnityEngine.Engine", "Execute", line);
		});
		// Callers split the output on this marker, so steps[k] is all the screen written since the
		// k-th "step".
		Play.Verb("step", delegate (string rest) { ((TextWriter)Play.Get("UnityEngine.Engine", "output")).WriteLine("-- step"); });
		Play.Verb("chart", Chart);
	}

	/// <summary>
	/// What the rumours and the chart tell the player: "trade RES A AX AZ B BX BZ", a good that town A produces and town B
	/// demands, with the places of their docks (the docked town's own goods first).
	/// </summary>

	static void Chart (string rest)
	{
		dynamic towns = Play.Get("GameTown", "list");
		object docked = Play.Get("MyPlayer", "dockedTown");

		for (int pass = 0; pass < 2; ++pass)
		{
			for (int a = 0; a < towns.size; ++a)
			{
				dynamic ta = towns.buffer[a];
				// Pass 0 takes only the docked town as the producer and pass 1 the others, which
				// puts a trade from the docked town first.
				if ((pass == 0) != (ta == docked)) continue;

				for (int b = 0; b < towns.size; ++b)
				{
					dynamic tb = towns.buffer[b];
					if (a == b) continue;

					foreach (dynamic p in ta.production.buffer)
					{
						// The whole buffer is walked, not just up to its size, so empty slots come
						// through as null and are skipped here.
						if (p == null || p.count < 1 || tb.GetDemand(p.name) < 1) continue;
						dynamic pa = ta.dock.respawn.position, pb = tb.dock.respawn.position;
						((TextWriter)Play.Get("UnityEngine.Engine", "output")).WriteLine(FormattableString.Invariant(
							$"trade {p.name} {ta.name} {pa.x} {pa.z} {tb.name} {pb.x} {pb.z}"));
						// Only the first trade found is written; with none, the chart writes
						// nothing and a later "then trade" finds no match.
						return;
					}
				}
			}
		}
	}

	/// <summary>
	/// Change the player's saved file (Players/Alice.player, read with the last run's DataNode) as a player with that
	/// history would have it.
	/// </summary>

	static void EditPlayer (string data, Action<dynamic> edit)
	{
		string path = Path.Combine(data, "Players", "Alice.player");
		dynamic player = Play.Call("TNet.DataNode", "Read", (object)File.ReadAllBytes(path));
		edit(player);
		// File.Create truncates, so the edited node replaces the whole file with no bytes left
		// over from the old one.
		using (BinaryWriter writer = new BinaryWriter(File.Create(path))) player.Write(writer, false);
	}

	/// <summary>
	/// A data folder whose captain has 5000 gold and sails Ship2 (three cargo slots).
	/// </summary>

	static string TraderOfShip2 ()
	{
		string data = Play.NewData();
		// One run first, so the data folder holds a saved Alice.player for EditPlayer to read.
		Play.Run(Play.Zone, data);
		EditPlayer(data, delegate (dynamic p)
		{
			p.GetChild("Resources", true).SetChild("gold", 5000);
			p.SetChild("ship", "Ship2");
			// The ship is also unlocked along with being set on the player.
			p.GetChild("Unlocks", true).SetChild("Ship2", true);
		});
		return data;
	}

	/// <summary>
	/// The last number of the pattern's first group on the screen (gold shows as "(G) 4,897").
	/// </summary>

	static int Last (string screen, string pattern)
	{
		MatchCollection all = Regex.Matches(screen, pattern);
		// With no match, the assertion fails and names the pattern, instead of an index error on
		// an empty collection.
		Assert.NotEmpty(all);
		// Commas are dropped before parsing, so "(G) 4,897" reads as 4897.
		return int.Parse(all[all.Count - 1].Groups[1].Value.Replace(",", ""));
	}

	const string Gold = "show UI Root/HUD/Resource gold\n";
	/// <summary>
	/// The group takes the digits and commas only; Last removes the commas.
	/// </summary>
	const string GoldShown = "Resource gold \\(0, 0, 0\\) \"\\(G\\) ([\\d,]+)\"";

	[Fact]
	public void TownWindowTradesCargoItemsShipsAndTheName ()
	{
		string data = Play.NewData();
		Play.Run(Play.Zone, data);
		EditPlayer(data, delegate (dynamic p) { p.GetChild("Resources", true).SetChild("gold", 5000); });

		// A captain with 5000 gold: the world's towns can't be renamed (but by an admin). She buys a shipment at the
		// production price and sells it back, buys an item and sells it, buys a ship, and renames a private region's town
		string[] steps = Play.Run(Play.Zone + Open + "click UI Root/Windows/Town/Edit\nshow UI Root/Status Bar/Info\nstep\n" +
			"then Inventory/(\\w+)/Modifier \\S+ \\S+ \\S+ \"[1-9] => click UI Root/Windows/Town/Inventory/$1/Buy Sell\n" +
			"show UI Root/Status Bar/Info\n" + Gold + "step\n" +
			"click UI Root/Windows/Inventory/Equipment/Cargo0\nclick UI Root/Windows/Town/Shop/24\n" + Gold + "step\n" +
			"click UI Root/Windows/Town/Shop/0\nclick UI Root/Windows/Inventory/Items/0\n" + Gold + "show UI Root/Windows/Inventory/Items/0\nstep\n" +
			"click UI Root/Windows/Inventory/Items/0\nclick UI Root/Windows/Town/Shop/24\n" + Gold + "show UI Root/Windows/Inventory/Items/0\nstep\n" +
			"click UI Root/Windows/Town/Ships/Ship1\nwait 1\n" + Gold + "step\n" +
			Play.Instance("Questing | Trading") + Open + "click UI Root/Windows/Town/Edit\ntype Newport\n" +
			"show UI Root/Windows/Town/Edit Label\nshow UI Root/Status Bar/Info\n" + Gold + "show Game Root\n", data, Then).Split("-- step");

		Assert.Contains("Status Bar/Info (0, 0, 0) \"Only an administrator can do this here\"", steps[0]);
		Match bought = Regex.Match(steps[1], "Bought Shipment of (Res\\d+) for \\(G\\) (\\d+)");
		int price = int.Parse(bought.Groups[2].Value);
		// The price paid is the one the row showed before buying.
		Assert.Matches("Inventory/" + bought.Groups[1].Value + "/Price \\S+ \\S+ \\S+ \"\\(G\\) " + price + "\"", steps[0]);
		Assert.Equal(5000 - price, Last(steps[1], GoldShown));
		// Selling back pays 75% of the price, rounded to even at .5. For example, a price of 120
		// gives 5000 - 120 + 90 = 4970, and a price of 6 pays back 4, not 5.
		Assert.Equal(5000 - price + (int)Math.Round(price * 0.75), Last(steps[2], GoldShown));

		// The sprite of shop slot 0 must turn up in inventory slot 0, which ties the bought item
		// to the shop slot clicked.
		string sprite = Regex.Match(steps[0], "Shop/0/Item Icon \\S+ \\S+ \\S+ sprite: ([^\n]+)").Groups[1].Value;
		Assert.Contains("Inventory/Items/0/Item Icon (0, 0, 0) sprite: " + sprite, steps[3]);
		Assert.True(Last(steps[3], GoldShown) < Last(steps[2], GoldShown));
		Assert.DoesNotContain("Items/0/Item Icon", steps[4]);
		Assert.True(Last(steps[4], GoldShown) > Last(steps[3], GoldShown));
		// Buying Ship1 costs exactly 500.
		Assert.Equal(Last(steps[4], GoldShown) - 500, Last(steps[5], GoldShown));

		Assert.Matches("Ships/Ship1/Price \\S+ \\S+ \\S+ \"Current\"", steps[6]);
		// The renaming's cost is read from the status bar's "-N (G)", then checked against the
		// Edit label and the drop in gold.
		int cost = Last(steps[6], "Status Bar/Info \\S+ \\S+ \\S+ \"-(\\d+) \\(G\\)\"");
		Assert.Contains("Edit Label (0, 0, 0) \"Renaming costs (G) " + cost + "\"", steps[6]);
		Assert.Equal(Last(steps[5], GoldShown) - cost, Last(steps[6], GoldShown));
		Assert.Contains("Game Root/Newport (", steps[6]);
	}

	[Fact]
	public void BuyingIsRefusedWithTooLittleGoldOrAReputationBelowMinusOne ()
	{
		// A new captain's 100 gold don't buy a ship of 500
		string data = Play.NewData();
		string screen = Play.Run(Play.Zone + Open + "click UI Root/Windows/Town/Ships/Ship1\nshow UI Root/Status Bar/Info\n" + Gold +
			"show UI Root/Windows/Town/Ships\n", data);
		// A new data folder's captain starts with 100 gold, and the refused purchase leaves it at
		// 100 with Ship0 still current.
		Assert.Contains("Status Bar/Info (0, 0, 0) \"Costs (G) 500, you have (G) 100\"", screen);
		Assert.Equal(100, Last(screen, GoldShown));
		Assert.Contains("Ships/Ship0/Price (0, 0, 0) \"Current\"", screen);

		// A captain who fell to -5 with the town's faction gets no item from its shop, whatever the gold
		EditPlayer(data, delegate (dynamic p)
		{
			p.GetChild("Resources", true).SetChild("gold", 5000);
			// The reputation is written as a float into the first saved world.
			p.GetChild("Worlds").children[0].SetChild("rep1", -5f);
		});
		screen = Play.Run(Play.Zone + Open + "click UI Root/Windows/Town/Shop/0\nclick UI Root/Windows/Inventory/Items/0\n" + Gold +
			"show UI Root/Windows/Inventory/Items\nshow UI Root/Windows/Town/Shop/0\n", data);
		// Gold at 5000 means the refusal took nothing, and the item stays in the shop.
		Assert.Equal(5000, Last(screen, GoldShown));
		Assert.DoesNotContain("Items/0/Item Icon", screen);
		Assert.Contains("Town/Shop/0/Item Icon", screen);
	}

	[Fact]
	public void CommissionIsTakenFromTheListing ()
	{
		// The pattern's last match picks the last quest in the listing; with null data the run
		// starts from a new captain.
		string[] steps = Play.Run(Play.Zone + Open + "then Quests/(\\w+)/Summary => click UI Root/Windows/Town/Quests/$1\n" +
			"show UI Root/Dialog/Window\nstep\nclick UI Root/Dialog/Window/Accept\nshow UI Root/Windows/Town\n" +
			"show UI Root/Windows/Inventory/Equipment/Cargo0\n", null, Then).Split("-- step");

		// The offer describes the last quest of the listing, naming the town that offers it; once accepted, its item rides
		// in the cargo and the listing loses it
		string town = Regex.Match(steps[0], "Town Name \\S+ \\S+ \\S+ \"([^\"]+)\"").Groups[1].Value;
		int listed = Last(steps[0], "Quest Count \\S+ \\S+ \\S+ \"(\\d+)\"");
		Assert.Contains("Dialog/Window/Title (0, 0, 0) \"Commission Offer\"", steps[0]);
		Assert.Matches("Dialog/Window/Reward Text \\(0, 0, 0\\) \"[^\"]*" + Regex.Escape(town), steps[0]);
		// Accepting removes exactly one quest from the count.
		Assert.Equal(listed - 1, Last(steps[1], "Quest Count \\S+ \\S+ \\S+ \"(\\d+)\""));
		Assert.Matches("Equipment/Cargo0/Item Icon \\S+ \\S+ \\S+ sprite: Item - ", steps[1]);
	}

	[Fact]
	public void SoldOutProductionReturnsAfterItsCooldown ()
	{
		// A captain sailing Ship2 (three cargo slots) buys all of one of the town's goods
		string data = TraderOfShip2();
		const string buy = "click UI Root/Windows/Town/Inventory/$1/Buy Sell";
		// A stock of 1 to 3 is emptied by three buys, which Ship2's three cargo slots can hold.
		string[] steps = Play.Run(Play.Zone + Open +
			"then Inventory/(\\w+)/Modifier \\S+ \\S+ \\S+ \"[1-3]\" => " + buy + " ; " + buy + " ; " + buy + "\n" +
			"show UI Root/Status Bar/Info\nshow UI Root/Windows/Town/Inventory\nstep\nwait 185\nshow UI Root/Windows/Town/Inventory\n", data, Then).Split("-- step");

		// Sold out, it comes back one shipment at a time, three minutes later
		string res = Regex.Match(steps[0], "Inventory/(\\w+)/Modifier \\S+ \\S+ \\S+ \"\\(x\\)\"").Groups[1].Value;
		Assert.Contains("Bought Shipment of " + res, steps[0]);
		// After the cooldown, exactly one shipment has come back.
		Assert.Matches("Inventory/" + res + "/Modifier \\S+ \\S+ \\S+ \"1\"", steps[1]);
	}

	/// <summary>
	/// J20: a town's commissions and shop are drawn anew on their timer (15 to 25 minutes for a lone player): after 25
	/// minutes the window lists other ones. The captain waits in a private questing region, where no pirates sink her.
	/// </summary>

	[Fact]
	public void TheShopAndCommissionsResetOnTheirTimer ()
	{
		const string look = "click UI Root/Clickable UI Target\nshow UI Root/Windows/Town/Quests\nshow UI Root/Windows/Town/Shop\nstep\n";
		// 1510 seconds is 25 minutes and 10 seconds, just past the timer's upper bound of 25
		// minutes.
		string[] steps = Play.Run(Play.Zone + Play.Instance("Questing | Trading") + look + "wait 1510\n" + look, null, Then).Split("-- step");
		string before = Listing(steps[0]), after = Listing(steps[1]);
		// Both listings must hold entries, so NotEqual can't pass on two empty strings.
		Assert.Contains("Quests/Quest", before);
		Assert.Contains("Shop/0/Item Icon", after);
		Assert.NotEqual(before, after);
	}

	/// <summary>
	/// J20: a captain of Ship2 (three cargo slots) reads the chart of a private questing region for a town whose wants she
	/// can meet: all of its demand, or as many shipments as it needs tasks to grow; she buys them where they're made and
	/// sells them there.
	/// </summary>

	[Fact]
	public void ATownWhoseDemandIsMetGrows ()
	{
		string data = TraderOfShip2();
		string[] steps = Play.Run(Play.Zone + Play.Instance("Questing | Trading") + "supply\n", data, delegate ()
		{
			Then();
			Play.Verb("supply", Supply);
		}).Split("-- step");

		// Each shipment sold at the demand is a task done; the last of its tasks, or of its demand, grows the town by a size
		Match before = Regex.Match(steps[0], "Town Info \\S+ \\S+ \\S+ \"Size (\\d+) of", RegexOptions.RightToLeft);
		Assert.True(before.Success);
		Assert.Matches("Town Info \\S+ \\S+ \\S+ \"Size " + (int.Parse(before.Groups[1].Value) + 1) + " of", steps[1]);
	}

	/// <summary>
	/// The trips that grow a town: the shipments of its demand that the other towns make, bought where they are made (the
	/// docked town first), three at a time (Ship2's cargo), each load sold at the town, whose window shows before the first
	/// sale and after the last.
	/// </summary>

	static void Supply (string rest)
	{
		dynamic towns = Play.Get("GameTown", "list");
		object docked = Play.Get("MyPlayer", "dockedTown");
		string best = null;

		for (int t = 0; t < towns.size; ++t)
		{
			dynamic town = towns.buffer[t];
			// Each load is the dock lines of its maker plus one buy click; there is one load per
			// shipment.
			System.Collections.Generic.List<(string dock, string buy)> loads = new System.Collections.Generic.List<(string dock, string buy)>();
			bool all = true;

			for (int d = 0; d < town.demand.size; ++d)
			{
				dynamic want = town.demand.buffer[d];
				int need = want.count;

				// Pass 0 takes only the docked town as maker, so its shipments come first and need
				// no sailing.
				for (int pass = 0; pass < 2; ++pass)
				{
					for (int s = 0; s < towns.size; ++s)
					{
						dynamic maker = towns.buffer[s];
						if (s == t || (pass == 0) != (maker == docked)) continue;

						for (int r = 0; r < maker.production.size; ++r)
						{
							dynamic made = maker.production.buffer[r];
							if (made.name != want.name) continue;
							// Loads stop once the demand's count is covered; whatever makers lack
							// stays in need.
							for (int i = 0; i < made.count && need > 0; ++i, --need)
								loads.Add((Dock(maker), " ; click UI Root/Windows/Town/Inventory/" + want.name + "/Buy Sell"));
						}
					}
				}
				// all stays true only if every demand could be covered in full.
				if (need > 0) all = false;
			}
			// A town is skipped if nothing it wants is made elsewhere, or if its demand can't be
			// met and the loads don't reach tasksNeeded.
			if (loads.Count == 0 || (!all && loads.Count < town.tasksNeeded)) continue;
			// When short of the full demand, the trip keeps only the first tasksNeeded loads, the
			// fewest that grow the town.
			if (!all) loads.RemoveRange(town.tasksNeeded, loads.Count - town.tasksNeeded);
			string trip = "";

			// Loads go three to a trip, matching Ship2's cargo. For example, 7 loads make trips of
			// 3, 3 and 1.
			for (int first = 0; first < loads.Count; first += 3)
			{
				int count = Math.Min(3, loads.Count - first);
				// A trip's first load always sails; a later load skips the sail when its maker is
				// the same as the previous load's.
				for (int i = first; i < first + count; ++i) trip += (i > first && loads[i].dock == loads[i - 1].dock ? "" : loads[i].dock) + loads[i].buy;
				trip += Dock(town);
				// Only the first arrival shows the window and ends a step, so steps[0] holds the
				// size before any sale and steps[1] the size after the last.
				if (first == 0) trip += " ; click UI Root/HUD/Inventory ; show UI Root/Windows/Town ; step";
				// The sell clicks use slots 0 to count-1, matching the loads just bought.
				for (int i = 0; i < count; ++i) trip += " ; click UI Root/Windows/Inventory/Equipment/Cargo" + i + " ; click UI Root/Windows/Town/Shop/24";
			}
			// Each Dock adds one " sail ", so the chosen trip has the fewest sailings; on a tie,
			// the earlier town stays.
			if (best == null || Regex.Matches(trip, " sail ").Count < Regex.Matches(best, " sail ").Count) best = trip + " ; show UI Root/Windows/Town";
		}

		if (best != null)
		{
			// Substring(3) drops the leading " ; " that every Dock line and buy line starts with.
			foreach (string line in best.Substring(3).Split(" ; ")) Play.Call("UnityEngine.Engine", "Execute", line);
		}
		else if (rest.Length < 6)
		{
			// None of the region's towns can be supplied: the captain leaves for another private region (six at most)
			string leave = "click UI Root/HUD/Instance\nclick UI Root/Dialog/Window/Accept\nwait 3\n";
			// Trim drops the trailing newline, so no empty line runs.
			foreach (string line in (leave + Play.Instance("Questing | Trading")).Trim().Split('\n')) Play.Call("UnityEngine.Engine", "Execute", line);
			Supply(rest + "x");
		}
	}

	/// <summary>
	/// The lines sailing to the town's dock and opening its window.
	/// </summary>

	static string Dock (dynamic town)
	{
		dynamic p = town.dock.respawn.position;
		// Invariant culture writes '.' decimals whatever the machine's culture.
		return FormattableString.Invariant($" ; sail {p.x} {p.z} ; click {town.name}");
	}

	/// <summary>
	/// The town window's commissions and shop items, as the screen showed them.
	/// </summary>

	static string Listing (string screen) { return string.Join("\n", Regex.Matches(screen, "(Quests/\\w+|Shop/\\d+/Item Icon) .*")); }

	[Fact]
	public void AShipmentSellsAtTheDemandPriceMeetsTheDemandAndEarnsTheFlag ()
	{
		// A captain of the first faction with 5000 gold (and none of the starter gear), in the second faction's home and in
		// good standing with it (150): she reads where a good is wanted, buys a shipment where it's made and sails it there
		string data = Play.NewData();
		Directory.CreateDirectory(Path.Combine(data, "Players"));
		// The profile is written as DataNode text before the first run, with the faction and a
		// standing of 150 with the second faction.
		File.WriteAllText(Path.Combine(data, "Players", "Alice.player"), "Version = 2612110\n\tWorlds\n\t\t199432973\n\t\t\tzone = 0\n\t\t\trep2 = 150.0\n" +
			"\t\t\tfaction = 1\n\tdec15 = true\n\tResources\n\t\tgold = ObsInt(5000)\n");
		const string trade = "then trade (\\S+) (\\S+) (\\S+) (\\S+) (\\S+) (\\S+) (\\S+) => ";
		// "chart" writes one trade line, and both "then trade" lines match that same line: $3 $4
		// sail to the maker, $6 $7 to the town that wants it.
		string[] steps = Play.Run(Play.Zone.Replace("Zone 12", "Zone 0") + "chart\n" +
			trade + "sail $3 $4 ; click $2 ; click UI Root/Windows/Town/Inventory/$1/Buy Sell\n" +
			trade + "sail $6 $7 ; click $5 ; click UI Root/HUD/Inventory\n" + Gold + "show UI Root/Windows/Town\nstep\n" +
			"click UI Root/Windows/Inventory/Equipment/Cargo0\nclick UI Root/Windows/Town/Shop/24\n" + Gold +
			"show UI Root/Windows/Town\nshow UI Root/Windows/Inventory/Equipment/Cargo0\nshow UI Root/Status Bar/Info\n" +
			"click UI Root/Windows/Inventory/Items/0\nclick UI Root/Windows/Inventory/Equipment/Flag\nshow UI Root/Windows/Inventory/Equipment/Flag\nfaction\n",
			data, delegate ()
		{
			Then();
			// factionID is printed, so the flag's effect on the faction shows in the output.
			Play.Verb("faction", s => ((TextWriter)Play.Get("UnityEngine.Engine", "output")).WriteLine("faction " + Play.Get("MyPlayer", "factionID")));
		}).Split("-- step");
		Match m = Regex.Match(steps[0], "trade (\\S+) (\\S+) \\S+ \\S+ (\\S+)");
		Assert.True(m.Success);
		string res = m.Groups[1].Value, row = "Inventory/" + res + "/";

		// Docked where it's wanted, the town marks the shipment sellable at its demand price; sold, that price is paid, the
		// demand is one less, the town a task nearer to growing, and trading earns XP and reputation with the town's faction
		Assert.Contains("Town Name (0, 0, 0) \"" + m.Groups[3].Value + "\"", steps[0]);
		// A "+ (G) N +" price marks the row as sellable at the demand price.
		int price = Last(steps[0], row + "Price \\S+ \\S+ \\S+ \"\\+ \\(G\\) ([\\d,]+) \\+\"");
		Assert.Equal(Last(steps[0], GoldShown) + price, Last(steps[1], GoldShown));
		int demand = Last(steps[0], row + "Modifier \\S+ \\S+ \\S+ \"-(\\d+)\"");
		// A demand of N drops to N-1; from 1, it becomes "(x)".
		Assert.Matches(row + "Modifier \\S+ \\S+ \\S+ " + Regex.Escape("\"" + (demand > 1 ? "-" + (demand - 1) : "(x)") + "\""), steps[1]);
		Match grew0 = Regex.Match(steps[0], "Size (\\d+) of \\d+: (\\d+) more", RegexOptions.RightToLeft);
		Match grew1 = Regex.Match(steps[1], "Size (\\d+) of \\d+: (\\d+) more", RegexOptions.RightToLeft);
		// The sale either leaves one task fewer or, if it was the last one, raises the size.
		Assert.True(int.Parse(grew1.Groups[2].Value) == int.Parse(grew0.Groups[2].Value) - 1 ||
			int.Parse(grew1.Groups[1].Value) == int.Parse(grew0.Groups[1].Value) + 1);
		Assert.DoesNotContain("Cargo0/Item Icon", steps[1]);
		// The XP line and the Fac2 line may have one other line between them.
		Assert.Matches("HUD Alice: \\+\\d+ \\(XP\\)\n(.*\n)?HUD Alice: \\+1 Fac2", steps[1]);

		// Past 150 with the town's faction, the trader is given its flag; flown, her ship sails under that faction
		Assert.Contains("Status Bar/Info (0, 0, 0) \"You earned the flag of Fac2\"", steps[1]);
		Assert.Contains("Equipment/Flag/Item Icon (0, 0, 0) sprite: Item - White Flag", steps[1]);
		Assert.Contains("\nfaction 2\n", steps[1]);
	}
}
