using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the example's host in code and drives it with input lines, as a player would.
/// </summary>

static public class Play
{
	/// <summary>
	/// Run the script in the data folder (a new temporary one where none is given); returns what the screen printed.
	/// </summary>

	static public string Run (string script, string data = null)
	{
		Engine.Reset();
		Engine.dataPath = data ?? NewData();
		StringWriter screen = new StringWriter();
		Engine.output = screen;
		Host.Register();
		Engine.Run(new StringReader(script));
		return screen.ToString();
	}

	/// <summary>
	/// A new, empty data folder.
	/// </summary>

	static public string NewData ()
	{
		string path = Path.Combine(Path.GetTempPath(), "windward-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(path);
		return path;
	}

	/// <summary>
	/// The lines typing a player name and a world name into the menu.
	/// </summary>

	static public string Names (string player, string world)
	{
		return "click UI Root/Menu/Player Name\ntype " + player + "\nclick UI Root/Menu/World Name\ntype " + world + "\n";
	}
}
