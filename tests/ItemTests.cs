using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>
/// J24-J27: items, talents, the skill bar, reputation and awards. Each run starts from a prepared player file (the text
/// form GamePlayer loads from Players/) holding the items, experience, gold and talents the job needs.
/// </summary>

public class ItemTests
{
	const string Inv = "UI Root/Windows/Inventory/";
	const string Tal = "UI Root/Windows/Talents/";
	const string Bar = "UI Root/HUD/Skill Panel/Skill Bar";

	/// <summary>
	/// A new data folder holding Alice's prepared player file: her ship, experience and gold, and the lines given.
	/// </summary>

	static string Player (int xp, int gold, string lines, string data = null)
	{
		if (data == null) data = Play.NewData();
		Directory.CreateDirectory(Path.Combine(data, "Players"));
		// Nesting is by tabs, so the lines given must start one tab deep to be their own nodes, or
		// two to join Resources (as the powder line does).
		File.WriteAllText(Path.Combine(data, "Players", "Alice.player"), "Version = 1\n\tship = \"Ship0\"\n\tUnlocks\n\t\tShip0 = true\n" +
			"\tResources\n\t\txp = ObsInt(" + xp + ")\n\t\tgold = ObsInt(" + gold + ")\n" + lines);
		return data;
	}

	/// <summary>
	/// A player item line under the node 'slot' (two tabs deep), with its stats.
	/// </summary>

	static public string Item (string slot, string name, string type, string info, params string[] stats)
	{
		// The icon is "Item - " plus the type, which is the sprite name the tests look for; info
		// is written only when given, so a flag can have none.
		string s = "\t\t" + slot + " = PlayerItem\n\t\t\tname = \"" + name + "\"\n\t\t\ttype = \"" + type + "\"\n\t\t\ticon = \"Item - " + type +
			"\"\n\t\t\tquality = 10\n" + (info != null ? "\t\t\tinfo = \"" + info + "\"\n" : "");
		// A Stats node is written only when there are stats, so the paint has none.
		if (stats.Length > 0) s += "\t\t\tStats\n";
		foreach (string st in stats) s += "\t\t\t\t" + st + "\n";
		return s;
	}

	/// <summary>
	/// The saved file (under the data folder) in its text form, read as the game reads it.
	/// </summary>

	static public string Saved (string data, string file) { return Play.Call("TNet.DataNode", "Read", File.ReadAllBytes(Path.Combine(data, file))).ToString(); }

	/// <summary>
	/// The path of the first child of the object at the path whose name starts with the prefix (its own path if none).
	/// </summary>

	static string Child (string path, string prefix)
	{
		object go = Play.Call("UnityEngine.Engine", "Find", path);
		object t = go.GetType().GetProperty("transform").GetValue(go);
		int count = (int)t.GetType().GetProperty("childCount").GetValue(t);

		for (int i = 0; i < count; ++i)
		{
			object child = t.GetType().GetMethod("GetChild").Invoke(t, new object[] { i });
			string name = (string)child.GetType().GetProperty("name").GetValue(child);
			// The first match wins, and an empty prefix matches any name, so the `first` verb gets
			// the first child.
			if (name.StartsWith(prefix)) return path + "/" + name;
		}
		// With no match the verb acts on the parent itself rather than failing.
		return path;
	}

	/// <summary>
	/// Add the verbs of the coming run: `skill VERB NAME [-> NAME]` runs VERB on the skill bar's icons of those skills (each
	/// icon is named after its skill and the frame it was made in); `first VERB PATH` runs VERB on PATH's first child;
	/// `dock` clicks the town the player's ship is docked at (which opens its window).
	/// </summary>

	static void Verbs ()
	{
		Play.Verb("skill", delegate (string rest)
		{
			int sp = rest.IndexOf(' ');
			string[] names = rest.Substring(sp + 1).Split(new string[] { " -> " }, StringSplitOptions.None);
			// The space after the name keeps one skill from matching another whose name starts the
			// same; "click SkillWater" becomes "click UI Root/HUD/Skill Panel/Skill Bar/SkillWater
			// N", where N is the frame the icon was made in.
			for (int n = 0; n < names.Length; ++n) names[n] = Child(Bar, names[n] + " ");
			Play.Call("UnityEngine.Engine", "Execute", rest.Substring(0, sp) + " " + string.Join(" -> ", names));
		});
		Play.Verb("first", delegate (string rest)
		{
			int sp = rest.IndexOf(' ');
			Play.Call("UnityEngine.Engine", "Execute", rest.Substring(0, sp) + " " + Child(rest.Substring(sp + 1), ""));
		});
		Play.Verb("dock", delegate (string s)
		{
			object town = Play.Get("MyPlayer", "dockedTown");
			Play.Call("UnityEngine.Engine", "Execute", "click " + town.GetType().GetProperty("name").GetValue(town));
		});
	}

	/// <summary>
	/// The price adjustment (in percent off) that the town's goods tooltip on the screen names.
	/// </summary>

	static int Adjustment (string screen)
	{
		Match m = Regex.Match(screen, "(\\d+)% (better|worse) prices with Fac1");
		Assert.True(m.Success, "no price adjustment shown");
		// Better prices count as positive and worse as negative: "5% worse" gives -5.
		return int.Parse(m.Groups[1].Value) * (m.Groups[2].Value == "better" ? 1 : -1);
	}

	[Fact]
	public void ItemsAreEquippedSwappedStoredAndPaintedButNotAboveTheLevel ()
	{
		// 6 talent points (level 2): the long guns are level 2, the ironclad hull level 10 (30 talent points)
		string data = Player(1050, 500, "\tEquipment\n" + Item("Hull", "Hull", "Hull", null, "Hull = 9", "Armor = 5") +
			Item("Cannons", "Cannons", "Cannons", null, "Damage = 10", "Range = 4") + "\tInventory\n" +
			Item("0", "Long Guns", "Cannons", null, "Damage = 20", "Range = 8") +
			Item("1", "Ironclad Hull", "Hull", null, "Hull = 60", "Armor = 24") + Item("2", "Red Paint", "Paint", "FF0000"));

		string screen = Play.Run(Play.Zone + "click UI Root/HUD/Inventory\n" +
			"show UI Root/HUD/Stats/Bonus\n" +
			"click " + Inv + "Items/0\nclick " + Inv + "Equipment/Cannons\n" +
			"hover " + Inv + "Equipment/Cannons\nshow UI Root/Tooltip/Window\nshow UI Root/HUD/Stats/Bonus\n" +
			"hover " + Inv + "Items/1\nshow UI Root/Tooltip/Window/Caption\n" +
			"click " + Inv + "Items/1\nclick " + Inv + "Equipment/Hull\nshow UI Root/Status Bar/Info\n" +
			"hover " + Inv + "Equipment/Hull\nshow UI Root/Tooltip/Window/Title\n" +
			"rclick " + Inv + "Items/0\nclick UI Root/Windows/Popup/Store\nshow " + Inv + "Vault/0\n" +
			"click " + Inv + "Items/2\nclick " + Inv + "Equipment/Paint0\nshow " + Inv + "Equipment/Paint0\n" +
			"click UI Root/Clickable UI Target\nclick UI Root/Windows/Town/Shop/0\nclick " + Inv + "Equipment/Symbol\n" +
			"show " + Inv + "Equipment/Symbol\nshow UI Root/HUD/Resource gold\nhold W 4\nwait 31\nclick UI Root/HUD/Disconnect\nwait 1\n", data);

		// The long guns went on, their stats into the ship's (+10 damage), the old cannons into the bag
		Assert.Contains("Window/Title (0, 0, 0) \"Long Guns\"", screen);
		Assert.Contains("Damage: 20\nRange: 8", screen);
		Assert.Contains("Caption (0, 0, 0) \"(TP) 6 Cannons10 cannons\"", screen);
		// Bonus is shown once before the swap and once after it, so each slice holds only one of
		// the two readouts.
		int before = screen.IndexOf("Stats/Bonus"), after = screen.IndexOf("Stats/Bonus", before + 1);
		Assert.Contains("\n+16\n", screen.Substring(before, after - before));
		// The 10 more damage of the long guns turns +16 into +26.
		Assert.Contains("\n+26\n", screen.Substring(after, 100));

		// The hull above her level asks for 30 talent points and is refused: the old hull stays
		Assert.Contains("Caption (0, 0, 0) \"(TP) 30 Hull10 hull\"", screen);
		Assert.Contains("Info (0, 0, 0) \"Requires 30 talent points\"", screen);
		Assert.Contains("Window/Title (0, 0, 0) \"Hull\"", screen);

		// The shop's first item (shops sell no symbols), dropped on the symbol's slot, is neither bought nor put there
		Assert.DoesNotContain(Inv + "Equipment/Symbol/Item Icon", screen);
		Assert.Contains("Resource gold (0, 0, 0) \"(G) 500\"", screen);

		// The old cannons went into the vault; the paint, once dry away from the dock, colours the hull
		Assert.Contains(Inv + "Vault/0/Item Icon (0, 0, 0) sprite: Item - Cannons", screen);
		Assert.Contains(Inv + "Equipment/Paint0/Item Icon (0, 0, 0) sprite: Item - Paint", screen);
		string player = Saved(data, "Players/Alice.player");
		// The paint is used up once dry, so the colour is saved on the hull and no Paint0 entry
		// stays.
		Assert.Contains("hull0 = Color(0.4", player);
		Assert.DoesNotContain("Paint0", player);
		// The vault's first file must be the stored cannons.
		Assert.Contains("name = \"Cannons\"", Saved(data, Directory.GetFiles(Path.Combine(data, "Vault"))[0]));
	}

	/// <summary>
	/// Gear kept from a higher level (its stats ask for 21 talent points) serves a captain of 6 at her level: its
	/// damage counts as 60 scaled from the item's level (7) down to hers (2), 27 in all. A flag with no info text goes on.
	/// </summary>

	[Fact]
	public void GearAboveThePlayersLevelIsScaledDownToIt ()
	{
		string data = Player(1050, 500, "\tdec15 = true\n\tEquipment\n" + Item("Cannons", "Heavy Guns", "Cannons", null, "Damage = 60", "Range = 4") +
			"\tInventory\n" + Item("0", "Plain Flag", "Flag", null));
		string screen = Play.Run(Play.Zone + "click UI Root/HUD/Inventory\nshow UI Root/HUD/Stats/Bonus\n" +
			"hover " + Inv + "Equipment/Cannons\nshow UI Root/Tooltip/Window\n" +
			"click " + Inv + "Items/0\nclick " + Inv + "Equipment/Flag\nshow " + Inv + "Equipment/Flag\n", data);
		Assert.Contains("Caption (0, 0, 0) \"(TP) 21 Cannons10 cannons\"", screen);
		Assert.Contains("Damage: 60\nRange: 4", screen);
		// The third bonus line is the scaled damage, not the item's 60.
		Assert.Contains("Stats/Bonus (0, 0, 0) \"0\n0\n+27\n", screen);
		Assert.Contains(Inv + "Equipment/Flag/Item Icon (0, 0, 0) sprite: Item - Flag", screen);
	}

	/// <summary>
	/// J24 mistake: at Blackpoint she sails at the pirate and fires a broadside, which puts her ship in combat; the long
	/// guns she then puts on (gear of her level, see above) are refused with the game's message and the old cannons stay.
	/// </summary>

	[Fact]
	public void EquippingInCombatIsRefused ()
	{
		// This puts her in Blackpoint of that world, and the key binding lets the broadside verb
		// fire the volley.
		string data = Player(1050, 500, "\tWorlds\n\t\t199432973\n\t\t\tzone = 12\n\t\t\tfaction = 1\n\t\t\ttown = \"Blackpoint\"\n" +
			"\tKeybindings\n\t\tSkillNormalVolley = \"Alpha1\"\n\tEquipment\n" + Item("Cannons", "Cannons", "Cannons", null, "Damage = 10", "Range = 4") +
			"\tInventory\n" + Item("0", "Long Guns", "Cannons", null, "Damage = 20", "Range = 8"));
		string screen = Play.Run(Play.Zone + "wait 20\nbroadside Alpha1 SkillNormalVolley\ncombat\nclick UI Root/HUD/Inventory\n" +
			"click " + Inv + "Items/0\nclick " + Inv + "Equipment/Cannons\nshow UI Root/Status Bar/Info\n" +
			"hover " + Inv + "Equipment/Cannons\nshow UI Root/Tooltip/Window/Title\n", data, delegate ()
		{
			Play.Verb("broadside", CombatTests.Broadside);
			Play.Verb("combat", delegate (string s)
			{
				((TextWriter)Play.Get("UnityEngine.Engine", "output")).WriteLine("in combat " + ((dynamic)Play.Get("MyPlayer", "myShip")).isInCombat);
			});
		});
		// The lazy gaps allow other output between, but the order must hold: the volley, then
		// combat, then the refusal.
		Assert.Matches("used SkillNormalVolley\n(.*\n)*?in combat True\n(.*\n)*?UI Root/Status Bar/Info \\(0, 0, 0\\) \"Not combat skill\"\n", screen);
		Assert.Contains("Window/Title (0, 0, 0) \"Cannons\"", screen);		// the old cannons stay on
	}

	[Fact]
	public void TalentsFollowTiersAndPrerequisitesAndRespecOnlyWhenDocked ()
	{
		// 30 talent points, 9 of them spent (the offense specialization with its aura), 2000 gold
		string data = Player(23250, 2000, "\tspec = 1\n\tTalents\n\t\tHull = 5\n\t\tOff0 = 3\n\t\tOff1 = 1\n");

		// The colours are read straight after the window opens, before any point is spent.
		StringBuilder colors = new StringBuilder();
		string screen = Play.Run(Play.Zone + "click UI Root/HUD/Talents\ncolors Armor\n" +
			"click " + Tal + "Luck\nclick " + Tal + "Armor\nrclick " + Tal + "Luck\nclick " + Tal + "Off2\nshow " + Tal + "\n" +
			"click UI Root/HUD/Talents\nclick UI Root/HUD/Talents\nshow " + Tal + "Respec\n" +
			"click " + Tal + "Respec\nshow " + Tal + "Label\nshow UI Root/HUD/Resource gold\n" +
			"click " + Tal + "Hull\nclick UI Root/HUD/Talents\nclick UI Root/HUD/Talents\n" +
			"hold W 4\nclick " + Tal + "Respec\nshow UI Root/Status Bar/Info\nshow " + Tal + "Hull\n", data, delegate ()
		{
			Play.Verb("colors", delegate (string name)
			{
				dynamic t = ((dynamic)Play.Call("UnityEngine.Engine", "Find", Tal + name)).GetComponent("UITalent");
				// Invariant formatting keeps the decimal point whatever the machine's culture, so
				// the comparison below holds.
				colors.Append(FormattableString.Invariant($"border {t.border.color.r} background {t.background.color.r} icon {t.icon.color.r}"));
			});
		});

		// Armor, out of reach (tier 10, 9 points spent), has a gray border and background around its icon
		Assert.Equal("border 0.5 background 0.5 icon 1", colors.ToString());

		// The offense specialization's aura raises the damage of the ship
		Assert.Contains(": +Damage", screen);

		// Luck (tier 0) opened Armor (10 points spent below it); Luck can't go back, nor Off2 come before Off1 is full
		Assert.Contains(Tal + "Luck/Number (0, 0, 0) \"1/5\"", screen);
		Assert.Contains(Tal + "Armor/Number (0, 0, 0) \"1/5\"", screen);
		Assert.Contains(Tal + "Off2/Number (0, 0, 0) \"0/3\"", screen);
		// 9 spent at start, plus Luck and Armor, is 11; the refused clicks add nothing, so 19 of
		// 30 are left.
		Assert.Contains(Tal + "Label (0, 0, 0) \"(TP) 19/30\"", screen);

		// Respec at the dock: 11 points cost 1100 gold and are all back; away from the dock it is refused
		Assert.Contains("Respec/Label (0, 0, 0) \"Respec for 1100 gold\"", screen);
		Assert.Contains(Tal + "Label (0, 0, 0) \"(TP) 30/30\"", screen);
		Assert.Contains("Resource gold (0, 0, 0) \"(G) 900\"", screen);
		Assert.Contains("Info (0, 0, 0) \"Must be docked\"", screen);
		Assert.Contains(Tal + "Hull/Number (0, 0, 0) \"1/5\"", screen);
	}

	/// <summary>
	/// J26, with a configuration in the data folder whose factions also have a skill the game lacks (it is left out).
	/// </summary>

	[Fact]
	public void SkillsToggleRebindAndReorderIntoThePlayersData ()
	{
		string data = Player(0, 100, "\t\tpowder = ObsInt(15)\n");
		// SkillBoarding is added to the faction's skills in a copied configuration; the game lacks
		// it, so it is left out of the bar.
		File.WriteAllText(Path.Combine(data, "Config.txt"), File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources/Config.txt"))
			.Replace("\"SkillWater\")", "\"SkillWater\", \"SkillBoarding\")"));
		StringBuilder active = new StringBuilder();
		string screen = Play.Run(Play.Zone + "skill click SkillWater\nactive\nskill click SkillWater\nactive\n" +
			"skill rclick SkillWater\nshow UI Root/Windows/Popup\nclick UI Root/Windows/Popup/Key Binding\n" +
			"show UI Root/Status Bar/Info\nkey F5\nskill show SkillWater\nkey F5\nactive\n" +
			"skill drag SkillMortar -> SkillNormalVolley\nclick UI Root/HUD/Disconnect\nwait 1\n", data, delegate ()
		{
			Verbs();
			Play.Verb("active", delegate (string s)
			{
				object skill = Play.Get("GameSkill", "activeSkill");
				active.Append((skill != null ? skill.GetType().Name : "none") + " ");
			});
		});

		// The new captain's starter flag still flies; an option never set reads as its default
		Assert.Contains("HUD Alice: +BuffWhiteFlag", screen);
		Assert.Equal(true, Play.Call("MyPlayer", "GetOption", "Never Set", true));

		// A click toggles the water barrel on and off; the key bound to it turns it on
		Assert.Equal("SkillWater none SkillWater ", active.ToString());

		// The right-click menu offers the key binding, which waits for the key and shows it
		Assert.Contains("UI Root/Windows/Popup/Key Binding", screen);
		Assert.Contains("\"Press a key for SkillWater\"", screen);
		// A regex, since the frame number in the icon's name varies.
		Assert.Matches("SkillWater \\d+/Caption \\([^)]*\\) \"F5\"", screen);

		// The new order and the binding are kept in the player's data
		string player = Saved(data, "Players/Alice.player");
		Assert.Contains("Skill Bar = List<string>(\"SkillNormalVolley\", \"SkillMortar\", \"SkillAimedVolley\"", player);
		Assert.Contains("SkillWater = \"F5\"", player);
	}

	[Fact]
	public void ReputationLowersPricesAndSeniorCaptainsGiveMedalsAndSummonShips ()
	{
		// A new captain docked at her home town: its goods at the prices of a stranger (rank 0; her diplomacy only)
		const string Goods = "dock\nfirst hover UI Root/Windows/Town/Inventory\nshow UI Root/Tooltip/Window/Info\n";
		string data = Play.NewData();
		string first = Play.Run(Play.Zone + Goods, data, Verbs);
		// The seed is read from the first run's output because the reputation is stored per world.
		string seed = Regex.Match(first, "Generated world (\\d+)").Groups[1].Value;

		// The same captain, now an admiral of her faction (10000 reputation in this world) with 150 talent points
		Player(566250, 100, "\tWorlds\n\t\t" + seed + "\n\t\t\trep1 = 10000.0\n", data);
		StringBuilder ships = new StringBuilder();
		string screen = Play.Run(Play.Zone + Goods +
			"key Slash\nwait 0.1\ntype award5\nwait 1\nshow UI Root/Status Bar/Info\n" +
			"key Slash\nwait 0.1\ntype award2\nwait 1\nshow UI Root/Status Bar/Info\n" +
			"key Slash\nwait 0.1\ntype award5\nwait 0.1\nshow UI Root/HUD/Chat\n" +
			"ships\nkey Slash\nwait 0.1\ntype summon0 2\nwait 0.1\nships\n", data, delegate ()
		{
			Verbs();
			Play.Verb("ships", delegate (string s)
			{
				object list = Play.Get("GameShip", "list");
				ships.Append(list.GetType().GetField("size").GetValue(list) + " ");
			});
		});

		// The admiral's rank takes 7% more off the prices
		int stranger = Adjustment(first), admiral = Adjustment(screen);
		// The range allows one point of rounding either side of the 7% the rank takes off.
		Assert.InRange(admiral - stranger, 6, 8);

		// The gold medal needs 375 talent points; the participation medal is given to everyone in the zone, then waits
		Assert.Contains("Info (0, 0, 0) \"Requires 375 talent points\"", screen);
		Assert.Contains("Info (0, 0, 0) \"Alice gave you", screen);
		Assert.Contains("Chat/Message (0, 0, 0) \"Please wait", screen);

		// The summoned ship joins the zone
		string[] counts = ships.ToString().Trim().Split(' ');
		// The count before the summon plus one must equal the count after it.
		Assert.Equal(int.Parse(counts[0]) + 1, int.Parse(counts[1]));
	}
}
