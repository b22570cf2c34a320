// The start: does Unity's part for the game's scripts (see Host.cs) and runs an input script.
using System;
using System.IO;
using UnityEngine;

static class Program
{
	/// <summary>
	/// dotnet run --project example -- INPUT   (INPUT: a file, or - for standard input)
	/// </summary>

	static int Main (string[] args)
	{
		if (args.Length < 1)
		{
			Console.Error.WriteLine("usage: dotnet run --project example -- INPUT   (a file of input lines, or - for standard input)");
			return 2;
		}

		TextReader script = (args[0] == "-") ? Console.In : new StreamReader(args[0]);
		Host.Register();
		Engine.Run(script);
		return 0;
	}
}
