using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>
/// J21-J22, J28: capture and war, pirates, NPC ships.
/// </summary>

public class WarTests
{
	const string Host = "click UI Root/Menu/Create\nwait 3\nclick UI Root/World Options/Accept\nwait 1\n";
	const string PlayHome = "click UI Root/World Map/Zones/Zone 3\nclick UI Root/Region/Play\nwait 3\n";

	/// <summary>
	/// Run the script with three verbs: `npc F N VERB` runs VERB on the N-th NPC ship of faction F (by its name, kept from
	/// the first time it is named), `note Type.member` writes that static value to the notes, one a line ("note pirate":
	/// the first pirate ship's name; "note towns F": how many towns faction F holds), `watch SECONDS` waits that long a
	/// second at a time and notes "NAME repairs itself" the first time an NPC ship's health rose while its Repair skill
	/// was on itself, `choose TEXT` clicks the open menu's item that starts with TEXT (a price follows it).
	/// </summary>

	static string Run (string script, StringBuilder notes)
	{
		Dictionary<string, string> names = new Dictionary<string, string>();

		return Play.Run(script, null, delegate()
		{
			Play.Verb("npc", delegate(string s)
			{
				string[] p = s.Split(' ');
				string key = p[0] + " " + p[1];
				// The name is fixed at first use, so "npc F N" keeps pointing at the same ship
				// even if ships sink or spawn and the index shifts.
				if (!names.ContainsKey(key)) names[key] = NpcShip(int.Parse(p[0]), int.Parse(p[1]));
				Play.Call("UnityEngine.Engine", "Execute", p[2] + " " + names[key]);
			});
			Play.Verb("watch", delegate(string s)
			{
				Dictionary<object, float> before = new Dictionary<object, float>();

				for (int t = 0; t < int.Parse(s); ++t)
				{
					dynamic list = Play.Get("GameShip", "list");

					for (int i = 0; i < list.size; ++i)
					{
						// SkillRepair is looked up in the ship's own assembly, since the test
						// doesn't reference that type.
						dynamic ship = list.buffer[i], repair = ship.GetComponent(((object)ship).GetType().Assembly.GetType("SkillRepair"));
						// Player ships, and ships without a Repair skill, are never noted.
						if (ship.player != null || repair == null) continue;
						// A rise is noted only when a reading from the previous second exists, the
						// skill targets the ship itself, and the ship isn't already in the notes.
						if (repair.skillTarget == ship && before.ContainsKey(ship) && ship.health > before[ship] && !notes.ToString().Contains(ship.name + " repairs"))
							notes.AppendLine(ship.name + " repairs itself");
						// The health is stored every second, so a rise is measured against the
						// second before.
						before[ship] = ship.health;
					}
					Play.Call("UnityEngine.Engine", "Execute", "wait 1");
				}
			});
			Play.Verb("choose", delegate(string s)
			{
				string item = ((List<string>)((dynamic)Play.Get("UIGameWindow", "popupList")).items).Find(i => i.StartsWith(s));
				// StripSymbols takes the markup out of the item's text so it matches the popup
				// button's name.
				Play.Call("UnityEngine.Engine", "Execute", "click UI Root/Windows/Popup/" + Play.Call("NGUIText", "StripSymbols", item));
			});
			Play.Verb("note", delegate(string s)
			{
				// For "pirate" and "towns F", dot is unused and may be -1.
				int dot = s.LastIndexOf('.');
				if (s == "pirate") notes.AppendLine(NpcShip(0, 0));
				else if (s.StartsWith("towns ")) notes.AppendLine(Play.Call("GameTown", "Count", int.Parse(s.Substring(6))).ToString());
				else notes.AppendLine(Play.Get(s.Substring(0, dot), s.Substring(dot + 1)).ToString());
			});
		});
	}

	/// <summary>
	/// The name of the index-th NPC ship of the faction in the zone (its object's name), or "none".
	/// </summary>

	static string NpcShip (int faction, int index)
	{
		object list = Play.Get("GameShip", "list");
		int size = (int)list.GetType().GetField("size").GetValue(list);
		Array buffer = (Array)list.GetType().GetField("buffer").GetValue(list);

		for (int i = 0; i < size; ++i)
		{
			dynamic ship = buffer.GetValue(i);
			// index counts down only on matching ships, so the index-th NPC ship of the faction is
			// the one that returns.
			if (ship.player == null && ship.factionID == faction && index-- == 0) return ship.name;
		}
		return "none";
	}

	/// <summary>
	/// The lines that raise the zone's challenge on the world map by as many levels (the host's world editing).
	/// </summary>

	static string Challenge (int zone, int levels)
	{
		string s = "hover UI Root/World Map/Zones/Zone " + zone + "\n";
		// One scroll while hovering raises the zone's challenge by one level.
		for (int i = 0; i < levels; ++i) s += "scroll 1\n";
		return s;
	}

	/// <summary>
	/// The flat distance between two objects as the screen last showed them.
	/// </summary>

	static float Distance (string screen, string a, string b)
	{
		float[] pa = Position(screen, a, -1), pb = Position(screen, b, -1);
		// Only x and z count. For example, (0, 0, 0) and (3, 5, 4) are 5 apart.
		return (float)Math.Sqrt((pa[0] - pb[0]) * (pa[0] - pb[0]) + (pa[2] - pb[2]) * (pa[2] - pb[2]));
	}

	/// <summary>
	/// The position of an object the index-th time the screen showed it (-1: the last time).
	/// </summary>

	static float[] Position (string screen, string path, int index)
	{
		// ^ with Multiline anchors at the start of a line, so "Alice" doesn't match inside "HUD
		// Alice:" or a longer path.
		MatchCollection m = Regex.Matches(screen, "^" + Regex.Escape(path) + @" \(([-\d.]+), ([-\d.]+), ([-\d.]+)\)", RegexOptions.Multiline);
		Assert.NotEmpty(m);
		GroupCollection g = m[(index < 0) ? m.Count - 1 : index].Groups;
		return new float[] { float.Parse(g[1].Value), float.Parse(g[2].Value), float.Parse(g[3].Value) };
	}

	[Fact]
	public void NpcShipsWanderAndAreHiredToEscortThenDismissed ()
	{
		string screen = Run(Play.Zone + "npc 1 0 show\nwait 10\nnpc 1 0 show\nshow Alice\nnpc 1 0 rclick\nshow UI Root/Windows/Popup\n" +
			"click UI Root/Windows/Popup/Hire for (G) 0\nwait 20\nnpc 1 0 show\nshow Alice\nnpc 1 0 rclick\nshow UI Root/Windows/Popup\n" +
			"click UI Root/Windows/Popup/Dismiss\nnpc 1 0 rclick\nshow UI Root/Windows/Popup\n", new StringBuilder());

		// It wandered; the right-click menu hired it (free at the player's rank) and it sailed toward the player; then
		// the menu offered to dismiss it, and once dismissed, to hire it again
		Match first = Regex.Match(screen, @"^(.+)/HUD/Name \(", RegexOptions.Multiline);
		Assert.True(first.Success);
		string name = first.Groups[1].Value;
		string[] parts = screen.Split("UI Root/Windows/Popup (");
		// Three popup shows split the screen into four parts: before hiring, after hiring, after
		// the second menu, and after dismissing.
		Assert.Equal(4, parts.Length);
		Assert.NotEqual(Position(parts[0], name, 0)[0], Position(parts[0], name, 1)[0]);
		Assert.Contains("Popup/Hire for (G) 0", parts[1]);
		Assert.Contains("HUD " + name + ": Following", parts[1]);
		Assert.Contains("Popup/Dismiss", parts[2]);
		Assert.Contains("Popup/Hire for (G) 0", parts[3]);
		float before = Distance(parts[0], name, "Alice"), after = Distance(parts[1], name, "Alice");
		// The hired ship must have closed in on Alice by more than 5 units.
		Assert.True(after < before - 5f, before + " -> " + after);
	}

	[Fact]
	public void PiratesFightTheFactionAndAreBribedButAThirdFollowerIsRefused ()
	{
		// The home's challenge raised to 3 makes zone 12 (challenge 1, with a pirate town) the faction's home
		StringBuilder notes = new StringBuilder();
		string screen = Run(Play.Names("Alice", "Atlantis") + Host + Challenge(3, 3) + PlayHome + "npc 1 0 show\nnpc 1 1 show\n" +
			"npc 0 0 rclick\nshow UI Root/Windows/Popup\nchoose Bribe for\nshow UI Root/HUD/Resource gold\n" +
			"npc 1 0 rclick\nclick UI Root/Windows/Popup/Hire for (G) 0\nnpc 1 1 rclick\nshow UI Root/Status Bar/Info\nwatch 120\n",
			notes);

		// The pirate took the bribe (gold spent) and follows; the faction's ship was hired; the third is refused
		Assert.Matches(@"Popup/Bribe for \(G\) \d+ \(", screen);
		// After the bribe, less than 100 gold is left: one or two digits.
		Assert.Matches(@"Resource gold \(0, 0, 0\) ""\(G\) ([0-9]|[1-9][0-9])""", screen);
		Assert.Equal(2, Regex.Matches(screen, "HUD [^:\n]+: Following").Count);
		Assert.Contains("Info (0, 0, 0) \"2 ships already follow you\"", screen);

		// The pirates and the faction's ships fight: their hits show their damage
		Assert.Matches(new Regex(@"^HUD (?!Alice:)[^:\n]+: -[0-9]+\r?$", RegexOptions.Multiline), screen);

		// J28: out of the fight, a hurt NPC ship uses its Repair skill on itself and its health rises
		Assert.Contains(" repairs itself", notes.ToString());
	}

	[Fact]
	public void AnAdversaryAppearsAtHighChallenge ()
	{
		// Every zone of the faction at challenge 3 or more: its home (the lowest) is at 3, with no pirates about
		StringBuilder notes = new StringBuilder();
		string screen = Run(Play.Names("Alice", "Atlantis") + Host + Challenge(3, 3) + Challenge(12, 3) + Challenge(21, 3) +
			PlayHome + "note GameZone.challengeLevel\nnote pirate\nwait 35\nnote pirate\nnpc 0 0 show\n", notes);
		// One note per line: the challenge, the pirate before the wait, and the pirate after 35
		// seconds.
		string[] n = notes.ToString().Replace("\r", "").Split('\n');
		Assert.Equal("3", n[0]);
		Assert.Equal("none", n[1]);
		Assert.StartsWith("Captain ", n[2]);
		Assert.Contains(n[2] + "/HUD/Name (", screen);
	}

	[Fact]
	public void APirateRaidStartsOnItsTimerBesideAPirateZone ()
	{
		// Edit the world: place the faction's home again (its lands regrow without pirate towns, beside a pirate zone),
		// and raise the home's challenge so that zone 12, at challenge 1, becomes the faction's home
		StringBuilder notes = new StringBuilder();
		Run(Play.Names("Alice", "Atlantis") + Host + "click UI Root/Region/Edit\nclick UI Root/Region/Edit\n" +
			"click UI Root/World Map/Zones/Zone 3\nclick UI Root/Region/Edit\n" + Challenge(3, 3) + Challenge(12, 1) + PlayHome +
			"note GameZone.id\nnote GameZone.piratesDefeated\nnote pirate\nnote towns 0\nwait 20\nnote pirate\nnote towns 0\n", notes);
		string[] n = notes.ToString().Replace("\r", "").Split('\n');

		// No pirate town nor ship at first; the raid brought pirate ships (still no pirate town: they came from the raid)
		Assert.Equal(new string[] { "12", "True", "none", "0" }, new string[] { n[0], n[1], n[2], n[3] });
		Assert.NotEqual("none", n[4]);
		Assert.Equal("0", n[5]);
	}
}
