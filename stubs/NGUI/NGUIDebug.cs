// Stand-in for NGUI's NGUIDebug (NGUI can't be had here): written from the game's calls.
using System.Text;
using UnityEngine;

/// <summary>
/// On-screen debug log: here the values go to Debug.Log (the screen device).
/// </summary>

static public class NGUIDebug
{
	/// <summary>
	/// Log the values, separated by spaces.
	/// </summary>

	static public void Log (params object[] objs)
	{
		StringBuilder sb = new StringBuilder();

		if (objs != null)
		{
			for (int i = 0; i < objs.Length; ++i)
			{
				if (i != 0) sb.Append(' ');
				sb.Append(objs[i] != null ? objs[i].ToString() : "null");
			}
		}
		Debug.Log(sb.ToString());
	}
}
