// Stand-in for UnityEngine's TextAsset (the engine can't be had here): written from the game's calls.

using System.Text;

namespace UnityEngine
{
/// <summary>
/// A text or binary file loaded by Resources.Load.
/// </summary>

public class TextAsset : Object
{
	byte[] mBytes = new byte[0];

	public TextAsset () { }

	internal TextAsset (string name, byte[] bytes)
	{
		mName = name;
		mBytes = bytes ?? new byte[0];
	}

	/// <summary>
	/// The file's text (UTF-8).
	/// </summary>

	public string text
	{
		get
		{
			int offset = (mBytes.Length >= 3 && mBytes[0] == 0xEF && mBytes[1] == 0xBB && mBytes[2] == 0xBF) ? 3 : 0;
			return Encoding.UTF8.GetString(mBytes, offset, mBytes.Length - offset);
		}
	}

	/// <summary>
	/// The file's bytes.
	/// </summary>

	public byte[] bytes { get { return mBytes; } }

	public override string ToString () { return text; }
}
}
