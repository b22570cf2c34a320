using System;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the example's host in code and drives it with input lines, as a player would. Each run loads the game anew
/// (its own copy of the engine, the game and the host), as starting the program does, so no state leaks between runs.
/// </summary>

static public class Play
{
	/// <summary>
	/// Each run gets its own collectible load context, so the engine, game and host assemblies and
	/// all their statics start fresh instead of carrying over from an earlier run.
	/// </summary>
	class Game : AssemblyLoadContext
	{
		public Game () : base(true) { }

		protected override Assembly Load (AssemblyName name)
		{
			// Returning null leaves every other assembly to the default context. The test and the
			// game then share one copy of framework types such as StringWriter, Action and
			// Dictionary, which is what lets Set and Verb hand objects across.
			if (name.Name != "Stubs" && name.Name != "Windward" && name.Name != "Example") return null;
			return LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, name.Name + ".dll"));
		}
	}

	/// <summary>
	/// Get and Call read the statics of the context from the latest Run. That is why tests query
	/// state right after Run returns, and why parallel test runs are disabled for the assembly.
	/// </summary>
	static Game mGame;

	/// <summary>
	/// Run the script in the data folder (a new temporary one where none is given), after the setup (such as a verb the
	/// test adds); returns what the screen printed.
	/// </summary>

	static public string Run (string script, string data = null, Action setup = null)
	{
		mGame = new Game();
		// Both fields are set before the host registers or the script runs, so everything the run
		// prints lands in this writer.
		Set("UnityEngine.Engine", "dataPath", data ?? NewData());
		StringWriter screen = new StringWriter();
		Set("UnityEngine.Engine", "output", screen);
		Call("Host", "Register");
		// The built-in verbs go in before the setup runs, so a setup can replace either one by
		// registering the same name.
		Verb("steer", Steer);
		Verb("sail", Sail);
		// A start's random numbers come from a new seed: runs repeat from seed 0 (world 199432973) unless the setup forgets it
		Find("UnityEngine.Random").GetProperty("seed").SetValue(null, 0);
		// The setup runs after the seed reset, so it may change the seed as well as add verbs.
		if (setup != null) setup();
		Call("UnityEngine.Engine", "Run", new StringReader(script));
		return screen.ToString();
	}

	/// <summary>
	/// Add a verb to the input script of the coming run (call it from the setup).
	/// </summary>

	static public void Verb (string name, Action<string> action)
	{
		((System.Collections.Generic.Dictionary<string, Action<string>>)Get("UnityEngine.Engine", "commands"))[name] = action;
	}

	/// <summary>
	/// The helm as a player works it: "steer X1 Z1 X2 Z2..." turns the ship toward each point in turn with short taps of A
	/// and D and sails on with W until the ship is within 2 of it, then brakes.
	/// </summary>

	static void Steer (string rest)
	{
		// The words are read as X Z pairs, and an odd trailing number is ignored. 'near' is a
		// squared distance, so 4 means within 2.
		string[] a = rest.Split(' ');
		object ship = Get("MyPlayer", "myShip");
		for (int w = 0; w + 1 < a.Length; w += 2) Helm(ship, F(a[w]), F(a[w + 1]), 4f, 300);
		Call("UnityEngine.Engine", "Execute", "hold S 1");
	}

	/// <summary>
	/// The helm with the chart: "sail X Z" asks the zone's pathfinding grid for the way there and follows it, turning toward
	/// every other node of the path, to within 2 of the point (a ship sunk on the way ends it: the new one sails from elsewhere).
	/// </summary>

	static void Sail (string rest)
	{
		string[] a = rest.Split(' ');
		dynamic ship = Get("MyPlayer", "myShip");
		// The end point is built from the runtime type of the ship's position, because that type
		// lives in the run's context and can't be named here. Its Y is 0.
		object end = Activator.CreateInstance(((object)ship.position).GetType(), F(a[0]), 0f, F(a[1]));
		dynamic path = ((dynamic)Get("Pathfinding", "instance")).ExecuteQuery(ship.position, (dynamic)end, float.MinValue,
			(float)ship.effectiveClearance, null, null, false);
		// The path is followed from node 2, every other node, only to within 3 (near 9) of each.
		// The last Helm brings the ship to within 2 of the point itself.
		for (int n = 2; n < path.nodeCount; n += 2) Helm(ship, path.GetNode(n).pos.x, path.GetNode(n).pos.z, 9f, 100);
		Helm(ship, F(a[0]), F(a[1]), 4f, 100);
	}

	/// <summary>
	/// Taps A, D and W until the ship is within the square root of 'near' of the point (or the taps run out, or the ship is
	/// no longer the player's).
	/// </summary>

	static void Helm (object me, float x, float z, float near, int taps)
	{
		for (int i = 0; i < taps; ++i)
		{
			dynamic ship = Get("MyPlayer", "myShip");
			// The tapping stops once the player's ship is no longer the one passed in, for example
			// after it sank and respawned.
			if (!ReferenceEquals(ship, me)) break;
			dynamic at = ship.position, fwd = ship.transform.forward;
			float dx = x - at.x, dz = z - at.z;
			// Squared distances are compared, which avoids a square root: near 9 stops within 3.
			if (dx * dx + dz * dz < near) break;
			// This is the signed angle in degrees from the ship's heading to the point in the XZ
			// plane. Facing +Z with the point at -X gives +90, so it taps A. Within ±15° it sails
			// on with W.
			double angle = Math.Atan2(fwd.x * dz - fwd.z * dx, fwd.x * dx + fwd.z * dz) * 180.0 / Math.PI;
			Call("UnityEngine.Engine", "Execute", angle > 15.0 ? "hold A 0.05" : angle < -15.0 ? "hold D 0.05" : "hold W 0.25");
		}
	}

	/// <summary>
	/// The invariant culture makes "-100.5" parse the same on machines whose culture uses a decimal
	/// comma.
	/// </summary>
	static float F (string s) { return float.Parse(s, System.Globalization.CultureInfo.InvariantCulture); }

	static Type Find (string typeName)
	{
		// Assemblies the context already loaded are searched first. After that each of the three
		// is loaded by name, so a type is found even before the game has touched its assembly.
		foreach (Assembly asm in mGame.Assemblies)
		{
			Type t = asm.GetType(typeName);
			if (t != null) return t;
		}
		foreach (string name in new string[] { "Stubs", "Windward", "Example" })
		{
			Type t = mGame.LoadFromAssemblyName(new AssemblyName(name)).GetType(typeName);
			if (t != null) return t;
		}
		throw new ArgumentException(typeName);
	}

	/// <summary>
	/// Call a static method of the last run's game.
	/// </summary>

	static public object Call (string typeName, string method, params object[] args)
	{
		// The overload is picked by the exact runtime types of the arguments, so no argument may
		// be null. A float parameter needs a float value (1000f, not 1000).
		Type[] types = Array.ConvertAll(args, a => a.GetType());
		return Find(typeName).GetMethod(method, types).Invoke(null, args);
	}

	/// <summary>
	/// A static field or property of the last run's game.
	/// </summary>

	static public object Get (string typeName, string member)
	{
		Type t = Find(typeName);
		FieldInfo f = t.GetField(member);
		// Only public statics are seen: fields first, then properties.
		return (f != null) ? f.GetValue(null) : t.GetProperty(member).GetValue(null);
	}

	static void Set (string typeName, string member, object value) { Find(typeName).GetField(member).SetValue(null, value); }

	/// <summary>
	/// A new, empty data folder.
	/// </summary>

	static public string NewData ()
	{
		// The "N" format gives 32 hex digits with no dashes, so every call makes a distinct
		// folder.
		string path = Path.Combine(Path.GetTempPath(), "windward-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(path);
		return path;
	}

	/// <summary>
	/// The lines that host the world Atlantis as Alice, accept the world options, choose the first faction's home and play:
	/// they end in the zone, with the player's ship at a town.
	/// </summary>

	public const string Zone = "click UI Root/Menu/Player Name\ntype Alice\nclick UI Root/Menu/World Name\ntype Atlantis\n" +
		"click UI Root/Menu/Create\nwait 3\nclick UI Root/World Options/Accept\nwait 1\n" +
		"click UI Root/World Map/Zones/Zone 12\nclick UI Root/Region/Play\nwait 3\n";

	/// <summary>
	/// The lines that open a private region of the type ("Combat", "Questing | Trading") from the zone's HUD.
	/// </summary>

	static public string Instance (string type)
	{
		return "click UI Root/HUD/Instance\nclick UI Root/Instance Dialog/Type\nclick UI Root/Instance Dialog/Type/" + type +
			"\nclick UI Root/Instance Dialog/Create\nwait 3\n";
	}

	/// <summary>
	/// The lines that connect from the menu to the server on this machine (localhost) as the player.
	/// </summary>

	static public string Connect (string player)
	{
		return "click UI Root/Menu/Player Name\ntype " + player + "\nclick UI Root/Menu/Address\ntype localhost\n" +
			"click UI Root/Menu/Connect\nwait 2\n";
	}

	/// <summary>
	/// The lines typing a player name and a world name into the menu.
	/// </summary>

	static public string Names (string player, string world)
	{
		return "click UI Root/Menu/Player Name\ntype " + player + "\nclick UI Root/Menu/World Name\ntype " + world + "\n";
	}
}
