/*
 * Static helpers shared across the game: sound playback, packing coordinate pairs into int keys,
 * talent point and level conversion, resource and item-stat text formatting with color markup,
 * random loot rolls, flat distances and terrain height, and curves that turn a raw stat into a
 * gameplay factor. The stat curves all scale against baseStatValue, which is cached per challenge
 * level, so they change when the zone's challenge level changes. The stat-list helpers find
 * entries by name with a linear scan and act only on the first match. Terrain data and the base
 * stat are cached in static fields on first use.
 */
using UnityEngine;
using System.Text;
using System.Collections.Generic;

/// <summary>
/// Collection of helper functions.
/// </summary>

public static class GameTools
{
	/// <summary>
	/// Cached active terrain and its world Y position, filled lazily by SampleHeight.
	/// </summary>
	static Terrain mTer;
	static float mTerOffset;

	/// <summary>
	/// Helper function that plays a clip at the specified position. Returns the AudioSource created for the sound.
	/// </summary>

	static public AudioSource PlaySound (AudioClip clip, float volume, float pitch, Vector3 pos, bool loop = false, int priority = 128)
	{
		if (clip == null) return null;

		// The caller's volume is scaled by the global NGUI sound volume before the mute and
		// distance checks, so a muted global volume suppresses one-shot sounds.
		volume *= NGUITools.soundVolume;

		// Return right away if the sound is muted
		if (!loop && volume < 0.01f) return null;

		// Skip the sound if it's too far away
		if (!loop && (pos - GameAudio.position).sqrMagnitude > 40f * 40f) return null;
		
		// Create a temporary game object for the sound
		GameObject go = Drararix.DynamicRoot.Create(clip, pos, Quaternion.identity);

		// Add the audio source and set the clip
		AudioSource source = NGUITools.AddMissingComponent<AudioSource>(go);
		source.clip = clip;
		source.volume = volume;
		source.pitch = pitch;
		source.maxDistance = 40f;
		source.rolloffMode = AudioRolloffMode.Linear;
		source.loop = loop;
		source.priority = priority;
		source.Play();

		// Set the object to self-destruct after the sound's playback is complete
		if (!loop) Drararix.DynamicRoot.Destroy(go, clip.length / pitch);
		return source;
	}

	//============================== INDEX CONVERSION

	static int IntToIndex (int val)
	{
		// Folds the sign into the lowest bit so negatives stay distinct: 3 becomes 6 and -3
		// becomes 7.
		if (val < 0)
		{
			val = -val;
			val <<= 1;
			val |= 1;
		}
		else val <<= 1;
		return val;
	}

	/// <summary>
	/// X goes in the upper bits and Y in the lower 16, so keys stay distinct only while each
	/// encoded value fits in 16 bits, roughly -32767 to 32767; for example (1, -2) gives (2
	/// &lt;&lt; 16) | 5 = 131077.
	/// </summary>
	public static int PairToIndex (int x, int y) { return (IntToIndex(x) << 16) | IntToIndex(y); }
	public static int PairToIndex (float x, float y) { return (FloatToIndex(x) << 16) | FloatToIndex(y); }
	/// <summary>
	/// Rounds to the nearest whole number first, so 2.4 and 1.6 both map to the same index as 2.
	/// </summary>
	public static int FloatToIndex (float val) { return IntToIndex(Mathf.RoundToInt(val)); }

	//============================== LEVEL AND TALENT POINTS

	/// <summary>
	/// Convert talent points to level.
	/// </summary>

	static public int TalentPointsToLevel (int tp)
	{
		// Integer division drops leftovers: 7 points give level 2.
		return tp / 3;
	}

	/// <summary>
	/// Convert the player's level to talent points.
	/// </summary>

	static public int LevelToTalentPoints (int lvl)
	{
		// Zero and negative levels give 0 points.
		return lvl > 0 ? lvl * 3 : 0;
	}

	//============================== SYMBOLS AND NAMES

	public static string GetResourceSymbol (string resName)
	{
		// Names without a known symbol are returned unchanged, so they display as plain text.
		if (resName == "gold")		return "(G)";
		if (resName == "wood")		return "(W)";
		if (resName == "stone")		return "(S)";
		if (resName == "powder")	return "(P)";
		if (resName == "xp")		return "(XP)";
		if (resName == "hp")		return "(+)";
		return resName;
	}

	/// <summary>
	/// Format the value of gold for display.
	/// </summary>

	static public string FormatGold (int val, bool colorTint = false, bool uncolorSymbol = true)
	{
		StringBuilder sb = new StringBuilder();

		if (uncolorSymbol)
		{
			// Whatever markup is opened in this prefix is closed again after the number, in the
			// reverse order.
			if (colorTint) sb.Append("[c](G)[ffcc00] ");
			else sb.Append("[c](G)[/c] ");
		}
		else if (colorTint) sb.Append("(G)[ffcc00] ");
		else sb.Append("(G) ");

		// "N0" groups thousands using the current culture's separator.
		string s = val.ToString("N0");
 		if (s.Length > 4) s.Insert(s.Length - 4, ",");
		sb.Append(s);

		if (colorTint)
		{
			if (uncolorSymbol) sb.Append("[-][/c]");
			else sb.Append("[-]");
		}
		return sb.ToString();
	}

	/// <summary>
	/// Format all resources for display.
	/// </summary>

	static public string FormatResources (TNet.DataNode resources, string separator = "  ")
	{
		StringBuilder sb = new StringBuilder();

		for (int i = 0, imax = resources.children.size; i < imax; ++i)
		{
			TNet.DataNode node = resources.children[i];
			int val = node.Get<int>();

			// Zero amounts are skipped and the separator only goes between entries, so all-zero
			// input yields an empty string.
			if (val == 0) continue;

			if (sb.Length != 0) sb.Append(separator);
			sb.Append(GetResourceSymbol(node.name));
			sb.Append(" ");
			sb.Append(val.ToString("N0"));
		}
		return sb.ToString();
	}

	/// <summary>
	/// Format all resources for display.
	/// </summary>

	static public string FormatResources (NamedInt[] resources)
	{
		StringBuilder sb = new StringBuilder();

		for (int i = 0, imax = resources.Length; i < imax; ++i)
		{
			NamedInt nr = resources[i];
			if (nr.value == 0) continue;

			if (sb.Length != 0) sb.Append("  ");
			sb.Append(GetResourceSymbol(nr.name));
			sb.Append(" ");
			sb.Append(nr.value.ToString("N0"));
		}
		return sb.ToString();
	}

	/// <summary>
	/// Format all resources for display.
	/// </summary>

	static public string FormatResources (Resource[] resources)
	{
		StringBuilder sb = new StringBuilder();

		for (int i = 0, imax = resources.Length; i < imax; ++i)
		{
			Resource nr = resources[i];
			if (nr.value == 0) continue;

			if (sb.Length != 0) sb.Append("  ");
			sb.Append(GetResourceSymbol(nr.name));
			sb.Append(" ");
			// Resource values are read through their revealed property rather than used directly.
			sb.Append(nr.value.revealed.ToString("N0"));
		}
		return sb.ToString();
	}

	/// <summary>
	/// Generate a random reward.
	/// </summary>

	static public NamedInt[] GenerateRandomReward (float multiplier = 1f)
	{
		TNet.DataNode resLootTable = GameConfig.data.GetChild("Loot Resources");

		if (resLootTable == null || resLootTable.children.size == 0)
		{
			Debug.LogWarning("No resources present in the config file!");
			return null;
		}

		RandomGenerator rand = GameConfig.random;
		float rnd = rand.value;

		// The multiplier triples on a roll below 0.05 and doubles on a roll from 0.05 to 0.15.
		if (rnd < 0.05f) multiplier *= 3f;
		else if (rnd < 0.15f) multiplier *= 2f;

		// Pool of child indices; each pick is removed below, so one reward never lists the same
		// resource twice.
		TNet.List<int> indices = new TNet.List<int>();
		for (int i = 0; i < resLootTable.children.size; ++i) indices.Add(i);

		int numResources = 1;
		rnd = rand.value;

		// Rolls below 0.15 give three resources, 0.15 to 0.40 two, and the rest one.
		if (rnd < 0.15f) numResources = 3;
		else if (rnd < 0.40f) numResources = 2;

		NamedInt[] reward = new NamedInt[numResources];

		for (int i = 0; i < numResources; ++i)
		{
			int index = rand.Range(indices.size);
			int resIndex = indices[index];

			TNet.DataNode node = resLootTable.children[resIndex];
			// The config value acts as a scale; with value 50, multiplier 1 and a roll of 0.3 this
			// gives 0.5 + 7.5 = 8, so results run from 0 to about half of value times multiplier.
			int val = Mathf.RoundToInt(0.5f + rand.value * 0.5f * multiplier * node.Get<int>());
			reward[i] = new NamedInt(node.name, val);
			indices.RemoveAt(index);
		}
		return reward;
	}

	/// <summary>
	/// Distance without Y component.
	/// </summary>

	static public float GetFlatDistance (Vector3 a, Vector3 b)
	{
		// The vectors are copies, so zeroing Y does not change the caller's values.
		a.y = 0f;
		b.y = 0f;
		return Vector3.Distance(a, b);
	}

	/// <summary>
	/// Squared distance without Y component.
	/// </summary>

	static public float GetFlatSqrDistance (Vector3 a, Vector3 b)
	{
		a.y = 0f;
		b.y = 0f;
		return (a - b).sqrMagnitude;
	}

	/// <summary>
	/// Helper function that returns the ground level for the specified position.
	/// </summary>

	static public float SampleHeight (Vector3 pos)
	{
		// The terrain and its Y offset are cached on first success; Terrain.SampleHeight is
		// relative to the terrain's position, hence the added offset, and -5 is returned when no
		// terrain is active.
		if (mTer == null)
		{
			mTer = Terrain.activeTerrain;
			if (mTer != null) mTerOffset = mTer.transform.position.y;
		}
		return (mTer != null) ? mTer.SampleHeight(pos) + mTerOffset : -5f;
	}

	/// <summary>
	/// Add the specified numeric value to the stat with the specified name, adding the stat to the list if it's missing.
	/// </summary>

	static public void AddStat (List<NamedInt> list, string name, int val)
	{
		for (int i = 0, imax = list.Count; i < imax; ++i)
		{
			if (list[i].name == name)
			{
				// Assigning through the list indexer compiles only because NamedInt is a reference
				// type, so the stored object is changed in place.
				list[i].value += val;
				return;
			}
		}
		list.Add(new NamedInt(name, val));
	}

	static public int GetStat (List<NamedInt> list, string name)
	{
		for (int i = 0, imax = list.Count; i < imax; ++i)
			if (list[i].name == name) return list[i].value;
		return 0;
	}

	static public void SetStat (List<NamedInt> list, string name, int value)
	{
		for (int i = 0, imax = list.Count; i < imax; ++i)
		{
			if (list[i].name == name)
			{
				list[i].value = value;
				return;
			}
		}
		list.Add(new NamedInt(name, value));
	}

	/// <summary>
	/// Unlike AddStat and SetStat, a missing name is left missing; the result is rounded to an int.
	/// </summary>
	static public void MultiplyStat (List<NamedInt> list, string name, float multiplier)
	{
		for (int i = 0, imax = list.Count; i < imax; ++i)
		{
			if (list[i].name == name)
			{
				list[i].value = Mathf.RoundToInt(list[i].value * multiplier);
				return;
			}
		}
	}

	public static string statHull = "Hull";
	public static string statSails = "Sails";
	public static string statSpeed = "Speed";
	public static string statMobility = "Mobility";
	public static string statDamage = "Damage";
	public static string statAccuracy = "Accuracy";
	public static string statRange = "Range";
	public static string statDiplomacy = "Diplomacy";
	public static string statCrit = "Crit";
	public static string statArmor = "Armor";
	public static string statCorrosive = "Corrosive";
	public static string statExplosive = "Explosive";
	public static string statPiercing = "Piercing";
	public static string statShredding = "Shredding";
	public static string statSticky = "Sticky";

	public static string specDefense = "Defense";
	public static string specOffense = "Offense";
	public static string specSupport = "Support";

	/// <summary>
	/// Builds the union of both items' stat names: nonzero values from a, plus names only b has (or
	/// that a holds as zero) entered as 0, skipping Level, then sorted by name.
	/// </summary>
	static List<NamedInt> GetSortedStats (PlayerItem a, PlayerItem b)
	{
		var list = new List<NamedInt>();

		if (a != null && a.stats != null)
		{
			for (int i = 0; i < a.stats.Length; ++i)
			{
				Resource nr = a.stats[i];
				if (nr.value == 0) continue;
				if (nr.name == "Level") continue;
				SetStat(list, nr.name, (int)nr.value);
			}
		}

		if (b != null && b.stats != null)
		{
			for (int i = 0; i < b.stats.Length; ++i)
			{
				Resource nr = b.stats[i];
				if (nr.value == 0) continue;
				if (nr.name == "Level") continue;

				if (GetStat(list, nr.name) == 0)
				{
					SetStat(list, nr.name, 0);
				}
			}
		}
		list.Sort(CompareStats);
		return list;
	}

	/// <summary>
	/// string.CompareTo is culture-sensitive, so the order follows the current culture's
	/// alphabetical rules.
	/// </summary>
	static int CompareStats (NamedInt a, NamedInt b) { return a.name.CompareTo(b.name); }

	static string GetStatValue (NamedInt stat)
	{
		if (stat.name == specDefense || stat.name == specOffense || stat.name == specSupport)
		{
			// Specialization stats are shown times ten with the sign flipped: -2 becomes "+20%"
			// and 3 becomes "-30%".
			return stat.value < 0 ? "+" + (-stat.value * 10) + "%" : (-stat.value * 10) + "%";
		}
		return stat.value.ToString();
	}

	static string GetStatName (NamedInt stat)
	{
		if (stat.name == specDefense || stat.name == specOffense || stat.name == specSupport)
		{
			return Localization.Get(stat.name) + " (T)";
		}
		return Localization.Get(stat.name);
	}

	/// <summary>
	/// Convenience function that returns the description of the specified item.
	/// </summary>

	static public string GetItemStats (PlayerItem item, PlayerItem compareTo = null)
	{
		if (item == null) return "Null item";

		// Builds one line per stat; each value is tinted red (990000) or green (006600) and
		// followed by its localized name.
		string desc = string.Empty;

		// Shipment items show no stats, only their info text.
		if (item.stats != null && item.type != "Shipment")
		{
			List<NamedInt> stats = GetSortedStats(item, compareTo);
			int total = item.statSum;
			int count = 0;

			for (int i = 0, imax = stats.Count; i < imax; ++i)
			{
				NamedInt ns = stats[i];
				if (!string.IsNullOrEmpty(desc)) desc += "\n";

				if (compareTo != null)
				{
					// With a comparison item, red means lower than the other item's value for that
					// stat; without one, red simply means negative.
					if (ns.value < compareTo.GetStat(ns.name))
					{
						desc += "[c][990000]" + GetStatValue(ns) + "[-][/c] ";
					}
					else
					{
						desc += "[c][006600]" + GetStatValue(ns) + "[-][/c] ";
					}
				}
				else if (ns.value < 0)
				{
					desc += "[c][990000]" + GetStatValue(ns) + "[-][/c] ";
				}
				else
				{
					desc += "[c][006600]" + GetStatValue(ns) + "[-][/c] ";
				}
				desc += GetStatName(ns);
				++count;
			}
			
			// The sum line appears only for a positive total and at least two listed stats.
			if (total > 0 && count > 1)
			{
				if (compareTo != null)
				{
					int cnt = compareTo.statSum;
					desc += "\n\n- " + Localization.Get("Sum") + ": ";

					if (total < cnt) desc += "[c][990000]" + total + "[-][/c] ";
					else desc += "[c][006600]" + total + "[-][/c] ";
				}
				else desc += "\n\n- " + Localization.Get("Sum") + ": " + total;
			}
		}

		if (!string.IsNullOrEmpty(item.info))
		{
			if (!string.IsNullOrEmpty(desc)) desc += "\n\n";
			desc += "[ffcc00]" + item.info + "[-]";
		}

		// Turns literal backslash-n sequences, as they may appear in item info text, into real
		// line breaks.
		desc = desc.Replace("\\n", "\n");
		return desc;
	}

	/// <summary>
	/// Convert the specified number of hulls to health.
	/// </summary>

	[System.Diagnostics.DebuggerHidden, System.Diagnostics.DebuggerStepThrough]
	static public float HullToHealth (float hull) { return hull * 25f; }

	/// <summary>
	/// Convert the specified amount of health into number of hulls.
	/// </summary>

	[System.Diagnostics.DebuggerHidden, System.Diagnostics.DebuggerStepThrough]
	static public float HealthToHull (float hull) { return hull / 25f; }

	/// <summary>
	/// Convert the specified number of sails to health.
	/// </summary>

	[System.Diagnostics.DebuggerHidden, System.Diagnostics.DebuggerStepThrough]
	static public float SailsToHealth (float sails) { return sails * 25f; }

	/// <summary>
	/// Starts at a sentinel so the first read computes the value, unless the challenge level is
	/// itself -100.
	/// </summary>
	static int mLastLevel = -100;
	static float mRelativeStat;

	public static float baseStatValue
	{
		get
		{
			int lvl = GameZone.challengeLevel;

			if (mLastLevel != lvl)
			{
				mLastLevel = lvl;
				// Level 0 gives 120 and level 4 gives 140; the curves below measure stats against
				// this.
				mRelativeStat = 100f + (1f + lvl * 0.25f) * 20f;
			}
			return mRelativeStat;
		}
	}

	public static float GetPriceReduction (float stat)
	{
		float ratio = baseStatValue;
		// Below base, (1 + factor) squared runs from 0 at stat 0 to 1 at base; above, (1 -
		// factor/4) squared reaches 0 at five times base. With base 120, a stat of 60 gives 1.15
		// and a stat of 240 gives 0.9125.
		float factor = (stat - ratio) / ratio; // range -1 to 6+
		if (factor < 0f)
		{
			factor = 1f + factor;
			factor *= factor;
			return Mathf.Lerp(1.2f, 1f, factor);
		}
		factor = Mathf.Max(0f, 1f - (factor * 0.25f));
		factor *= factor;
		return Mathf.Lerp(0.8f, 1f, factor);
	}

	public static float GetDamageReduction (float stat)
	{
		float ratio = baseStatValue;
		float factor = (stat - ratio) / ratio;
		if (factor < 0f)
		{
			factor = 1f + factor;
			factor *= factor;
			// Same shape as price reduction: 1.5 at zero stat, 1 at base, down to 0.25 at five
			// times base.
			return Mathf.Lerp(1.5f, 1f, factor);
		}
		factor = Mathf.Max(0f, 1f - (factor * 0.25f));
		factor *= factor;
		return Mathf.Lerp(0.25f, 1f, factor);
	}

	public static float GetCritChance (float stat)
	{
		float ratio = baseStatValue;
		float factor = (stat - ratio) / ratio;
		if (factor < 0f)
		{
			factor = 1f + factor;
			factor *= factor;
			// Negative below base, down to -0.5 at zero stat; 0 at base; up to 0.75 at five times
			// base.
			return -Mathf.Lerp(0.5f, 0f, factor);
		}
		factor = Mathf.Max(0f, 1f - (factor * 0.25f));
		factor *= factor;
		return Mathf.Lerp(0.75f, 0f, factor);
	}

	public static float GetDeviationAngle (float stat)
	{
		float ratio = baseStatValue;
		float factor = (stat - ratio) / ratio;
		if (factor < 0f)
		{
			factor = 1f + factor;
			factor *= factor;
			return Mathf.Lerp(16f, 7f, factor);
		}
		// The 0.5 slope saturates at three times base, giving angles from 16 at zero stat through
		// 7 at base down to 1.
		factor = Mathf.Max(0f, 1f - (factor * 0.5f));
		factor *= factor;
		return Mathf.Lerp(1f, 7f, factor);
	}

	public static float GetMovementSpeed (float stat)
	{
		float ratio = baseStatValue;
		float factor = (stat - ratio) / ratio;
		if (factor < 0f)
		{
			factor = 1f + factor;
			factor *= factor;
			return Mathf.Lerp(3f, 4f, factor);
		}
		factor = Mathf.Max(0f, 1f - (factor * 0.25f));
		factor *= factor;
		// 3 at zero stat, 4 at base, 7 at five times base.
		return Mathf.Lerp(7f, 4f, factor);
	}

	public static float GetRangeMultiplier (float stat)
	{
		float ratio = baseStatValue;
		float factor = (stat - ratio) / ratio;
		if (factor < 0f)
		{
			factor = 1f + factor;
			factor *= factor;
			return Mathf.Lerp(0.65f, 1f, factor);
		}
		// The 0.35 slope saturates near 3.86 times base; the result runs from 0.65 through 1 to 2.
		factor = Mathf.Max(0f, 1f - (factor * 0.35f));
		factor *= factor;
		return Mathf.Lerp(2f, 1f, factor);
	}

	public static float GetMobilityFactor (float stat)
	{
		float ratio = baseStatValue;
		float factor = (stat - ratio) / ratio;
		if (factor < 0f)
		{
			factor = 1f + factor;
			factor *= factor;
			// Uses the same curve and limits as GetRangeMultiplier.
			return Mathf.Lerp(0.65f, 1f, factor);
		}
		factor = Mathf.Max(0f, 1f - (factor * 0.35f));
		factor *= factor;
		return Mathf.Lerp(2f, 1f, factor);
	}

	/// <summary>
	/// Format seconds into display time.
	/// </summary>

	static public string FormatTime (int sec)
	{
		// Minutes are not wrapped into hours: 125 gives "2:05" and 3700 gives "61:40".
		int min = sec / 60;
		sec -= min * 60;
		return min + ":" + ((sec < 10) ? "0" + sec : sec.ToString());
	}

	/// <summary>
	/// Format the specified level for display.
	/// </summary>

	static public string FormatLevel (int level)
	{
		return "(TP) " + level;
	}

	/// <summary>
	/// Get the specifier for the specified talent combination.
	/// </summary>

	static public string GetSpecialization (int id)
	{
		// Id 1 is offense, 2 is support, and any other id falls back to defense.
		if (id == 1) return Localization.Get(GameTools.specOffense);
		if (id == 2) return Localization.Get(GameTools.specSupport);
		return Localization.Get(GameTools.specDefense);
	}

	/// <summary>
	/// Convenience function that finds a closest valid node.
	/// </summary>

	static public PFNode FindClosestValidNode (Vector3 pos, float minHeight, float maxHeight, float maxDistance,
		bool simpleHeightCheck = true, bool mustBeReachable = true, bool ignoreObstacles = true)
	{
		if (Pathfinding.instance == null) return null;
		PFNode node = Pathfinding.instance.FindClosestValidNode(pos, minHeight, maxHeight,
			simpleHeightCheck, mustBeReachable, ignoreObstacles);
		if (node == null) return null;
		// Horizontal distance is compared squared against maxDistance squared; a node at or beyond
		// the limit is rejected as null.
		float dist = GetFlatSqrDistance(pos, node.pos);
		return (dist < maxDistance * maxDistance) ? node : null;
	}

	/// <summary>
	/// Use for debugging. Appends the specified text to a log file in the documents folder.
	/// </summary>

	static public void Log (string text)
	{
		string fileName = TNet.Tools.GetDocumentsPath("Debug/wwlog.txt");
		string folder = System.IO.Path.GetDirectoryName(fileName);
		if (!System.IO.Directory.Exists(folder)) System.IO.Directory.CreateDirectory(folder);
		// The second argument opens the file in append mode, so each call adds a line after
		// existing content.
		System.IO.StreamWriter sw = new System.IO.StreamWriter(fileName, true);
		sw.WriteLine(text);
		sw.Close();
	}
}
