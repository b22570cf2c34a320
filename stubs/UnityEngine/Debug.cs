// Stand-in for UnityEngine's Debug (the engine can't be had here): written from the game's calls.
// Log lines go to the screen device (Engine.output); drawing is inert.

using System;

namespace UnityEngine
{
/// <summary>
/// Logging to the screen device.
/// </summary>

static public class Debug
{
	/// <summary>
	/// Always true in the stand-in.
	/// </summary>

	static public bool isDebugBuild { get { return true; } }

	static public void Log (object message) { Engine.Print(message != null ? message.ToString() : "Null"); }
	static public void Log (object message, Object context) { Log(message); }
	static public void LogWarning (object message) { Engine.Print("Warning: " + (message != null ? message.ToString() : "Null")); }
	static public void LogWarning (object message, Object context) { LogWarning(message); }
	static public void LogError (object message) { Engine.Print("Error: " + (message != null ? message.ToString() : "Null")); }
	static public void LogError (object message, Object context) { LogError(message); }

	/// <summary>
	/// Print an exception with its stack.
	/// </summary>

	static public void LogException (Exception exception) { Engine.Print("Exception: " + exception); }
	static public void LogException (Exception exception, Object context) { LogException(exception); }

	// Drawing is inert
	static public void DrawLine (Vector3 start, Vector3 end) { }
	static public void DrawLine (Vector3 start, Vector3 end, Color color) { }
	static public void DrawLine (Vector3 start, Vector3 end, Color color, float duration) { }
	static public void DrawRay (Vector3 start, Vector3 dir) { }
	static public void DrawRay (Vector3 start, Vector3 dir, Color color) { }
	static public void DrawRay (Vector3 start, Vector3 dir, Color color, float duration) { }
	static public void Break () { }
}
}
