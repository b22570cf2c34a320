using System.IO;
using UnityEngine;

/// <summary>
/// Named resource value, such as a stat or a salvage amount.
/// </summary>

[System.Serializable]
public class Resource : TNet.IBinarySerializable
{
	public string name;
	public TNet.ObsInt value;

	/// <summary>
	/// Simple constructor.
	/// </summary>

	public Resource () { }
	
	/// <summary>
	/// Convenience constructor.
	/// </summary>

	public Resource (string name, int value)
	{
		this.name = name;
		this.value = new TNet.ObsInt(value);
	}

	/// <summary>
	/// Write the resource to the specified writer.
	/// </summary>

	public void Serialize (BinaryWriter writer)
	{
		writer.Write(name);
		// The stored int is the obscured form, whereas PlayerItem's own serialization writes
		// revealed values.
		writer.Write(value.obscured);
	}

	/// <summary>
	/// Read the resource from the specified reader.
	/// </summary>

	public void Deserialize (BinaryReader reader)
	{
		name = reader.ReadString();
		value.obscured = reader.ReadInt32();
	}
}

[System.Serializable]
public class PlayerItem : TNet.IDataNodeSerializable, TNet.IBinarySerializable
{
	/// <summary>
	/// Quality 10 or less costs twice the stat sum. Each step above 10 multiplies by (1 + g), with
	/// g starting at 3 and shrinking 20% per step. For example, statSum 50 at quality 12 gives 100
	/// × 4 × 3.4 = 1360.
	/// </summary>
	static public int CalculateGoldToUpgrade (int quality, int statSum)
	{
		float g = 3f;
		float val = statSum * 2f;

		for (int i = 10; i < quality; ++i)
		{
			val *= (1f + g);
			g *= 0.8f;
		}
		return Mathf.RoundToInt(val);
	}

	public string name = "Junk";
	public string type;
	public string icon = "Item - Crates";
	public int quality;
	public string info;
	public int gold;

	public Resource[] stats;
	public Resource[] salvage;
	public string[] attachables;
	public string[] effects;
	public TNet.DataNode quest;

	/// <summary>
	/// Color associated with this item.
	/// </summary>

	public Color color
	{
		get
		{
			// Quality-based colors
			switch (quality)
			{
				case 7: return new Color(0.4f, 0.4f, 0.4f);			// Junk - Gray
				case 8: return new Color(0.6f, 0.6f, 0.6f);			// Trash - Gray
				case 9: return new Color(0.8f, 0.8f, 0.8f);			// Piece - White
				case 10: return Color.white;						// Normal - White
				
				case 11: return new Color32(0xA7, 0xFF, 0x00, 255);	// Uncommon - Green
				case 12: return new Color32(0x00, 0xFF, 0xB5, 255);	// Rare - Aqua
				case 13: return new Color32(0x00, 0x80, 0xFF, 255);	// Epic - Blue
				case 14: return new Color32(0xC5, 0x40, 0xFF, 255);	// Legendary - Purple
				case 15: return new Color32(0xFF, 0x82, 0x00, 255);	// Unique - Orange
			}
			// Qualities outside 7 to 15 fall back to light gray.
			return new Color(0.75f, 0.75f, 0.75f);
		}
	}

	/// <summary>
	/// Item's caption based on type and level.
	/// </summary>

	public string caption
	{
		get
		{
			if (!string.IsNullOrEmpty(type))
			{
				// These types never get a caption.
				if (type == "Dye" || type == "Paint" || type == "Symbol") return string.Empty;
				if (type == "Cargo") return Localization.Get("Cargo");
				if (type == "Shipment") return Localization.Get("Shipment");
				if (type == "Flag") return Localization.Get("Flag");
				if (type == "Tool") return Localization.Get("Tool");

				// For example, type "Hull" at quality 12 formats "Hull Item" with the "Hull12"
				// text and appends " (+2)".
				int upgrades = quality - 10;
				string caption = Localization.Format(type + " Item", Localization.Get(type + quality));
				int reqLvl = level;
				// Level -1 marks an item without levels, which gets no talent point prefix.
				if (reqLvl != -1) caption = "(TP) " + talentPointRequirement + " " + caption;
				if (quality > 10) caption += " (+" + upgrades + ")";
				// The color tag is added when the level exceeds a third of the player's talent
				// points, using integer division.
				return (reqLvl > MyPlayer.talentPoints / 3) ? "[c][840000]" + caption : caption;
			}
			return string.Empty;
		}
	}

	/// <summary>
	/// Name of the primary stat being listed.
	/// </summary>

	public string highestStat
	{
		get
		{
			if (stats != null)
			{
				int val = int.MinValue;
				string name = null;

				for (int i = 0, imax = stats.Length; i < imax; ++i)
				{
					Resource r = stats[i];
					// Level is skipped, and on ties the first stat wins. Null comes back when no
					// other stat exists.
					if (r.name == "Level") continue;

					if (r.value > val)
					{
						val = r.value.revealed;
						name = r.name;
					}
				}
				return name;
			}
			return null;
		}
	}

	/// <summary>
	/// Cost an item of specified level with specified stat sum will have to be brough to the specified quality.
	/// </summary>

	public int goldToUpgrade { get { return CalculateGoldToUpgrade(quality, statSum); } }

	/// <summary>
	/// Whether this item can have multiple quanities in the same slot.
	/// </summary>

	public bool canBeBundled
	{
		get { return type == "Hull" || type == "Sails" || type == "Cannons" || type == "Ammo"
		|| type == "Crew" || type == "Captain" || type == "Specialist"; }
	}

	/// <summary>
	/// Talent points an item will need to be upgraded by 1 quality.
	/// </summary>

	public int talentPointsToUpgrade { get { return 1; } }

	/// <summary>
	/// Sum of all the stats.
	/// </summary>

	public int statSum
	{
		get
		{
			int val = 0;
			if (stats != null)
			{
				for (int i = 0; i < stats.Length; ++i)
				{
					Resource res = stats[i];
					// Zero values and the Level entry are excluded.
					if (res.value == 0 || res.name == "Level") continue;
					val += res.value.revealed;
				}
			}
			return val;
		}
	}

	/// <summary>
	/// Level of this equipment.
	/// </summary>

	public int level
	{
		get
		{
			float baseStatSum = GameConfig.GetBaseItemStatSum(type);
			// A base stat sum of exactly 1 marks a type without levels, reported as -1.
			if (baseStatSum == 1f) return -1;
			return GameConfig.GetItemLevel(statSum, quality, baseStatSum);
		}
	}

	/// <summary>
	/// Talent points required in order to use this item.
	/// </summary>

	public int talentPointRequirement { get { return GameTools.LevelToTalentPoints(level); } }

	/// <summary>
	/// Morph this item so that it reflects the specified level.
	/// </summary>

	public void MakeLevel (int lvl)
	{
		float baseStatSum = GameConfig.GetBaseItemStatSum(type);
		if (baseStatSum == 1f) return;
		int curLvl = GameConfig.GetItemLevel(statSum, quality, baseStatSum);
		float curCost = GameConfig.GetItemStatMultiplier(curLvl, quality, baseStatSum);
		float destCost = GameConfig.GetItemStatMultiplier(lvl, quality, baseStatSum);

		// stats must be non-null here. Stats below 10 keep their value; the others scale by the
		// cost ratio. For example, 100 at cost 2 moved to cost 3 becomes 150.
		for (int i = 0; i < stats.Length; ++i)
		{
			Resource res = stats[i];
			if (res.value.revealed < 10) continue;
			int val = res.value.revealed;
			if (val > 5) val = Mathf.RoundToInt(val * destCost / curCost);
			res.value = new TNet.ObsInt(val);
		}
	}

	/// <summary>
	/// Clear the content of this item and start over.
	/// </summary>

	public void Clear () { stats = null; salvage = null; attachables = null; effects = null; }

	/// <summary>
	/// Locate the specified resource on the list.
	/// </summary>

	static Resource Get (ref Resource[] list, string name, bool createIfMissing)
	{
		// Empty names give null, so callers that create on miss need a non-empty name.
		if (string.IsNullOrEmpty(name)) return null;

		// Find the stat if it already exists
		if (list != null)
		{
			// When names repeat, the first match wins.
			for (int i = 0, imax = list.Length; i < imax; ++i)
				if (list[i].name == name)
					return list[i];
		}

		// Create a new stat
		if (!createIfMissing) return null;
		Resource res = new Resource(name, 0);

		// Append the stat to the end of the list
		if (list == null)
		{
			list = new Resource[1];
			list[0] = res;
		}
		else
		{
			// The array grows by one per new entry, and ref lets the caller's field see the new
			// array.
			System.Array.Resize(ref list, list.Length + 1);
			list[list.Length - 1] = res;
		}
		return res;
	}

	/// <summary>
	/// Whether the player meets the item requirements.
	/// </summary>

	public bool meetsLevelRequirement
	{
		get
		{
			int tp = talentPointRequirement;
			// A requirement of 0 always passes without asking MyPlayer.
			return (tp == 0 || MyPlayer.MeetsTalentRequirement(tp));
		}
	}

	/// <summary>
	/// Returns the stat value at the specified index. Internal code.
	/// </summary>

	public int GetStatValue (int index) { return (stats != null && index < stats.Length) ? stats[index].value.revealed : 0; }

	/// <summary>
	/// Get a specific stat's value.
	/// </summary>

	public int GetStat (string statName, int defaultValue = 0)
	{
		Resource res = Get(ref stats, statName, false);
		return (res != null) ? res.value.revealed : defaultValue;
	}

	/// <summary>
	/// Set a specific stat's value.
	/// </summary>

	public void SetStat (string statName, int value) { Get(ref stats, statName, true).value.revealed = value; }

	/// <summary>
	/// Increment a specific stat by the specified amount.
	/// </summary>

	public void AddStat (string statName, int value) { Get(ref stats, statName, true).value.revealed += value; }

	/// <summary>
	/// Set a salvage resource's value.
	/// </summary>

	public void SetSalvage (string resName, int value) { Get(ref salvage, resName, true).value.revealed = value; }

	/// <summary>
	/// Create a copy of this item.
	/// </summary>

	public PlayerItem Clone ()
	{
		PlayerItem item = new PlayerItem();
		item.name = name;
		item.type = type;
		item.icon = icon;
		item.info = info;
		item.gold = gold;
		// Quality 0 is copied as 10.
		item.quality = (quality == 0) ? 10 : quality;

		if (stats != null)
		{
			// Copying through SetStat merges repeated names, so the first entry ends up with the
			// last value.
			for (int i = 0; i < stats.Length; ++i)
				item.SetStat(stats[i].name, stats[i].value.revealed);
		}
		if (salvage != null)
		{
			for (int i = 0; i < salvage.Length; ++i)
				item.SetSalvage(salvage[i].name, salvage[i].value.revealed);
		}

		if (attachables != null)
		{
			item.attachables = new string[attachables.Length];
			for (int i = 0; i < attachables.Length; ++i) item.attachables[i] = attachables[i];
		}

		if (effects != null)
		{
			item.effects = new string[effects.Length];
			for (int i = 0; i < effects.Length; ++i) item.effects[i] = effects[i];
		}

		if (quest != null) item.quest = quest.Clone();

		return item;
	}

	/// <summary>
	/// Helper function used to add or modify the specified stat in the list.
	/// </summary>

	static void AddStat (TNet.List<NamedInt> list, string statName, int statValue)
	{
		// An existing entry of the same name is added onto instead of duplicated.
		for (int i = 0; i < list.size; ++i)
		{
			NamedInt stat = list[i];
			if (stat.name == statName) { stat.value += statValue; return; }
		}
		list.Add(new NamedInt(statName, statValue));
	}

	/// <summary>
	/// Helper function used to add or modify the specified stat in the list.
	/// </summary>

	static void AddStat (System.Collections.Generic.List<NamedInt> list, string statName, int statValue)
	{
		for (int i = 0, imax = list.Count; i < imax; ++i)
		{
			NamedInt stat = list[i];
			if (stat.name == statName) { stat.value += statValue; return; }
		}
		list.Add(new NamedInt(statName, statValue));
	}

	/// <summary>
	/// Add elements to the end of the specified list.
	/// </summary>

	public void AddStats (System.Collections.Generic.List<NamedInt> list, int playerLevel)
	{
		if (stats != null)
		{
			// If the item's level is higher than the player's level, scale it down
			if (stats != null)
			{
				// Find the item's level
				int itemLevel = level;
				// With forcing or capping on, stats scale toward the zone level, and unless forced
				// only when the item is more than one level above the zone. The player level is
				// not consulted on that path. Without either, stats scale toward the player level.
				bool forced = GameConfig.forceScaleStats;

				if (itemLevel != -1)
				{
					if (forced || GameConfig.capPlayerStats)
					{
						int zoneLevel = GameZone.challengeLevel;

						if (forced || itemLevel > zoneLevel + 1)
						{
							float itemMult = GameConfig.GetItemCostMultiplier(itemLevel);
							float zoneMult = GameConfig.GetItemCostMultiplier(zoneLevel);
							float mult = zoneMult / itemMult;

							for (int i = 0, imax = stats.Length; i < imax; ++i)
							{
								int val = GetStatValue(i);
								// Values of 5 or less are never scaled. For example, a mult of 0.5
								// turns 40 into 20.
								if (val > 5) val = Mathf.RoundToInt(val * mult);
								AddStat(list, stats[i].name, val);
							}
							return;
						}
					}
					else if (itemLevel > playerLevel)
					{
						// Gear's level is higher than the player's, scale it down
						float itemMult = GameConfig.GetItemCostMultiplier(itemLevel);
						float playerMult = GameConfig.GetItemCostMultiplier(playerLevel);

						for (int i = 0, imax = stats.Length; i < imax; ++i)
						{
							int val = GetStatValue(i);
							// For example, item multiplier 4 and player multiplier 2 turn 40 into
							// 20.
							if (val > 5) val = Mathf.RoundToInt(val / itemMult * playerMult);
							AddStat(list, stats[i].name, val);
						}
						return;
					}
				}
			}

			// No modification needed? Just add the stats directly
			for (int i = 0, imax = stats.Length; i < imax; ++i)
				AddStat(list, stats[i].name, GetStatValue(i));
		}
	}

	/// <summary>
	/// Retrieve the faction associated with this flag.
	/// </summary>

	public int GetFlagFaction ()
	{
		// Only a single-character info is read, so factions range from 0 to 9, and a non-digit
		// gives 0.
		if (type == "Flag" && info != null && info.Length == 1)
		{
			int val = 0;
			int.TryParse(info, out val);
			return val;
		}
		return 0;
	}

	/// <summary>
	/// Binary serialization.
	/// </summary>

	public void Serialize (BinaryWriter writer)
	{
		// name must be non-null, since BinaryWriter throws on a null string. Field order must
		// match Deserialize exactly.
		writer.Write(name);
		writer.Write(string.IsNullOrEmpty(type) ? string.Empty : type);
		writer.Write(string.IsNullOrEmpty(icon) ? string.Empty : icon);
		writer.Write(string.IsNullOrEmpty(info) ? string.Empty : info);
		// gold is cut to 0 to 65535 and quality to 0 to 255, and larger values wrap.
		writer.Write((ushort)gold);
		writer.Write((byte)quality);

		// Null and empty arrays both write a length of 0 and read back as null.
		int length = (stats != null) ? stats.Length : 0;
		TNet.Serialization.WriteInt(writer, length);

		for (int i = 0; i < length; ++i)
		{
			Resource r = stats[i];
			writer.Write(r.name);
			TNet.Serialization.WriteInt(writer, r.value.revealed);
		}

		length = (salvage != null) ? salvage.Length : 0;
		TNet.Serialization.WriteInt(writer, length);

		for (int i = 0; i < length; ++i)
		{
			Resource r = salvage[i];
			writer.Write(r.name);
			TNet.Serialization.WriteInt(writer, r.value.revealed);
		}

		length = (attachables != null) ? attachables.Length : 0;
		TNet.Serialization.WriteInt(writer, length);

		for (int i = 0; i < length; ++i) writer.Write(attachables[i]);

		length = (effects != null) ? effects.Length : 0;
		TNet.Serialization.WriteInt(writer, length);

		for (int i = 0; i < length; ++i) writer.Write(effects[i]);

		TNet.Serialization.WriteObject(writer, quest);
	}

	/// <summary>
	/// Binary deserialization.
	/// </summary>

	public void Deserialize (BinaryReader reader)
	{
		// Null strings were written as empty, so they come back as empty strings rather than null.
		name = reader.ReadString();
		type = reader.ReadString();
		icon = reader.ReadString();
		info = reader.ReadString();
		gold = reader.ReadUInt16();
		quality = reader.ReadByte();
		int length = TNet.Serialization.ReadInt(reader);

		// Stats
		if (length > 0)
		{
			stats = new Resource[length];

			for (int i = 0; i < length; ++i)
			{
				stats[i] = new Resource(reader.ReadString(), TNet.Serialization.ReadInt(reader));
			}
		}
		else stats = null;

		// Salvage
		length = TNet.Serialization.ReadInt(reader);

		if (length > 0)
		{
			salvage = new Resource[length];

			for (int i = 0; i < length; ++i)
			{
				salvage[i] = new Resource(reader.ReadString(), TNet.Serialization.ReadInt(reader));
			}
		}
		else salvage = null;

		length = TNet.Serialization.ReadInt(reader);

		if (length > 0)
		{
			attachables = new string[length];
			for (int i = 0; i < length; ++i) attachables[i] = reader.ReadString();
		}
		else attachables = null;

		length = TNet.Serialization.ReadInt(reader);

		if (length > 0)
		{
			effects = new string[length];
			for (int i = 0; i < length; ++i) effects[i] = reader.ReadString();
		}
		else effects = null;

		quest = TNet.Serialization.ReadObject<TNet.DataNode>(reader);
	}

	/// <summary>
	/// Data-node serialization.
	/// </summary>

	public void Serialize (TNet.DataNode node)
	{
		node.AddChild("name", name);
		if (!string.IsNullOrEmpty(type)) node.AddChild("type", type);
		if (!string.IsNullOrEmpty(icon)) node.AddChild("icon", icon);
		if (!string.IsNullOrEmpty(info)) node.AddChild("info", info);
		if (gold > 0) node.AddChild("gold", (ushort)gold);
		if (quality != 0) node.AddChild("quality", (byte)quality);

		if (stats != null && stats.Length > 0)
		{
			TNet.DataNode child = node.AddChild("Stats");
			for (int i = 0, imax = stats.Length; i < imax; ++i)
			{
				Resource res = stats[i];
				child.AddChild(res.name, res.value.revealed);
			}
		}

		if (salvage != null && salvage.Length > 0)
		{
			TNet.DataNode child = node.AddChild("Salvage");
			for (int i = 0, imax = salvage.Length; i < imax; ++i)
			{
				Resource res = salvage[i];
				child.AddChild(res.name, res.value.revealed);
			}
		}

		if (attachables != null && attachables.Length > 0)
			node.AddChild("Attach", attachables);

		if (effects != null && effects.Length > 0)
			node.AddChild("Effects", effects);

		// The quest node is added as a direct child, and Deserialize finds it only under the name
		// "Quest".
		if (quest != null) node.children.Add(quest.Clone());
	}

	/// <summary>
	/// Data-node deserialization.
	/// </summary>

	public void Deserialize (TNet.DataNode node)
	{
		name = node.GetChild<string>("name");
		type = node.GetChild<string>("type");
		// Only icon passes its current value as the fallback when the child is absent.
		icon = node.GetChild<string>("icon", icon);
		info = node.GetChild<string>("info");
		gold = node.GetChild<ushort>("gold");
		quality = node.GetChild<byte>("quality");

		// Stats
		TNet.DataNode stats = node.GetChild("Stats");

		// When Stats or Salvage is absent, the existing arrays are left unchanged rather than
		// cleared.
		if (stats != null)
		{
			this.stats = new Resource[stats.children.size];

			for (int i = 0, imax = stats.children.size; i < imax; ++i)
			{
				TNet.DataNode child = stats.children[i];
				this.stats[i] = new Resource(child.name, child.Get<int>());
			}
		}

		// The local stats variable is reused for the Salvage node.
		stats = node.GetChild("Salvage");

		// Salvage
		if (stats != null)
		{
			this.salvage = new Resource[stats.children.size];

			for (int i = 0, imax = stats.children.size; i < imax; ++i)
			{
				TNet.DataNode child = stats.children[i];
				this.salvage[i] = new Resource(child.name, child.Get<int>());
			}
		}

		// Attachables
		attachables = node.GetChild("Attach", (string[])null);

		// Effects
		effects = node.GetChild("Effects", (string[])null);

		// Quests
		quest = node.GetChild("Quest");
	}

	/// <summary>
	/// Convert this player item into its data node representation.
	/// </summary>

	public override string ToString ()
	{
		// The root node is named "Item".
		TNet.DataNode node = new TNet.DataNode("Item");
		Serialize(node);
		return node.ToString();
	}
}
