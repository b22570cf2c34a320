using System.Collections;
using System.Collections.Generic;
using System.IO;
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

	static string Take (string type) { return "click UI Root/Windows/Town/Quests/" + type + "\nshow UI Root/Dialog/Window/Rewards\nclick UI Root/Dialog/Window/Accept\n"; }

	/// <summary>
	/// A data folder holding the saved player, who respawns at the town.
	/// </summary>

	static string DataWithAlice (string town)
	{
		string data = Play.NewData();
		Directory.CreateDirectory(Path.Combine(data, "Players"));
		File.WriteAllText(Path.Combine(data, "Players", "Alice.player"), string.Format(Alice, town));
		return data;
	}

	/// <summary>
	/// A value's float fields x and z (a Vector3 of the game's engine).
	/// </summary>

	static float[] XZ (object v) { return new float[] { (float)v.GetType().GetField("x").GetValue(v), (float)v.GetType().GetField("z").GetValue(v) }; }

	/// <summary>
	/// The helm as a player works it: "steer X1 Z1 X2 Z2..." turns the ship toward each point in turn with short taps of
	/// A and D and sails on with W until the ship is there.
	/// </summary>

	static void Steer (string rest)
	{
		string[] a = rest.Split(' ');

		for (int w = 0; w + 1 < a.Length; w += 2)
		{
			float x = float.Parse(a[w], System.Globalization.CultureInfo.InvariantCulture);
			float z = float.Parse(a[w + 1], System.Globalization.CultureInfo.InvariantCulture);

			for (int i = 0; i < 300; ++i)
			{
				object ship = Play.Get("MyPlayer", "myShip");
				float[] p = XZ(ship.GetType().GetProperty("position").GetValue(ship));
				object t = ship.GetType().GetProperty("transform").GetValue(ship);
				float[] f = XZ(t.GetType().GetProperty("forward").GetValue(t));
				float dx = x - p[0], dz = z - p[1];
				if (dx * dx + dz * dz < 9f) break;
				double angle = System.Math.Atan2(f[0] * dz - f[1] * dx, f[0] * dx + f[1] * dz) * 180.0 / System.Math.PI;
				Play.Call("UnityEngine.Engine", "Execute", angle > 15.0 ? "hold A 0.05" : angle < -15.0 ? "hold D 0.05" : "hold W 0.25");
			}
		}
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
			list.Add(t.Name + " " + t.GetProperty("source").GetValue(q) + " -> " + t.GetProperty("target").GetValue(q));
		}
		return list;
	}

	/// <summary>
	/// Lighthouse: the commission attaches the lighthouse skill; built near the town, it completes the quest with the
	/// offered reward (gold and wood, XP, reputation with the town's faction).
	/// </summary>

	[Fact]
	public void LighthouseBuiltNearTheTownCompletesItsCommission ()
	{
		string screen = Play.Run(At("Kingsrock") + Take("QuestLighthouse") + "wait 2\n" +
			"steer -100 102\nkey L\nclick-at -100 96\nwait 3\n" +
			"show UI Root/HUD/Resource gold\nshow UI Root/Status Bar/Info\n", DataWithAlice("Kingsrock"), delegate () { Play.Verb("steer", Steer); });

		Assert.Contains("UI Root/Dialog/Window/Rewards (0, 0, 0) \"\n(G) 64\n(W) 2\"", screen);
		Assert.Contains("HUD: -20 (W)  -20 (S)", screen);
		Assert.Contains("HUD: +64 (G)  +2 (W)", screen);
		Assert.Contains("HUD: +1 Fac1", screen);
		Assert.Matches("HUD: \\+\\d+ \\(XP\\)", screen);
		Assert.Contains("Resource gold (0, 0, 0) \"(G) 164\"", screen);
		Assert.Contains("Status Bar/Info (0, 0, 0) \"Quest complete: (G) 64  (W) 2\"", screen);
	}

	/// <summary>
	/// Bounties: the pirate and the defence commissions leave the listing and attach; each one's pirate is out at sea
	/// under the name the offer gave it.
	/// </summary>

	[Fact]
	public void BountiesAttachAndTheirPiratesSail ()
	{
		List<string> quests = null;
		object pirate = null, captain = null;
		string screen = Play.Run(At("Kingsrock") + Take("QuestPirate") + Take("QuestDefend") + "wait 3\nquests\n" +
			"show UI Root/Windows/Town/Quest Count\n", DataWithAlice("Kingsrock"), delegate ()
		{
			Play.Verb("quests", delegate (string s)
			{
				quests = Attached();
				pirate = Play.Call("QuestPirate", "FindPirate", quests[0].Substring(quests[0].IndexOf("> ") + 2));
				captain = Play.Call("QuestPirate", "FindPirate", quests[1].Substring(quests[1].IndexOf("> ") + 2));
			});
		});

		Assert.Contains("UI Root/Windows/Town/Quest Count (0, 0, 0) \"1\"", screen);
		Assert.StartsWith("QuestPirate Kingsrock -> ", quests[0]);
		Assert.StartsWith("QuestDefend Kingsrock -> Captain ", quests[1]);
		Assert.NotNull(pirate);
		Assert.NotNull(captain);
	}

	/// <summary>
	/// Delivery: taken at Blackhold, it completes on reaching its target town, Mistwater, with the offered reward.
	/// </summary>

	[Fact]
	public void DeliveryCompletesAtItsTargetTown ()
	{
		string screen = Play.Run(At("Blackhold") + Take("QuestDelivery") + "wait 2\nsteer 56 60 60 85 50 100 55 124 80 122\nwait 2\n" +
			"show UI Root/HUD/Resource gold\nshow UI Root/Status Bar/Info\n", DataWithAlice("Blackhold"), delegate () { Play.Verb("steer", Steer); });

		Assert.Contains("UI Root/Dialog/Window/Rewards (0, 0, 0) \"\n(G) 51\n(S) 1\"", screen);
		Assert.Contains("HUD: +51 (G)  +1 (S)", screen);
		Assert.Contains("Resource gold (0, 0, 0) \"(G) 151\"", screen);
		Assert.Contains("Status Bar/Info (0, 0, 0) \"Quest complete: (G) 51  (S) 1\"", screen);
	}
}
