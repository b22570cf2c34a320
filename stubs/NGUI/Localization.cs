// Stand-in for NGUI's Localization (NGUI can't be had here): written from the game's calls.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Looks texts up by key. The dictionary comes from the text asset "Localization" (src/Resources/Localization.txt), in
/// either of two forms: CSV with a header line "KEY,English,..." (the first language column is used; fields may be quoted,
/// "" for a quote), or "key = value" lines. "\n" in a value is a line break. Where a key has no text, the key comes back.
/// </summary>

static public class Localization
{
	static Dictionary<string, string> mDictionary;

	/// <summary>
	/// Name of the language in use.
	/// </summary>

	static public string language = "English";

	/// <summary>
	/// The keys and their texts (loaded on first use).
	/// </summary>

	static public Dictionary<string, string> dictionary
	{
		get
		{
			if (mDictionary == null) Load();
			return mDictionary;
		}
	}

	/// <summary>
	/// Forget the loaded texts (they load again on the next look-up).
	/// </summary>

	static public void Reload () { mDictionary = null; }

	static void Load ()
	{
		mDictionary = new Dictionary<string, string>();
		TextAsset asset = Resources.Load("Localization", typeof(TextAsset)) as TextAsset;
		if (asset == null || string.IsNullOrEmpty(asset.text)) return;
		string[] lines = asset.text.Replace("\r\n", "\n").Split('\n');
		bool csv = lines.Length > 0 && lines[0].StartsWith("KEY,");

		for (int i = csv ? 1 : 0; i < lines.Length; ++i)
		{
			string line = lines[i];
			if (line.Length == 0 || line.StartsWith("//")) continue;
			string key, val;

			if (csv)
			{
				List<string> fields = SplitCSV(line);
				if (fields.Count < 2) continue;
				key = fields[0];
				val = fields[1];
			}
			else
			{
				int eq = line.IndexOf('=');
				if (eq < 1) continue;
				key = line.Substring(0, eq).Trim();
				val = line.Substring(eq + 1).Trim();
			}
			if (key.Length != 0) mDictionary[key] = val.Replace("\\n", "\n");
		}
	}

	static List<string> SplitCSV (string line)
	{
		List<string> list = new List<string>();
		System.Text.StringBuilder sb = new System.Text.StringBuilder();
		bool quoted = false;

		for (int i = 0; i < line.Length; ++i)
		{
			char ch = line[i];

			if (quoted)
			{
				if (ch == '"')
				{
					if (i + 1 < line.Length && line[i + 1] == '"') { sb.Append('"'); ++i; }
					else quoted = false;
				}
				else sb.Append(ch);
			}
			else if (ch == '"') quoted = true;
			else if (ch == ',') { list.Add(sb.ToString()); sb.Length = 0; }
			else sb.Append(ch);
		}
		list.Add(sb.ToString());
		return list;
	}

	/// <summary>
	/// The text of the key (the key itself if there is none).
	/// </summary>

	static public string Get (string key)
	{
		if (string.IsNullOrEmpty(key)) return key;
		string val;
		return dictionary.TryGetValue(key, out val) ? val : key;
	}

	/// <summary>
	/// The text of the key with {0}, {1}... filled in (the key's text as it is if it doesn't format).
	/// </summary>

	static public string Format (string key, params object[] parameters)
	{
		string text = Get(key);
		if (text == null || parameters == null || parameters.Length == 0) return text;
		try { return string.Format(text, parameters); }
		catch (System.FormatException) { return text; }
	}

	/// <summary>
	/// Whether the key has a text.
	/// </summary>

	static public bool Exists (string key) { return key != null && dictionary.ContainsKey(key); }
}
