using UnityEngine;
using TNet;

/// <summary>
/// The world-gen scene's keeper of the world data. The host loads the world from Worlds/NAME.dat (generating and saving
/// a new one from a random seed if there is none), saves it whenever it changes, and shares it with the other players.
/// The world options (GameConfig's) are kept and shared with it.
/// The world data stays after the scene is gone, so the zones can refer to it.
/// </summary>

[RequireComponent(typeof(TNObject))]
public class GameWorld : TNBehaviour
{
	public delegate void OnMapChanged ();

	/// <summary>
	/// Notification sent whenever the world map changes.
	/// </summary>

	static public OnMapChanged onMapChanged;

	// Generated world: width and height in zones, how many zones the factions explore, and the chance of blocked zones
	const int worldSize = 9;
	const int desiredZones = 24;
	const int blockedChance = 4;

	static GameWorld mInst;
	static WorldData mWorld;
	static string mFile;
	static bool mLocked = false;

	/// <summary>
	/// Current world data.
	/// </summary>

	static public WorldData worldMap { get { return mWorld; } }

	/// <summary>
	/// All zones of the world.
	/// </summary>

	static public ZoneData[] zones { get { return (mWorld != null) ? mWorld.zones : null; } }

	/// <summary>
	/// Seed the world was generated from.
	/// </summary>

	static public int seed { get { return (mWorld != null) ? mWorld.seed : 0; } }

	/// <summary>
	/// World zone the player is in, or null when in a private instance or without a world.
	/// </summary>

	static public ZoneData region { get { return GetZone(GameZone.id); } }

	/// <summary>
	/// Climate of the current zone. Private instances get a climate picked by their ID.
	/// </summary>

	static public ZoneData.Climate regionalClimate
	{
		get
		{
			ZoneData zone = region;
			return (zone != null) ? zone.climate : ZoneData.GetClimate(Mathf.Abs(GameZone.id) % 9);
		}
	}

	/// <summary>
	/// Once the world has been played on, it can no longer be edited.
	/// </summary>

	static public bool isLocked
	{
		get
		{
			return mLocked;
		}
		set
		{
			if (mLocked != value)
			{
				mLocked = value;
				Sync();
			}
		}
	}

	/// <summary>
	/// Retrieve the specified zone by its ID.
	/// </summary>

	static public ZoneData GetZone (int id)
	{
		if (mWorld == null || mWorld.zones == null) return null;
		return mWorld.GetZone(id);
	}

	/// <summary>
	/// Retrieve the specified zone by its coordinates.
	/// </summary>

	static public ZoneData GetZone (int x, int y) { return (mWorld != null) ? mWorld.GetZone(x, y) : null; }

	/// <summary>
	/// Save the world (host), send it with the world options to the other players, and notify the listeners.
	/// </summary>

	static public void Sync ()
	{
		if (mWorld != null)
		{
			if (TNManager.isHosting) Save();
			if (mInst != null && TNManager.isConnected)
				mInst.tno.Send("OnSyncWorld", Target.OthersSaved, mWorld.ToArray(), mLocked, GameConfig.allowPlayerShips,
					GameConfig.capPlayerStats, GameConfig.alwaysAtWar, GameConfig.challengeScale, GameConfig.damageScale);
		}
		if (onMapChanged != null) onMapChanged();
	}

	/// <summary>
	/// The current zone's channel info changed: apply it to the world map, count the zone's players, and keep it (host).
	/// </summary>

	static public void RefreshZoneInfo (string channelData, bool isLeavingZone)
	{
		ZoneData zone = region;
		if (zone == null) return;

		zone.SetFromChannelInfo(channelData);
		int players = GamePlayer.CountNonObservers();
		zone.playerCount = isLeavingZone ? Mathf.Max(0, players - 1) : players;

		if (TNManager.isHosting) Save();
		if (onMapChanged != null) onMapChanged();
	}

	void Awake () { mInst = this; }

	void OnDestroy () { if (mInst == this) mInst = null; }

	/// <summary>
	/// The host brings up the world named in the menu and shares it.
	/// </summary>

	void Start ()
	{
		if (TNManager.isHosting)
		{
			string name = PlayerPrefs.GetString("World Name");
			if (string.IsNullOrEmpty(name)) name = "World";
			string file = Tools.GetDocumentsPath("Worlds/" + name + ".dat");
			if (mWorld == null || mFile != file) Load(file);
			Sync();
		}
	}

	/// <summary>
	/// Load the world from the specified file, or generate a new one and save it there.
	/// The file holds the lock flag in its first byte, followed by the world data, then the world options (a file saved
	/// before they were kept ends with the world data, and the options stay as they are).
	/// </summary>

	static void Load (string file)
	{
		mFile = file;
		mWorld = null;
		mLocked = false;

		byte[] bytes = Tools.ReadFile(file);

		if (bytes != null && bytes.Length > 1)
		{
			System.IO.BinaryReader reader = new System.IO.BinaryReader(new System.IO.MemoryStream(bytes));
			mLocked = (reader.ReadByte() != 0);
			mWorld = Serialization.ReadObject<WorldData>(reader);
			if (reader.BaseStream.Position < bytes.Length) SetOptions(reader.ReadBoolean(), reader.ReadBoolean(),
				reader.ReadBoolean(), reader.ReadSingle(), reader.ReadSingle());
		}

		if (mWorld == null || mWorld.zones == null || mWorld.zones.Length == 0)
		{
			if (GameConfig.data == null) GameConfig.LoadLocalData();
			mLocked = false;
			mWorld = new WorldData();
			mWorld.Generate(Random.Range(1, int.MaxValue), worldSize, desiredZones, blockedChance);
			Debug.Log("Generated world " + mWorld.seed);
			Save();
		}
	}

	/// <summary>
	/// Save the world and its options to its file.
	/// </summary>

	static void Save ()
	{
		if (mWorld == null || mWorld.zones == null || string.IsNullOrEmpty(mFile)) return;
		System.IO.MemoryStream stream = new System.IO.MemoryStream();
		System.IO.BinaryWriter writer = new System.IO.BinaryWriter(stream);
		writer.Write((byte)(mLocked ? 1 : 0));
		Serialization.WriteObject(writer, mWorld);
		writer.Write(GameConfig.allowPlayerShips);
		writer.Write(GameConfig.capPlayerStats);
		writer.Write(GameConfig.alwaysAtWar);
		writer.Write(GameConfig.challengeScale);
		writer.Write(GameConfig.damageScale);
		Tools.WriteFile(mFile, stream.ToArray(), false);
	}

	/// <summary>
	/// Set the world options: allow player ships, cap player stats, always at war (PvP), challenge and damage.
	/// </summary>

	static void SetOptions (bool ships, bool cap, bool war, float challenge, float damage)
	{
		GameConfig.allowPlayerShips = ships;
		GameConfig.capPlayerStats = cap;
		GameConfig.alwaysAtWar = war;
		GameConfig.challengeScale = challenge;
		GameConfig.damageScale = damage;
	}

	/// <summary>
	/// World data and options sent by another player.
	/// </summary>

	[RFC]
	protected void OnSyncWorld (byte[] data, bool locked, bool ships, bool cap, bool war, float challenge, float damage)
	{
		mWorld = WorldData.FromArray(data);
		mLocked = locked;
		SetOptions(ships, cap, war, challenge, damage);
		if (TNManager.isHosting) Save();
		if (onMapChanged != null) onMapChanged();
	}
}
