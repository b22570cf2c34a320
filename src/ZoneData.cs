using UnityEngine;
using TNet;

/// <summary>
/// This is the zone data that is shared with the server and other players.
/// </summary>

[System.Serializable]
public class ZoneData : IBinarySerializable
{
	public enum Climate
	{
		// Negative numbers are north, positive numbers are south
		Arctic		= -4,
		Boreal		= -3,
		Subarctic	= -2,
		Maritime	= -1,
		Mediterranean	= 0,
		Subtropical		= 1,
		Monsoon			= 2,
		Savanna			= 3,
		Arid			= 4,
	}

	// ZoneData assigned to this zone
	public int id;

	// ZoneData's coordinates on the world map
	public int x;
	public int y;

	// Level of the zone, 13 being the first "real" level
	public byte[] distance = new byte[] { 255, 255, 255, 255, 255, 255, 255, 255 };

	// Each zone will have 8 bytes for its faction town counts.
	public byte[] factions = new byte[8];

	// Whether this zone is completely blocked off
	public bool isBlocked = false;

	// Amount of time the zone stays contested (less than 0: the time it can't be challenged after a war)
	public float contestedTime = 0f;

	// Number of human players currently present in this zone
	[System.NonSerialized] public int playerCount = 0;

	/// <summary>
	/// Retrieve the climate for the specified zone.
	/// </summary>

	public static Climate GetClimate (int index)
	{
		switch (index)
		{
			// Index 0..8 maps to -4..4, and anything else falls back to Mediterranean.
			case 0:	return Climate.Arctic;
			case 1:	return Climate.Boreal;
			case 2:	return Climate.Subarctic;
			case 3:	return Climate.Maritime;
			case 4:	return Climate.Mediterranean;
			case 5:	return Climate.Subtropical;
			case 6:	return Climate.Monsoon;
			case 7:	return Climate.Savanna;
			case 8:	return Climate.Arid;
		}
		return Climate.Mediterranean;
	}

	/// <summary>
	/// Challenge level is stored in the distance[]
	/// </summary>

	public int challengeLevel
	{
		get
		{
			// 255 marks an unset level and reads as 13. A set value above 255 wraps in the byte,
			// and setting 255 reads back as 13.
			return (distance[0] == 255) ? 13 : distance[0];
		}
		set
		{
			distance[0] = (byte)value;
		}
	}

    /// <summary>
    /// Pirates have a level based around the normal ai levels
    /// </summary>
    public int pirateLevel
    {
        get
        {
            int level = challengeLevel - 2; // two lower levels than normal
            return level;
        }
    }

	/// <summary>
	/// Estimated latitude, where 0 is the top.
	/// </summary>

	public float relativeLatitude
	{
		get
		{
			// 0 for the first row, 1 for the last.
			return (float)y / (GameWorld.worldMap.size - 1);
		}
	}

	/// <summary>
	/// Climate zone on a scale of -4 (arctic) to 4 (arid).
	/// </summary>

	public Climate climate
	{
		get
		{
			// The first row is Arid (4) and the last is Arctic (-4); a latitude of 0.5 gives
			// Mediterranean.
			int index = Mathf.RoundToInt(Mathf.Lerp(4f, -4f, relativeLatitude));
			return (Climate)index;
		}
	}

	/// <summary>
	/// Base temperature within the zone itself. +-3 variance.
	/// </summary>

	public float baseTemperature
	{
		get
		{
			// 32 degrees at the first row, down to -5 at the last.
			return Mathf.Lerp(32f, -5f, relativeLatitude);
		}
	}

	/// <summary>
	/// Range of temperatures the zone can have.
	/// </summary>

	public Vector2 baseTemperatureRange
	{
		get
		{
			float baseTemp = baseTemperature;
			float range = 3f;
			// Blocked zones get ±8 instead of ±3.
			if (isBlocked) range += 5f;
			return new Vector2(baseTemp - range, baseTemp + range);
		}
	}

	/// <summary>
	/// Returns the presumed temperature of the zone (average with its neighbors).
	/// </summary>

	public Vector2 temperature
	{
		get
		{
			ZoneData left = GameWorld.GetZone(x - 1, y);
			ZoneData right = GameWorld.GetZone(x + 1, y);
			ZoneData bottom = GameWorld.GetZone(x, y - 1);
			ZoneData top = GameWorld.GetZone(x, y + 1);
			int count = 1;

			Vector2 temp = baseTemperatureRange;

			if (left != null)
			{
				temp += left.baseTemperatureRange;
				++count;
			}

			if (right != null)
			{
				temp += right.baseTemperatureRange;
				++count;
			}

			if (bottom != null)
			{
				temp += bottom.baseTemperatureRange;
				++count;
			}

			if (top != null)
			{
				temp += top.baseTemperatureRange;
				++count;
			}

			// Only neighbours that exist are averaged, so a corner zone with two neighbours
			// divides by 3.
			return temp / count;
		}
	}

	/// <summary>
	/// Determine the dominant faction.
	/// </summary>

	public int dominantPlayerFaction
	{
		get
		{
			int index = 0;
			int guardians = 0;

			// Ignore the neutral faction
			for (int i = 1; i < factions.Length; ++i)
			{
				// The strict comparison keeps the lowest index on ties. 0 is returned when no
				// player faction has a town.
				if (factions[i] > guardians)
				{
					guardians = factions[i];
					index = i;
				}
			}

			return index;
		}
	}

	/// <summary>
	/// Determine the dominant faction.
	/// </summary>

	public int dominantFaction
	{
		get
		{
			int index = 0;
			int guardians = 0;

			for (int i = 0; i < factions.Length; ++i)
			{
				if (factions[i] > guardians)
				{
					guardians = factions[i];
					index = i;
				}
			}

			return index;
		}
	}

    /// <summary>
    /// Retrieve the total number of towns.
    /// </summary>

    public int townCount 
    { 
        get { 
            int count = 0; 
            for (int i = 0; i < factions.Length; ++i) 
                count += factions[i]; 
            return count; 
        } 
    }

	/// <summary>
	/// Retrieve the faction that owns the zone, or 0 if no single faction owns it.
	/// </summary>

	public int zoneOwner
	{
		get
		{
			// Any neutral town means no faction owns the zone
			if (factions[0] != 0) return 0;

			int fac = 0;

			// Run the list of towns
			for (int i = 1, imax = factions.Length; i < imax; ++i)
			{
				if (factions[i] != 0)
				{
					// Contested zone on the second faction found
					if (fac != 0) return 0;
					fac = i;
				}
			}

			// Zone is owned by this player
			return fac;
		}
	}

	/// <summary>
	/// Whether the zone is currently in war (contested, or held by more than one faction in an always-at-war world)
	/// </summary>

	public bool isAtWar
	{
		get
		{
			if (contestedTime > 0f) return true;

			if (GameConfig.alwaysAtWar)
			{
				int count = 0;

				for (int i = 0; i < factions.Length; ++i)
				{
					// Counts the neutral faction too.
					if (factions[i] > 0) ++count;
				}

				return count > 1;
			}
			return false;
		}
	}

	/// <summary>
	/// Binary serialization function for networking, disk and file saving.
	/// </summary>

	public void Serialize (System.IO.BinaryWriter writer)
	{
		Serialization.WriteInt(writer, id);
		Serialization.WriteInt(writer, x);
		Serialization.WriteInt(writer, y);
		// Arrays are written without a length, so both ends need 8 entries in each. Field order
		// must match Deserialize, and playerCount is not sent.
		for (int i = 0; i < factions.Length; ++i) writer.Write(factions[i]);
		for (int i = 0; i < distance.Length; ++i) writer.Write(distance[i]);
		writer.Write(isBlocked);
		writer.Write(contestedTime);
	}

	/// <summary>
	/// Binary deserialization function for networking, disk and file saving.
	/// </summary>

	public void Deserialize (System.IO.BinaryReader reader)
	{
		id = Serialization.ReadInt(reader);
		x = Serialization.ReadInt(reader);
		y = Serialization.ReadInt(reader);
		for (int i = 0; i < factions.Length; ++i) factions[i] = reader.ReadByte();
		for (int i = 0; i < distance.Length; ++i) distance[i] = reader.ReadByte();
		isBlocked = reader.ReadBoolean();
		contestedTime = reader.ReadSingle();
	}

	/// <summary>
	/// Update the channel info for all players to see.
	/// </summary>

	public void UpdateChannelInfo (bool war, long warTime, bool isLeavingZone)
	{
		if (TNManager.isConnected)
		{
			System.Text.StringBuilder str = new System.Text.StringBuilder();

			for (int i = 0; i < factions.Length; ++i)
			{
				byte b = factions[i];
				// One character per faction: 0–9 as digits, and 10 and up from 'A', so 12 becomes
				// 'C'. The result looks like "71000000|0|0", and SetFromChannelInfo reverses it.
				if (b < 10) str.Append(b);
				else str.Append((char)('A' + (b - 10)));
			}

			str.Append('|');
			str.Append(war ? 1 : 0);
			str.Append('|');
			str.Append(warTime);

			string channelData = str.ToString();

			TNManager.BeginSend(Packet.RequestSetChannelData).Write(channelData);
			TNManager.EndSend();

			// Set the level's channel info as well
			GameWorld.RefreshZoneInfo(channelData, isLeavingZone);
		}
	}

	/// <summary>
	/// Set the zone data based on the channel info from the server.
	/// </summary>

	public void SetFromChannelInfo (string data)
	{
		string[] lines = data.Split('|');
		string line = lines[0];

		// Factions are read only when the first field has a character for each of them.
		if (line.Length >= factions.Length)
		{
			for (int i = 0; i < factions.Length; ++i)
			{
				char ch = line[i];
				if (ch <= '9') factions[i] = (byte)(ch - '0');
				else factions[i] = (byte)(10 + ch - 'A');
			}
		}

		// War fields are read only when all three parts are present.
		if (lines.Length > 2)
		{
			int war = 0;
			int.TryParse(lines[1], out war);

			if (war == 0)
			{
				contestedTime = 0f;
			}
			else
			{
				long serverTime = TNManager.serverTime;
				long newTime = serverTime;
				// The time is a server timestamp in milliseconds, so 5000 ms ahead gives 5 s. A
				// failed parse sets newTime to 0, and times in the past clamp to 0.
				long.TryParse(lines[2], out newTime);
				float diffTime = Mathf.Max(0f, (newTime - serverTime) * 0.001f);
				// 1 means contested. Any other nonzero value stores the time as negative: the span
				// during which the zone can't be challenged.
				contestedTime = (war == 1) ? diffTime : -diffTime;
			}
		}
	}
}
