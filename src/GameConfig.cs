using UnityEngine;
using TNet;

/// <summary>
/// The game's rules and configuration. The configuration data (factions, ships, items, talents, skills, quests, loot,
/// prices, production, names, sayings and tips) is read from the "Config" text file (a modder's Config.txt in the
/// working folder first, then the one in Resources). The world options are kept here as well.
/// The attached TNObject receives the "CW" (cheat warning), "Kick" and "Summon" messages.
/// </summary>

[RequireComponent(typeof(TNObject))]
public class GameConfig : TNBehaviour
{
	/// <summary>
	/// How one side sees the other.
	/// </summary>

	public enum Reaction
	{
		Friendly,
		Neutral,
		Hostile,
	}

	/// <summary>
	/// Who applies the damage: the target's owner, the source's owner, or the host for everyone.
	/// </summary>

	public enum DamageApplication
	{
		Target,
		Source,
		Anyone,
	}

	/// <summary>
	/// Game's version, in YYMMDD + build number format.
	/// </summary>

	public const int version = 2612110;

	/// <summary>
	/// Instance of the game's configuration script, receiving the global messages.
	/// </summary>

	static public GameConfig instance;

	/// <summary>
	/// Random number generator used by the game's logic.
	/// </summary>

	static public RandomGenerator random = new RandomGenerator();

	// World options
	static public bool alwaysAtWar = false;
	static public bool allowPlayerShips = true;
	static public bool capPlayerStats = false;
	static public bool forceScaleStats = false;
	static public bool useBetaFeatures = false;
	static public bool useFogOfWar = true;
	static public bool saveInBinary = true;
	static public bool saveCompressed = false;
	static public bool canPlayOnline = true;
	static public bool canLiberateTowns = true;
	static public bool elevatedPrivileges = false;
	static public bool sharedInstanceExperience = true;
	static public int maxPirates = 6;
	static public float minSpeed = 0.5f;
	static public float maxSpeed = 1f;
	static public int terrainMaskLimit = 100;
	static public int maximumChallengeLevel = 20;
	static public DamageApplication damageApplication = DamageApplication.Target;

	/// <summary>
	/// Only the host can change the world options.
	/// </summary>

	static public bool canChangeOptions { get { return TNManager.isHosting; } }

	/// <summary>
	/// Challenge option, 0 to 1. 0.5 is the normal challenge.
	/// </summary>

	static public float challengeScale = 0.5f;

	/// <summary>
	/// Damage option, 0 to 1. 0.5 is the normal damage.
	/// </summary>

	static public float damageScale = 0.5f;

	/// <summary>
	/// Lowest challenge multiplier seen in the current zone. Rewards follow it, so raising the challenge midway pays nothing.
	/// </summary>

	static public float rewardScale = 1f;

	static public Color defaultHull0 = new Color(0.25f, 0.2f, 0.15f);
	static public Color defaultHull1 = new Color(0.6f, 0.5f, 0.35f);

	static DataNode mData;

	// Equipment types that random items are chosen from
	static string[] mEquipment = new string[] { "Hull", "Sails", "Cannons", "Ammo", "Crew", "Captain" };

	// Quests found in shipwrecks: they set themselves up once they are picked up
	static string[] mFoundQuests = new string[] { "QuestExchange", "QuestUncoverShipment" };

	// Customization item types
	static string[] mCustom = new string[] { "Paint", "Dye", "Symbol" };

	#region Data

	/// <summary>
	/// Configuration data. Loaded on first use.
	/// </summary>

	static public DataNode data
	{
		get
		{
			// If loading fails, mData stays null. Every later access then retries the load and
			// logs the error again, while the getters return their defaults.
			if (mData == null) LoadLocalData();
			return mData;
		}
		set
		{
			mData = value;
		}
	}

	/// <summary>
	/// Load the configuration file.
	/// </summary>

	static public void LoadLocalData ()
	{
		byte[] bytes = Drararix.LocalResources.LoadTXT("Config");
		// On a missing file nothing is assigned, so previously loaded data stays.
		if (bytes != null) mData = DataNode.Read(bytes);
		else Debug.LogError("Unable to load the configuration file (Config)");
	}

	/// <summary>
	/// Get the specified value from the root of the configuration.
	/// </summary>

	static public T Get<T> (string name, T defaultValue = default(T))
	{
		DataNode node = data;
		return (node != null) ? node.GetChild<T>(name, defaultValue) : defaultValue;
	}

	/// <summary>
	/// Get the specified section of the configuration.
	/// </summary>

	static DataNode GetSection (string name)
	{
		DataNode node = data;
		return (node != null) ? node.GetChild(name) : null;
	}

	/// <summary>
	/// Choose a random entry from the specified list in the specified section, localized if asked.
	/// </summary>

	static string PickRandom (string section, string list, RandomGenerator rand, bool localize = true)
	{
		DataNode node = GetSection(section);
		if (node == null) return null;
		string[] choices = node.GetChild<string[]>(list);
		if (choices == null || choices.Length == 0) return null;
		if (rand == null) rand = random;
		// With no generator given, the shared one is used.
		string choice = choices[rand.Range(choices.Length)];
		return localize ? Localization.Get(choice) : choice;
	}

	/// <summary>
	/// Choose a random saying, filling in the specified name.
	/// </summary>

	static string Say (string list, string name)
	{
		string text = PickRandom("Sayings", list, null);
		// The saying is a format string: {0} takes the name.
		return (text != null) ? string.Format(text, name) : null;
	}

	#endregion
	#region Messages

	/// <summary>
	/// The latest GameConfig to wake receives the global messages.
	/// </summary>
	void Awake () { instance = this; }

	/// <summary>
	/// Only clears the reference if it still points here, so a newer instance isn't unregistered by
	/// an older one's destruction.
	/// </summary>
	void OnDestroy () { if (instance == this) instance = null; }

	/// <summary>
	/// A player was caught cheating: let the administrators know.
	/// </summary>

	[RFC]
	void CW (string playerName, string reason, int gold, int talentPoints, int kills, int quests, int trades, int warnings, string steamID, string deviceID)
	{
		string text = "Infraction #" + warnings + " (" + reason + ") by " + playerName + " (" + steamID + ", " + deviceID + "): " +
			gold.ToString("N0") + " " + talentPoints + " " + kills + " " + quests + " " + trades;

		// A host who is also an admin gets the line both in the log and in the chat.
		if (TNManager.isHosting) Debug.LogWarning(text);
		if (TNManager.isAdmin) UIChat.Add(text, Color.red);
	}

	/// <summary>
	/// An administrator removed this player from the server (the call of a player without admin rights is ignored).
	/// </summary>

	[RFC]
	void Kick () { if (TNManager.IsAdmin(TNManager.packetSourceID)) TNManager.Disconnect(); }

	/// <summary>
	/// An administrator summoned this player to the specified zone (the call of a player without admin rights is ignored).
	/// </summary>

	[RFC]
	void Summon (int channelID) { if (TNManager.IsAdmin(TNManager.packetSourceID)) MyPlayer.TravelTo(channelID); }

	#endregion
	#region Reactions

	/// <summary>
	/// Reaction of one faction toward another. Pirates are hostile to everyone else, and so are all factions when at war.
	/// </summary>

	static public Reaction GetReaction (int a, int b)
	{
		if (a == b) return Reaction.Friendly;
		// Equal factions are checked first, so pirates stay friendly to pirates, and a faction to
		// itself, even when at war or in a contested zone.
		if (a == 0 || b == 0 || alwaysAtWar || GameZone.isContested) return Reaction.Hostile;
		if (GameZone.regionType == GameZone.RegionType.Duel) return Reaction.Hostile;
		return Reaction.Neutral;
	}

	/// <summary>
	/// Reaction of one unit toward another. Ships on a smuggling quest sail as pirates.
	/// </summary>

	static public Reaction GetReaction (GameUnit a, GameUnit b)
	{
		// A missing unit counts as neutral, never hostile.
		if (a == null || b == null) return Reaction.Neutral;
		if (a == b) return Reaction.Friendly;
		// Smugglers count as faction 0, so they are hostile to everyone but pirates and other
		// smugglers.
		int fa = QuestSmuggle.IsActiveOn(a) ? 0 : a.factionID;
		int fb = QuestSmuggle.IsActiveOn(b) ? 0 : b.factionID;
		return GetReaction(fa, fb);
	}

	#endregion
	#region Factions

	/// <summary>
	/// All factions. Faction 0 is the pirates.
	/// </summary>

	static public DataNode factions { get { return GetSection("Factions"); } }

	/// <summary>
	/// Get the specified faction's data.
	/// </summary>

	static public DataNode GetFaction (int factionID)
	{
		DataNode list = factions;
		// Factions are indexed by their position in the Factions section. An out-of-range ID gives
		// null, and GetFactionColor then falls back to white.
		return (list != null && factionID > -1 && factionID < list.children.size) ? list.children[factionID] : null;
	}

	/// <summary>
	/// Get the specified faction's color.
	/// </summary>

	static public Color GetFactionColor (int factionID)
	{
		DataNode node = GetFaction(factionID);
		return (node != null) ? node.GetChild<Color>("color", Color.white) : Color.white;
	}

	/// <summary>
	/// Skills that the players of the specified faction start with.
	/// </summary>

	static public string[] GetFactionSkills (int factionID)
	{
		DataNode node = GetFaction(factionID);
		return (node != null) ? node.GetChild<string[]>("skills") : null;
	}

	#endregion
	#region Ships

	/// <summary>
	/// All ship types.
	/// </summary>

	static public DataNode ships { get { return GetSection("Ships"); } }

	/// <summary>
	/// Get the specified ship type's data.
	/// </summary>

	static public DataNode GetShipData (string shipType)
	{
		DataNode list = ships;
		return (list != null) ? list.GetChild(shipType) : null;
	}

	/// <summary>
	/// Get the stats of the ship type that uses the specified prefab.
	/// </summary>

	static public DataNode GetShipStats (GameObject go)
	{
		DataNode list = ships;
		if (list == null || go == null) return null;
		// Unity appends "(Clone)" to instantiated objects. It is stripped so the name matches the
		// configured prefab. The first ship type with that prefab wins.
		string prefab = go.name.Replace("(Clone)", "").Trim();

		for (int i = 0; i < list.children.size; ++i)
		{
			DataNode node = list.children[i];
			if (node.GetChild<string>("prefab") == prefab) return node.GetChild("Stats");
		}
		return null;
	}

	/// <summary>
	/// Sail texture: "Dark" or "Light".
	/// </summary>

	static public Texture2D GetSails (string name) { return Drararix.LocalResources.LoadTexture("Sails/" + name); }

	/// <summary>
	/// Texture of the specified sail symbol.
	/// </summary>

	static public Texture2D GetSymbol (string name) { return Drararix.LocalResources.LoadTexture("Symbols/" + name); }

	#endregion
	#region Talents and experience

	/// <summary>
	/// Get the specified talent's data. Its value is the maximum number of points.
	/// </summary>

	static public DataNode GetTalent (string talentName)
	{
		DataNode list = GetSection("Talents");
		return (list != null) ? list.GetChild(talentName) : null;
	}

	/// <summary>
	/// Talent's field value for the specified number of points. Fields hold the value at the first and at the last point.
	/// </summary>

	static public float GetTalentValue (string talentName, string fieldName, int points, float defaultValue)
	{
		// A talent with no points isn't learned and keeps the caller's default.
		if (points < 1) return defaultValue;
		DataNode node = GetTalent(talentName);
		if (node == null) return defaultValue;
		DataNode field = node.GetChild(fieldName);
		if (field == null) return defaultValue;

		Vector2 range = field.Get<Vector2>();
		int max = node.Get<int>();
		// A talent with a single point (or no max) would divide by zero below, so it always uses
		// the first value.
		if (max < 2) return range.x;
		// Interpolates from the first point's value to the last point's value. With max 5, 3
		// points and a field of (10, 30), t is 2/4, so the result is 20. Mathf.Lerp clamps t, so
		// points above max give range.y.
		return Mathf.Lerp(range.x, range.y, (float)(points - 1) / (max - 1));
	}

	/// <summary>
	/// Talent's strength for the specified number of points.
	/// </summary>

	static public float GetTalentStrength (string talentName, int points) { return GetTalentValue(talentName, "strength", points, 0f); }

	/// <summary>
	/// Talent's duration for the specified number of points.
	/// </summary>

	static public float GetTalentDuration (string talentName, int points) { return GetTalentValue(talentName, "duration", points, 0f); }

	/// <summary>
	/// Experience needed to have the specified number of talent points.
	/// </summary>

	static long GetXPForPoints (int points) { return 25L * points * (points + 1); }

	/// <summary>
	/// Talent points earned with the specified experience, the experience at which the last point was earned, and the
	/// experience that earns the next one.
	/// </summary>

	static public void GetPointsFromXP (int xp, out int points, out int current, out int next)
	{
		if (xp < 0) xp = 0;
		// Inverse of GetXPForPoints: 25p(p+1) = xp gives p = (sqrt(1 + 0.16xp) - 1) / 2. The two
		// loops below then correct any floating-point rounding, so points is always the largest p
		// with 25p(p+1) <= xp. For example, xp 150 gives sqrt(25) = 5, so 2 points; current is 150
		// and next is 300.
		points = (int)((System.Math.Sqrt(1.0 + xp * 0.16) - 1.0) * 0.5);
		while (points > 0 && GetXPForPoints(points) > xp) --points;
		while (GetXPForPoints(points + 1) <= xp) ++points;
		current = (int)GetXPForPoints(points);
		// The experience for the next point is computed as a long. It can pass int.MaxValue when
		// xp is near the top of the int range, so it is capped rather than left to wrap to a
		// negative number.
		next = (int)System.Math.Min(int.MaxValue, GetXPForPoints(points + 1));
	}

	#endregion
	#region Skills and quests

	/// <summary>
	/// Cooldown of the specified skill: the configured one, or the skill's own.
	/// </summary>

	static public float GetSkillCooldown (string skillName, float defaultCooldown)
	{
		DataNode list = GetSection("Skills");
		DataNode node = (list != null) ? list.GetChild(skillName) : null;
		return (node != null) ? node.GetChild<float>("cooldown", defaultCooldown) : defaultCooldown;
	}

	/// <summary>
	/// Get the specified quest type's data.
	/// </summary>

	static public DataNode GetQuest (string questType)
	{
		DataNode list = GetSection("Quests");
		return (list != null) ? list.GetChild(questType) : null;
	}

	/// <summary>
	/// Quest found in a shipwreck. It sets itself up once it's picked up (step -1).
	/// </summary>

	static public PlayerItem GenerateRandomQuest (RandomGenerator rand = null)
	{
		if (rand == null) rand = random;
		string type = mFoundQuests[rand.Range(mFoundQuests.Length)];

		PlayerItem item = new PlayerItem();
		item.name = Localization.Get(type);
		item.icon = "Item - Scroll";
		item.quality = 10;
		item.type = "Shipment";
		item.quest = new DataNode("Quest", type);
		item.quest.SetChild("step", -1);
		return item;
	}

	#endregion
	#region Challenge and damage

	/// <summary>
	/// Challenge multiplier chosen in the world options: 50% to 200%.
	/// </summary>

	static public float challengeMultiplier { get { return Mathf.Pow(2f, challengeScale * 2f - 1f); } }

	/// <summary>
	/// Damage multiplier chosen in the world options: 50% to 200%. It applies to damage and healing alike.
	/// </summary>

	static public float damageMultiplier { get { return Mathf.Pow(2f, damageScale * 2f - 1f); } }

	/// <summary>
	/// Multiplier of the experience given by pirates, following the zone's reward scale.
	/// </summary>

	static public float experienceMultiplier { get { return rewardScale; } }

	/// <summary>
	/// Adjust the damage (or healing) done by the source to the target.
	/// </summary>

	static public float AdjustDamage (float damage, GameUnit source, GameUnit target) { return damage * damageMultiplier; }

	/// <summary>
	/// Bonus stat points of NPC ships and towers at the specified level.
	/// </summary>

	static public float GetNPCStatMultiplier (int level) { return (GetItemCostMultiplier(level) - 1f) * 15f; }

	/// <summary>
	/// Multiplier of the rewards (gold, resources, experience) at the specified level.
	/// </summary>

	static public float GetRewardMultiplier (int level) { return 1f + 0.25f * Mathf.Max(0, level); }

	/// <summary>
	/// Multiplier of item stats and costs at the specified level.
	/// </summary>

	static public float GetItemCostMultiplier (int level) { return 1f + 0.5f * Mathf.Max(0, level); }

	#endregion
	#region Items

	/// <summary>
	/// Stat multiplier of the specified quality: normal (10) is 1.
	/// </summary>

	static float GetQualityMultiplier (int quality) { return 1f + 0.15f * (quality - 10); }

	/// <summary>
	/// Sum of the stats of a level 0 item of normal quality of the specified type, or 1 for items that have no level.
	/// </summary>

	static public float GetBaseItemStatSum (string type)
	{
		DataNode list = GetSection("Items");
		DataNode node = (list != null && !string.IsNullOrEmpty(type)) ? list.GetChild(type) : null;
		DataNode stats = (node != null) ? node.GetChild("Stats") : null;
		if (stats == null) return 1f;

		int sum = 0;
		for (int i = 0; i < stats.children.size; ++i) sum += stats.children[i].Get<int>();
		// The base sum is never below 1, so GetItemLevel's divisor can't become zero through it.
		return (sum > 1) ? sum : 1f;
	}

	/// <summary>
	/// Stat sum of an item of the specified level and quality.
	/// </summary>

	static public float GetItemStatMultiplier (int level, int quality, float baseStatSum)
	{
		return baseStatSum * GetItemCostMultiplier(level) * GetQualityMultiplier(quality);
	}

	/// <summary>
	/// Level of an item with the specified stat sum and quality.
	/// </summary>

	static public int GetItemLevel (int statSum, int quality, float baseStatSum)
	{
		float mult = statSum / (baseStatSum * GetQualityMultiplier(quality));
		// Inverts GetItemStatMultiplier, whose level factor is 1 + 0.5 * level. For example, base
		// 20, quality 12 (x1.3) and statSum 52 give 52 / 26 = 2, so level 2. A stat sum below the
		// base clamps to level 0.
		return Mathf.Max(0, Mathf.RoundToInt((mult - 1f) / 0.5f));
	}

	/// <summary>
	/// Random item quality. Most items are junk to normal (7 to 10); luck improves the chance of better ones.
	/// </summary>

	static public int GetRandomQuality (float luck, RandomGenerator rand = null)
	{
		if (rand == null) rand = random;
		// The base roll is junk to normal. Each further step up to 15 succeeds with a chance that
		// starts at 0.2 * luck and shrinks by 0.6 per step. With luck 1 that is 20%, then 12%,
		// then 7.2%. The cap of 15 matches the clamp in GenerateEquipment.
		int quality = 7 + rand.Range(4);
		float chance = 0.2f * luck;

		while (quality < 15 && rand.value < chance)
		{
			++quality;
			chance *= 0.6f;
		}
		return quality;
	}

	/// <summary>
	/// Best of the specified number of random quality rolls.
	/// </summary>

	static public int GetRandomQuality (float luck, int rolls)
	{
		// Fewer than two rolls still roll once. The shared generator is always used here.
		int best = GetRandomQuality(luck);
		for (int i = 1; i < rolls; ++i) best = Mathf.Max(best, GetRandomQuality(luck));
		return best;
	}

	/// <summary>
	/// Random piece of equipment. Specialists are among the choices only when 'canBeSpecial' is set.
	/// </summary>

	static public PlayerItem GenerateRandomItem (int level, bool canBeSpecial, int quality, RandomGenerator rand = null)
	{
		if (rand == null) rand = random;
		// With canBeSpecial set, there is one extra index, equal to mEquipment.Length, that picks
		// a specialist. The specialist then has the same odds as each equipment type.
		int choice = rand.Range(mEquipment.Length + (canBeSpecial ? 1 : 0));
		if (choice == mEquipment.Length) return GenerateRandomSpecial(level, quality, rand);
		return GenerateEquipment(mEquipment[choice], level, quality, rand);
	}

	/// <summary>
	/// Random piece of equipment of a given type.
	/// </summary>

	static public PlayerItem GenerateRandomHull (int level, int quality, RandomGenerator rand = null) { return GenerateEquipment("Hull", level, quality, rand); }
	static public PlayerItem GenerateRandomSails (int level, int quality, RandomGenerator rand = null) { return GenerateEquipment("Sails", level, quality, rand); }
	static public PlayerItem GenerateRandomCannons (int level, int quality, RandomGenerator rand = null) { return GenerateEquipment("Cannons", level, quality, rand); }
	static public PlayerItem GenerateRandomAmmo (int level, int quality, RandomGenerator rand = null) { return GenerateEquipment("Ammo", level, quality, rand); }
	static public PlayerItem GenerateRandomCrew (int level, int quality, RandomGenerator rand = null) { return GenerateEquipment("Crew", level, quality, rand); }
	static public PlayerItem GenerateRandomCaptain (int level, int quality, RandomGenerator rand = null) { return GenerateEquipment("Captain", level, quality, rand); }

	/// <summary>
	/// Random specialist of a random quality.
	/// </summary>

	static public PlayerItem GenerateRandomSpecial (int level) { return GenerateRandomSpecial(level, GetRandomQuality(1f), random); }

	/// <summary>
	/// Random specialist: its attachable is chosen from the configured ones.
	/// </summary>

	static PlayerItem GenerateRandomSpecial (int level, int quality, RandomGenerator rand)
	{
		PlayerItem item = GenerateEquipment("Specialist", level, quality, rand);
		DataNode list = GetSection("Items");
		DataNode node = (list != null) ? list.GetChild("Specialist") : null;
		string[] kinds = (node != null) ? node.GetChild<string[]>("kinds") : null;

		if (kinds != null && kinds.Length > 0)
		{
			string kind = kinds[rand.Range(kinds.Length)];
			item.name = Localization.Get(kind);
			item.info = Localization.Get(kind + " Info");
			item.attachables = new string[] { kind };
		}
		return item;
	}

	/// <summary>
	/// Create an item of the specified type, level and quality from the type's configured level 0 stats.
	/// </summary>

	static PlayerItem GenerateEquipment (string type, int level, int quality, RandomGenerator rand)
	{
		if (rand == null) rand = random;
		if (level < 0) level = 0;
		// Same quality range as GetRandomQuality. Negative levels are treated as 0, as the level
		// multipliers already do.
		quality = Mathf.Clamp(quality, 7, 15);

		PlayerItem item = new PlayerItem();
		item.type = type;
		item.name = Localization.Get(type);
		item.quality = quality;

		DataNode list = GetSection("Items");
		DataNode node = (list != null) ? list.GetChild(type) : null;
		if (node == null) return item;

		item.icon = node.GetChild<string>("icon", item.icon);
		DataNode stats = node.GetChild("Stats");

		if (stats != null && stats.children.size > 0)
		{
			// The stat sum follows the level and quality; its spread among the stats varies a little
			float total = GetItemStatMultiplier(level, quality, GetBaseItemStatSum(type));
			float[] weights = new float[stats.children.size];
			float sum = 0f;

			for (int i = 0; i < weights.Length; ++i)
			{
				// Each configured stat is jittered by up to 20% and the weights are normalized.
				// The stats still share the total, but the split varies.
				weights[i] = stats.children[i].Get<int>() * rand.Range(0.8f, 1.2f);
				sum += weights[i];
			}

			for (int i = 0; i < weights.Length; ++i)
				item.SetStat(stats.children[i].name, Mathf.Max(1, Mathf.RoundToInt(total * weights[i] / sum)));

			// The price is twice the stat sum, kept between 1 and 65535.
			item.gold = Mathf.Clamp(item.statSum * 2, 1, 65535);
		}
		return item;
	}

	/// <summary>
	/// Random paint, dye or sail symbol.
	/// </summary>

	static public PlayerItem GenerateRandomCustomization ()
	{
		string type = mCustom[random.Range(mCustom.Length)];
		PlayerItem item = new PlayerItem();
		item.type = type;
		item.name = Localization.Get(type);
		item.icon = "Item - " + type;
		item.quality = 10;
		item.gold = 10;

		if (type == "Symbol")
		{
			string[] symbols = Get<string[]>("symbols");
			// Without configured symbols, the symbol falls back to "Pirate".
			item.info = (symbols != null && symbols.Length > 0) ? symbols[random.Range(symbols.Length)] : "Pirate";
		}
		else
		{
			Color c = new Color(random.value, random.value, random.value);
			// Paint and dye keep their random color as encoded text in info.
			item.info = NGUIText.EncodeColor(c);
		}
		return item;
	}

	#endregion
	#region Towns

	/// <summary>
	/// Resources that can be produced in the specified climate: one character per resource (Res0, Res1...), 'x' if it can.
	/// </summary>

	static public string GetTownResources (ZoneData.Climate climate)
	{
		DataNode list = GetSection("Production");
		// The Production section has one entry per climate, in enum order starting at Arctic. An
		// out-of-range climate gives an empty string, which GetResourceClimates skips because of
		// its length check.
		int index = (int)climate - (int)ZoneData.Climate.Arctic;
		if (list == null || index < 0 || index >= list.children.size) return string.Empty;
		return list.children[index].name;
	}

	/// <summary>
	/// Base price of the specified resource.
	/// </summary>

	static public int GetResourcePrice (string resName)
	{
		DataNode prices = GetSection("Prices");
		// A resource without a configured price costs 250.
		return (prices != null) ? prices.GetChild<int>(resName, 250) : 250;
	}

	/// <summary>
	/// Localized list of the climates where the specified resource is produced.
	/// </summary>

	static public string GetResourceClimates (string resName)
	{
		int index;
		// "Res3" gives index 3, which is read as the fourth character of each climate's production
		// string.
		if (string.IsNullOrEmpty(resName) || !resName.StartsWith("Res") || !int.TryParse(resName.Substring(3), out index)) return null;

		System.Text.StringBuilder sb = new System.Text.StringBuilder();

		// Walks the enum values from Arctic to Arid as consecutive integers.
		for (int i = (int)ZoneData.Climate.Arctic; i <= (int)ZoneData.Climate.Arid; ++i)
		{
			ZoneData.Climate climate = (ZoneData.Climate)i;
			string res = GetTownResources(climate);

			if (index < res.Length && res[index] == 'x')
			{
				if (sb.Length != 0) sb.Append(", ");
				sb.Append(Localization.Get(climate.ToString()));
			}
		}
		return sb.ToString();
	}

	/// <summary>
	/// Something that a random town of the zone produces, as a sailor would tell it.
	/// </summary>

	static public string GetRandomProductionInfo () { return GetRandomTownInfo(true); }

	/// <summary>
	/// Something that a random town of the zone needs, as a sailor would tell it.
	/// </summary>

	static public string GetRandomDemandInfo () { return GetRandomTownInfo(false); }

	static string GetRandomTownInfo (bool production)
	{
		List<GameTown> towns = new List<GameTown>();

		for (int i = 0; i < GameTown.list.size; ++i)
		{
			GameTown town = GameTown.list[i];
			if (town != null && (production ? town.production : town.demand).size > 0) towns.Add(town);
		}

		// No town with anything to produce (or need) gives null, not an empty saying.
		if (towns.size == 0) return null;
		GameTown gt = towns[random.Range(towns.size)];
		List<TownResource> res = production ? gt.production : gt.demand;
		string text = PickRandom("Sayings", production ? "Production" : "Demand", null);
		// In these sayings, {0} is the town's name and {1} the localized resource.
		return (text != null) ? string.Format(text, gt.name, Localization.Get(res[random.Range(res.size)].name)) : null;
	}

	/// <summary>
	/// Random town name.
	/// </summary>

	static public string GenerateTownName (RandomGenerator rand = null)
	{
		if (rand == null) rand = random;
		// A missing list gives null, which the concatenation treats as empty, so the name can be
		// partial or empty. Names aren't localized.
		return PickRandom("Town Names", "start", rand, false) + PickRandom("Town Names", "end", rand, false);
	}

	#endregion
	#region Names and sayings

	/// <summary>
	/// Random captain's name.
	/// </summary>

	static public string GenerateRandomName (RandomGenerator rand = null)
	{
		if (rand == null) rand = random;
		// With both name lists missing, this returns a lone space.
		return PickRandom("Names", "first", rand, false) + " " + PickRandom("Names", "last", rand, false);
	}

	/// <summary>
	/// Random sayings, with the other party's name filled in.
	/// </summary>

	static public string GetRandomGreeting (string name) { return Say("Greeting", name); }
	static public string GetRandomInsult (string name) { return Say("Insult", name); }
	static public string GetRandomFearExclamation (string name) { return Say("Fear", name); }
	static public string GetRandomEncouragement (string name) { return Say("Encouragement", name); }
	static public string GetRandomHealThanks (string name) { return Say("HealThanks", name); }
	static public string GetRandomDeathCry (string name) { return Say("DeathCry", name); }
	static public string GetRandomDrunkSay () { return PickRandom("Sayings", "Drunk", null); }

	/// <summary>
	/// Random loading screen tip.
	/// </summary>

	static public string GetRandomTip ()
	{
		string[] tips = Get<string[]>("Tips");
		return (tips != null && tips.Length > 0) ? Localization.Get(tips[random.Range(tips.Length)]) : null;
	}

	#endregion
}
