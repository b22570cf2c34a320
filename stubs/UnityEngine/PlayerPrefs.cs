// Stand-in for UnityEngine's PlayerPrefs (the engine can't be had here): written from the game's calls.
// Kept in <data folder>/PlayerPrefs.txt, one "type<TAB>key<TAB>value" line each, written on every change.

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
/// <summary>
/// Small settings kept between runs.
/// </summary>

static public class PlayerPrefs
{
	static Dictionary<string, object> mValues = null;
	static string mLoadedFrom = null;

	static string filePath { get { return Path.Combine(Engine.dataFolder, "PlayerPrefs.txt"); } }

	/// <summary>
	/// The values, read from the file the first time (or when the data folder changed).
	/// </summary>

	static Dictionary<string, object> values
	{
		get
		{
			string fp = filePath;
			if (mValues != null && mLoadedFrom == fp) return mValues;
			mValues = new Dictionary<string, object>();
			mLoadedFrom = fp;

			if (File.Exists(fp))
			{
				foreach (string line in File.ReadAllLines(fp, Encoding.UTF8))
				{
					string[] parts = line.Split('\t');
					if (parts.Length != 3) continue;
					string key = Unescape(parts[1]);
					string val = Unescape(parts[2]);

					if (parts[0] == "i")
					{
						int i;
						if (int.TryParse(val, NumberStyles.Integer, CultureInfo.InvariantCulture, out i)) mValues[key] = i;
					}
					else if (parts[0] == "f")
					{
						float f;
						if (float.TryParse(val, NumberStyles.Float, CultureInfo.InvariantCulture, out f)) mValues[key] = f;
					}
					else mValues[key] = val;
				}
			}
			return mValues;
		}
	}

	static string Escape (string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r"); }

	static string Unescape (string s)
	{
		if (s.IndexOf('\\') < 0) return s;
		StringBuilder sb = new StringBuilder();

		for (int i = 0; i < s.Length; ++i)
		{
			char c = s[i];

			if (c == '\\' && i + 1 < s.Length)
			{
				char n = s[++i];
				sb.Append(n == 't' ? '\t' : n == 'n' ? '\n' : n == 'r' ? '\r' : n);
			}
			else sb.Append(c);
		}
		return sb.ToString();
	}

	/// <summary>
	/// Write every value to the file.
	/// </summary>

	static public void Save ()
	{
		Dictionary<string, object> vals = values;
		List<string> keys = new List<string>(vals.Keys);
		keys.Sort(StringComparer.Ordinal);
		StringBuilder sb = new StringBuilder();

		foreach (string key in keys)
		{
			object v = vals[key];
			string type = (v is int) ? "i" : (v is float) ? "f" : "s";
			string text = (v is float) ? ((float)v).ToString("R", CultureInfo.InvariantCulture) :
				(v is int) ? ((int)v).ToString(CultureInfo.InvariantCulture) : (string)v;
			sb.Append(type).Append('\t').Append(Escape(key)).Append('\t').Append(Escape(text)).Append('\n');
		}
		File.WriteAllText(filePath, sb.ToString(), new UTF8Encoding(false));
	}

	static public int GetInt (string key) { return GetInt(key, 0); }

	static public int GetInt (string key, int defaultValue)
	{
		object v;
		return (values.TryGetValue(key, out v) && v is int) ? (int)v : defaultValue;
	}

	static public float GetFloat (string key) { return GetFloat(key, 0f); }

	static public float GetFloat (string key, float defaultValue)
	{
		object v;
		return (values.TryGetValue(key, out v) && v is float) ? (float)v : defaultValue;
	}

	static public string GetString (string key) { return GetString(key, ""); }

	static public string GetString (string key, string defaultValue)
	{
		object v;
		return (values.TryGetValue(key, out v) && v is string) ? (string)v : defaultValue;
	}

	/// <summary>
	/// Each setter here writes the whole file straight away, unlike Unity, which keeps changes in
	/// memory until Save is called or the application quits.
	/// </summary>
	static public void SetInt (string key, int value) { values[key] = value; Save(); }
	static public void SetFloat (string key, float value) { values[key] = value; Save(); }
	static public void SetString (string key, string value) { values[key] = value ?? ""; Save(); }

	static public bool HasKey (string key) { return values.ContainsKey(key); }

	/// <summary>
	/// DeleteKey and DeleteAll also rewrite the file at once in this stub, whereas Unity waits for
	/// Save or quit.
	/// </summary>
	static public void DeleteKey (string key) { if (values.Remove(key)) Save(); }

	static public void DeleteAll () { values.Clear(); Save(); }

	/// <summary>
	/// Forget the values read so far (the file is read again on next use).
	/// </summary>

	static internal void Forget ()
	{
		mValues = null;
		mLoadedFrom = null;
	}
}
}
