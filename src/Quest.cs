using UnityEngine;
using System.Collections;
using TNet;

/// <summary>
/// Quests are persistent tasks given to players by the local NPCs.
/// </summary>

public abstract class Quest : Attachable
{
	/// <summary>
	/// The list of quests attached to the player at any given time.
	/// </summary>

	static public List<Quest> list = new List<Quest>();

	/// <summary>
	/// Optional cooldown value on the quest, used for periodically spawning some mobs.
	/// </summary>

	[System.NonSerialized] public float cooldown = 0f;

	[System.NonSerialized] protected GameUnit mTargetUnit;
	[System.NonSerialized] DataNode mTempData;

    [System.NonSerialized] public bool isValid = true;

    virtual public bool canAdvance { get { return false; } }

    /// <summary>
    /// When a quest is chained, this indicates which step it's at.
    /// </summary>

    virtual public int stage
    {
        get
        {
            return Get("step", 0);
        }
        set
        {
            Set("step", value);

            // Show an 'objective updated' message
            if (value > 0) ShowObjectiveUpdatedMessage();
        }
    }

    public void ShowObjectiveUpdatedMessage()
    {
        NGUITools.PlaySound(GameAudio.instance.acceptQuest);
        UIStatusBar.Show(Localization.Format("Objective updated", "[c][ffcc00]" + objectiveText + "[-][/c]"));
    }

	/// <summary>
	/// Text of the quest that should go into the list of current quests.
	/// </summary>

	virtual public string objectiveText { get { return FormatObjective(GetType().ToString(), source, target); } }

	/// <summary>
	/// Additional text to use when describing the quest on the side panel.
	/// </summary>

	virtual public string extraDescription { get { return null; } }

	/// <summary>
	/// Whether the quest is removed if the player is killed.
	/// </summary>

	virtual public bool lostOnDeath { get { return true; } }

	/// <summary>
	/// How much XP you get for completing this quest.
	/// </summary>

	public float expOnCompletion
	{
		get
		{
			DataNode node = GameConfig.GetQuest(GetType().ToString());
			// 15 XP when the quest type has no config entry.
			if (node == null) return 15f;
			return node.GetChild<int>("xp", 15);
		}
	}

	/// <summary>
	/// Who handed you the quest.
	/// </summary>

	public string source
	{
		get
		{
			return Get<string>("source");
		}
		set
		{
			Set("source", value);
		}
	}

	/// <summary>
	/// Target of the quest, used to determine how to complete it and who to talk to to complete it.
	/// Can be a region, a town, a rare spawn, or a pirate captain's name.
	/// NOTE: When using, save to local variables. Not always suitable for target finding.
	/// </summary>

	public string target
	{
		get
		{
			return Get<string>("target");
		}
		set
		{
			Set("target", value);
			// The cached unit belongs to the old target name, so it is dropped and looked up again
			// on next access.
			mTargetUnit = null;
		}
	}

	/// <summary>
	/// The target's instance, used to get its current position.
	/// </summary>

	public GameUnit targetUnit
	{
		get
		{
			if (mTargetUnit == null) mTargetUnit = GameUnit.Find(target);
			return mTargetUnit;
		}
		set
		{
			Set("target", value ? value.name : null);
			mTargetUnit = value;
		}
	}

	/// <summary>
	/// Destination unit is normally going to be 'targetUnit'.
	/// </summary>

	virtual public GameUnit destination { get { return targetUnit; } }

	/// <summary>
	/// Whether we have any rewards.
	/// </summary>

	public bool hasRewards
	{
		get
		{
			// Only reads, so checking never adds the empty Rewards child that the rewards getter
			// can create.
			if (item != null) return item.quest != null && item.quest.GetChild("Rewards") != null;
			return mTempData != null && mTempData.GetChild("Rewards") != null;
		}
	}

	/// <summary>
	/// Rewards that can be received when this quest is completed. Will be null if no reward is available.
	/// </summary>
    
	public DataNode rewards
	{
		get
		{
            if (item != null)
            {
                return item.quest != null ? item.quest.GetChild("Rewards", true) : null;
            }
            else
            {
                // With no item, quest data lives only in mTempData, which is NonSerialized.
                if (mTempData == null) mTempData = new DataNode("Data");
                return mTempData.GetChild("Rewards", true);
            }
		}
	}

	/// <summary>
	/// PlayerItem that will be received as a reward for this quest, if any.
	/// </summary>

	public PlayerItem rewardItem { get { return Get<PlayerItem>("Reward Item"); } set { Set("Reward Item", value); } }

	/// <summary>
	/// Get or set the specified data into the quest.
	/// </summary>

	public T Get<T>(string name)
	{
        if (item != null)
        {
            return item.quest != null ? item.quest.GetChild<T>(name) : default(T);
        }
        else
        {
            if (mTempData == null) return default(T);
            return mTempData.GetChild<T>(name);
        }
	}

	/// <summary>
	/// Get the specified value from the quest.
	/// </summary>

	public T Get<T>(string name, T def)
	{
        if (item != null)
        {
            return item.quest != null ? item.quest.GetChild<T>(name, def) : default(T);
        }
        else
        {
            if (mTempData == null) return def;
            return mTempData.GetChild<T>(name, def);
        }
	}

	/// <summary>
	/// Set the specified value to the quest.
	/// </summary>

	public void Set (string name, object val)
	{
		if (item != null)
		{
			// The quest node is created on first write. A null value removes the key, so Get then
			// returns the default.
			if (item.quest == null) item.quest = new DataNode("Quest");
			if (val != null) item.quest.SetChild(name, val);
			else item.quest.RemoveChild(name);

			// Only changes to the local player's own ship trigger a save.
			if (mUnit == MyPlayer.myShip) MyPlayer.saveNeeded = true;
		}
		else if (val != null)
		{
			if (mTempData == null) mTempData = new DataNode("Data");
			mTempData.SetChild(name, val);
		}
		else if (mTempData != null)
		{
			mTempData.RemoveChild(name);
		}
	}

	/// <summary>
	/// Force the quest to re-evaluate its destination.
	/// </summary>

	public void ResetCachedTarget() { mTargetUnit = GameUnit.Find(target); }

	/// <summary>
	/// This quest has a faction associated with it.
	/// </summary>

	public int faction { get { return Get("faction", 0); } }

	/// <summary>
	/// For safety reasons, only add valid quests to the list that was created only after the item was successfully loaded from storage.
	/// </summary>

	protected override void OnEnable()
	{
		base.OnEnable();
		list.Add(this);
	}

	/// <summary>
	/// Remove the quest from the list, just in case.
	/// </summary>

	protected virtual void OnDisable() { list.Remove(this); }

	/// <summary>
	/// Override this to do some additional validation and set an objective waypoint if needed.
	/// </summary>

	protected virtual void OnInit() { }

	/// <summary>
	/// Link back to the quest item class and perform the final validation.
	/// </summary>

	IEnumerator Start ()
	{
        while (TNManager.isJoiningChannel) yield return null;

        // isValid stays false for quests already marked complete, so Track and Complete ignore
        // them.
        isValid = false;

		if (item != null && item.quest == null)
		{
			Debug.LogWarning("Quest attached, but no quest data available: " + GetType());
			Destroy(this);
			yield break;
		}

		// Chained quests keep their data with "complete" set after finishing, and stop here.
		if (Get<bool>("complete"))
		{
			yield break;
		}

        isValid = true;

		if (MyPlayer.ship == mUnit)
		{
			int id = TNManager.channelID;

			// Defaults to the current channel, so a quest with no stored region counts as created
			// here. OnInit runs first, and any Complete it calls clears isValid, which makes the
			// Complete below a no-op.
			if (Get("region", id) != id)
			{
				// The player is in a different region than the one this quest was created in
				OnInit();
				Complete(false);
			}
			else if (isValid)
			{
				OnInit();

				// A valid quest lets the player know what he/she is up against (unless the player himself has a target)
				// Do not make this the default target to avoid taking over the player's actions
				if (!MyPlayer.target) Track();
			}
		}
	}

	/// <summary>
	/// Track the target destination as the player's target.
	/// </summary>

	public void Track ()
	{
		if (isValid)
		{
			MyPlayer.target = destination;
		}
	}

	/// <summary>
	/// Replace %TARGET% with an actual target name.
	/// </summary>
	/// <param name="text">Format string to run replacement on.</param>
	/// <param name="target">Target string to insert.</param>

	static public string ReplaceTarget (string text, string target)
	{
		// The string chain binds to the else branch only, so the "* " markers are stripped only
		// for %TARGET%. For example, "Sail to * %TARGET% *" with "Port" gives "Sail to Port".
		return text.Contains("%LTARGET%") ?
			text.Replace("%LTARGET%", Localization.Get(target)) : 
			text.Replace("%TARGET%", target)
			.Replace("* ", string.Empty)
			.Replace(" *", string.Empty);
	}

	/// <summary>
	/// Quests use the localization entries. This is so players can see the full dialog in their own language.
	/// </summary>

	static public string FormatObjective (string type, string source, string target)
	{
		string str = Localization.Get(type).Replace("%SOURCE%", source);
		return ReplaceTarget(str, target);
	}

	/// <summary>
	/// Quests use the localization entries. This is so players can see the full dialog in their own language.
	/// </summary>

	static public string FormatDescription (string type, string source, string target, string localizationString = null)
	{
		// The default key is the type name plus " Info", e.g. "QuestExchange Info".
		if (localizationString == null)
			localizationString = type + " Info";

		string str = Localization.Get(localizationString).Replace("%SOURCE%", source);
		str = ReplaceTarget(str, target);

		// Allow three more options:
		// Since some quests change the target, preventing NPCs from properly using the same quest IDs,
		// NPCs are allowed to have RSOURCE and RTARGET for 'random source' and 'random target'.
		// The random names are only random but don't change after creation.

		if (str.Contains("%RSOURCE%"))
		{
			RandomGenerator rand = new RandomGenerator();
			// The seed depends only on source, GameZone.id and the type name's length, so repeated
			// calls give the same name for the same quest.
			rand.SetSeed((uint)(RandomGenerator.Hash(source) + GameZone.id + type.Length));
			str = str.Replace("%RSOURCE%", GameConfig.GenerateRandomName(rand));
		}

		if (str.Contains("%RTARGET%"))
		{
			RandomGenerator rand = new RandomGenerator();
			rand.SetSeed((uint)(RandomGenerator.Hash(target) + GameZone.id + type.Length));
			str = str.Replace("%RTARGET%", GameConfig.GenerateRandomName(rand));
		}
		return str;
	}

	/// <summary>
	/// Handle the retrieval of the item.
	/// </summary>

	virtual public bool Advance() { return false; }

	/// <summary>
	/// Complete the quest, whether succeeded or failed.
	/// </summary>

	public void Complete (bool success = true)
	{
		// Completion only acts for the local player's ship. isValid is cleared below, so a second
		// call does nothing.
		if (MyPlayer.ship == mUnit && isValid)
		{
			UIProTip.Show((int)GameProtips.AllTips.Asteroid);

			if (MyPlayer.target == targetUnit) MyPlayer.target = null;
			DataNode nr = rewards;

			if (success)
			{
				Steamworks.UnlockAchievement("First Quest");
				int completed = Steamworks.IncrementStat("quests");
				
				// Progress is shown at 12, 25 and 38 of 50. The achievement unlocks at 50 or more.
				if (completed < 50)
				{
					if (completed == 12 || completed == 25 || completed == 38) Steamworks.ShowAchievementProgress("Quester", completed, 50);
				}
				else Steamworks.UnlockAchievement("Quester");

				// Special achievement for completing two quests at once
				if (!string.IsNullOrEmpty(target))
				{
					// Starts at 1 to count this quest; other attached quests with the same target
					// add to it.
					int quests = 1;
					Quest[] attachedQuests = mUnit.GetComponents<Quest>();

					for (int i = 0, imax = attachedQuests.Length; i < imax; ++i)
					{
						Quest quest = attachedQuests[i];

						// AND if this quest has a target. Otherwise this achievement will unlock the very first time
						// the town is captured, since both quests will have the same target (= the town's name).
						if (quest && quest != this && quest.target == target) ++quests;
					}

					if (quests > 1) Steamworks.UnlockAchievement("Double Quest");
				}

				NGUITools.PlaySound(GameAudio.instance.questComplete);

				PlayerItem rewItem = rewardItem;
				if (rewItem != null) MyPlayer.AddItem(rewItem, true);

				if (nr != null && nr.children.size > 0)
				{
					NamedInt[] rewards = new NamedInt[nr.children.size];

					for (int i = 0; i < nr.children.size; ++i)
					{
						DataNode child = nr.children[i];
						int val = child.Get<int>();
						// Out-of-range amounts are granted as 0 rather than rejected.
						if (val < 0 || val > 200000)
						{
							TNManager.Log("WARNING: Quest reward makes no sense: " + child.name + " " + val);
							val = 0;
						}
						rewards[i] = new NamedInt(child.name, val);
					}

					UIStatusBar.Show(Localization.Format("Quest complete", GameTools.FormatResources(nr, "  ")));
					MyPlayer.AddResources(rewards);

					GameTown town = GameTown.Find(source);

					if (town != null)
					{
						town.CompletedTask();
						MyPlayer.AdjustReputation(town.factionID, 1f);
					}
				}
				else
				{
					UIStatusBar.Show(Localization.Format("Quest complete", string.Empty));
				}
			}
			else if (MyPlayer.ship.hudText != null)
			{
				string text = Localization.Get(GetType().ToString());
				text = text.Replace("%SOURCE%", source);
				text = ReplaceTarget(text, target);
				if (text.Contains("%RANDOM%")) text = text.Replace("%RANDOM%", GameConfig.GenerateRandomName());
				MyPlayer.ship.hudText.Add(Localization.Format("Quest failed", text), new Color(1f, 0.5f, 0f), 3f);
			}

			// Rewards and the reward item are emptied after granting, so they cannot be paid
			// twice.
			if (nr != null) nr.children.Clear();
			rewardItem = null;
			isValid = false;
			OnComplete(success);

			// Chained quests stay in the list
			if (Get<bool>("chained", false))
			{
				Set("complete", true);
				UIStatusBar.ShowLocalized("Continue investigation");
			}
			else if (item != null)
			{
				if (MyPlayer.RemoveItem(item)) MyPlayer.Sync();
				else Debug.LogWarning("Quest item not found for quest " + GetType());
			}
		}
	}

	/// <summary>
	/// Override this function to provide functionality on a successful or failed quest completion.
	/// </summary>

	protected virtual void OnComplete (bool success)
	{
		// Get rid of the quest target
		if (MyPlayer.target == mTargetUnit)
		{
			MyPlayer.target = null;
		}

		// For pirate captains, also remove the source
		if (MyPlayer.target != null)
		{
			GameUnit source = GameUnit.Find(this.source);
			if (MyPlayer.target == source) MyPlayer.target = null;
		}

		// If the quest was successful, reward the player accordingly
		if (success)
		{
			// At the default 15 XP and a multiplier of 1, this gives 12.75 to 17.25 XP.
			float xp = expOnCompletion * GameZone.rewardMultiplier * GameConfig.random.Range(0.85f, 1.15f);

			// When players are on a team, each member gets a copy of the same quest. To prevent players from potentially
			// getting the full 'team version' of the same quest, the quest gets assigned to everyone equally. This way
			// whoever completes the quest does not gain more than he/she normally would.
			if (GameZone.regionType == GameZone.RegionType.World || !GameConfig.sharedInstanceExperience)
			{
				if (MyPlayer.activeFaction == 2) xp *= 1.25f;
				MyPlayer.AwardXP(xp);
			}
			else
			{
				// XP is split among non-AFK players not hostile to this unit's faction. For
				// example, 15 XP among 3 players is 5 each, and 6.25 for faction 2.
				int count = 0;

				for (int i = 0; i < GamePlayer.list.size; ++i)
				{
					GamePlayer p = GamePlayer.list[i];
					if (p && !p.isAFK && GameConfig.GetReaction(unit.factionID, p.factionID) != GameConfig.Reaction.Hostile) ++count;
				}

				// No eligible players means no XP, and avoids dividing by zero.
				if (count == 0) return;
				xp /= count;

				for (int i = 0; i < GamePlayer.list.size; ++i)
				{
					GamePlayer p = GamePlayer.list[i];

					if (p && !p.isAFK && GameConfig.GetReaction(unit.factionID, p.factionID) != GameConfig.Reaction.Hostile)
					{
						if (p.factionID == 2) p.AwardXP(xp * 1.25f);
						else p.AwardXP(xp);
					}
				}
			}
		}
	}
}

/// <summary>
/// Quest that involves capturing a town.
/// </summary>

public class QuestCapture : Quest
{
	protected override void OnInit ()
	{
		// Fails if the target is empty, missing, not hostile to this unit, or not capturable.
		if (MyPlayer.myShip == mUnit)
		{
			string t = target;

			if (string.IsNullOrEmpty(t))
			{
				Complete(false);
			}
			else
			{
				GameUnit town = GameTown.Find(t);
				if (town == null) Complete(false);
				else if (GameConfig.GetReaction(town, mUnit) != GameConfig.Reaction.Hostile) Complete(false);
				else if (town.GetComponent<Capturable>() == null) Complete(false);
			}
		}
	}
}

/// <summary>
/// Quest that involves delivering a certain number of colonists to a new town.
/// </summary>

public class QuestColonists : Quest
{

}

/// <summary>
/// Quest that tasks the player with protecting a town from a pirate raid.
/// Unlike the raid quest where the player is fighting a spawning squad of pirates, here the player simply has to protect
/// a spawned 'captain' until it can whip the other's ass.
/// </summary>

public class QuestDefend : Quest
{
	[System.NonSerialized] GameTown mDefend;

	protected override void OnEnable ()
	{
		base.OnEnable();

		GameUnit.onKill += OnKill;
		GameUnit.onFactionChanged += OnCapture;
	}

	protected override void OnDisable ()
	{
		base.OnDisable();

		GameUnit.onFactionChanged -= OnCapture;
		GameUnit.onKill -= OnKill;
	}

	void OnKill (GameUnit unit)
	{
		// Only the owner of this object completes the quest, so other clients don't complete it
		// too.
		if (mTargetUnit == unit && tno.isMine) Complete();
	}

	void OnCapture (GameUnit unit)
	{
		// The Unity null check skips a handler still firing on a destroyed component.
		if (this && mDefend == unit && tno.isMine) Complete(false);
	}

	protected override void OnInit ()
	{
		if (MyPlayer.myShip == mUnit && mTargetUnit == null)
		{
			mDefend = GameTown.Find(source);
			
			if (mDefend == null || GameConfig.GetReaction(mDefend, mUnit) == GameConfig.Reaction.Hostile)
			{
				Complete(false);
				return;
			}
			
			mTargetUnit = QuestPirate.FindPirate(target);

			// Fails if no pirate exists yet and no spawn point can be found.
			if (mTargetUnit == null && !QuestPirate.FindSuitableSpawn(mUnit.position, new PFQuery.OnPathCallback(CreatePirate)))
			{
				Complete(false);
				return;
			}
			
			// The pirate is created later through the path callback, so this polls every 0.1 s,
			// starting after 0.5 s, until a ship with the target name exists.
			InvokeRepeating("FindTownDF", 0.5f, 0.1f);
		}
	}

	void FindTownDF ()
	{
		mTargetUnit = QuestPirate.FindPirate(target);

		if (mTargetUnit != null)
		{
			AIShip ai = mTargetUnit.GetComponent<AIShip>();

			if (mDefend != null)
			{
				ai.NavigateTo(mDefend.respawnPos, 0);
			}
			
			// Make this unit the target to make it easier for the player to find
			if (MyPlayer.target == null) MyPlayer.target = mTargetUnit;
			CancelInvoke("FindTownDF");
		}
	}

	protected override void OnComplete (bool success)
	{
		CancelInvoke("FindTownDF");
		base.OnComplete(success);
	}

	void CreatePirate (PFQuery query)
	{
		// The path runs from the spawn point to the player. The pirate spawns 15 nodes short of
		// its end and faces toward the end.
		PFNode node = query.GetNode(query.nodeCount - 15);
		Vector3 pos = node.pos;
		pos.y = 0f;

		Vector3 toEnd = query.end - pos;
		toEnd.y = 0f;
		// The query must not be touched after recycling, so its end is read first.
		Pathfinding.instance.RecycleQuery(query);
		QuestPirate.CreatePirate(target, pos, Quaternion.LookRotation(toEnd).eulerAngles.y);
	}
}

/// <summary>
/// Deliver the specified resources at the specified point.
/// </summary>

public class QuestDelivery : Quest
{
	void OnTriggerEnter (Collider col)
	{
		if (MyPlayer.myShip == mUnit)
		{
			GameTown town = col.GetComponentInParent<GameTown>();

			if (town != null && town.name == target)
			{
				// A chained quest already marked complete is not completed again.
				if (item.quest != null && item.quest.GetChild<bool>("complete", false)) return;
				Complete();
			}
		}
	}
}

/// <summary>
/// Quest that involves discovering an unexplored point on the map.
/// </summary>

public class QuestDiscover : Quest
{
	GameUnit mTarget;

	protected override void OnInit ()
	{
		mTarget = GameUnit.Find(target);

		if (mTarget == null)
		{
			Complete(false);
		}
		else StartCoroutine(PeriodicDiscoverCheck());
	}

	IEnumerator PeriodicDiscoverCheck ()
	{
		for (; ; )
		{
			// A randomised 0.8–1 s interval between checks.
			yield return new WaitForSeconds(Random.Range(0.8f, 1f));
			if (mTarget == null) break;

			// Once the quest target gets close, complete the quest
			if (mTarget.InProximityTo(mUnit))
			{
				Complete();
			}
		}
	}
}

/// <summary>
/// Exchange goods for goods.
/// </summary>

public class QuestExchange : Quest
{
	/// <summary>
	/// This is used as an optional validation:
	/// The destination town must not be the same town as the start town.
	/// </summary>

	public override bool canAdvance { get { return GameTown.list.size > 0; } }

	/// <summary>
	/// Use this quest to pick a local item which is immediately available to the source town in question,
	/// and generate a random reward for it.
	/// </summary>

	protected override void OnInit ()
	{
		// Generates only when stage is −1. Setting 0 first stops a later init from regenerating,
		// and 0 shows no "objective updated" message.
		if (stage == -1)
		{
			stage = 0;

			string needed = GameConfig.GetTownResources(GameWorld.regionalClimate);
			// canAdvance requires at least one town, which this index needs.
			GameTown town = GameTown.list[GameConfig.random.Range(GameTown.list.size)];

			// Generate a list of resources that the source town has
			List<string> resHave = new List<string>();

			if (GameZone.challengeLevel < 5 || town.townSize < 5)
			{
				for (int i = 0, imax = needed.Length; i < imax; ++i)
				{
					// An 'x' at index i marks resource "Res" + i. For example, "x.x" yields Res0
					// and Res2.
					if (needed[i] == 'x') resHave.Add("Res" + i);
				}
			}
			else
			{
				for (int i = 0, imax = needed.Length; i < imax; ++i)
				{
					resHave.Add("Res" + i);
				}
			}

			// Generate a list of resources that the source town does not have
			List<string> resNeed = new List<string>();

			for (int i = 0, imax = needed.Length; i < imax; ++i)
			{
				if (needed[i] != 'x') resNeed.Add("Res" + i);
			}

			// Get a random resource name
			string resName = resNeed[GameConfig.random.Range(resNeed.size)];

			Set("need", resName);

			RandomGenerator rg = GameConfig.random;
			rewardItem = GameConfig.GenerateRandomItem(item.GetStat("Level", MyPlayer.level), false, GameConfig.GetRandomQuality(2f, rg) + 2, rg);
			target = town.name;

			string locRes = Localization.Get(resName);
			item.name = Localization.Format("QuestExchange", town.name, locRes);
			item.info = Localization.Format("QuestExchange Item Info", town.name, locRes);
			string dialog = Localization.Format("QuestExchange Info", target, locRes);

			UIDialogWindow.Show(item.name, dialog, rewardItem, null, null);
			NGUITools.PlaySound(GameAudio.instance.questComplete);

			if (MyPlayer.myShip == mUnit)
			{
				Steamworks.UnlockAchievement("Chain Quest");
			}
		}
	}
	
	/// <summary>
	/// Check to see if the target town can be advanced: it has to be docked at the destination town.
	/// </summary>

	public override bool Advance ()
	{
		GameTown to = GameTown.Find(target);

		// The player must be docked at the target town.
		if (MyPlayer.dockedTown == null || MyPlayer.dockedTown != to)
		{
			UIStatusBar.Show(Localization.Format("Town needed", target));
		}
		else
		{
			string res = Get<string>("need");
			DataNode node = MyPlayer.FindShipmentByResource(res);

			if (node == null)
			{
				UIStatusBar.Show(Localization.Format("Shipment not found", Localization.Get(res)));
			}
			else
			{
				// We don't actually remove it until the point of completion in case something goes wrong in the middle
				MyPlayer.equipment.RemoveChild(node.name);
				UIItemSlot.UpdateSlot(node.name);

				// Now the quest is officially complete and can be removed from the list if desired
				Complete();
				return true;
			}
		}
		return false;
	}
}

/// <summary>
/// Quest that involves taking a fuel item to a specified lighthouse.
/// </summary>

public class QuestLighthouse : Quest
{
	public const float maxDistance = 30f;

	GameTown mTown;

	protected override void OnInit()
	{
		mTown = GameTown.Find(source);
	}

	/// <summary>
	/// Specified position is presumably where the player resides.
	/// </summary>

	public bool IsClose (Vector3 pos)
	{
		// The comparison is on squared flat distance, so the limit is 30 × 30 = 900.
		return mTown != null && GameTools.GetFlatSqrDistance(mTown.position, pos) < maxDistance * maxDistance;
	}

	/// <summary>
	/// When dropping items off, use this instead of Complete(bool) so the distance is checked.
	/// </summary>

	public void Complete (Vector3 pos)
	{
		Complete(IsClose(pos));
	}
}

/// <summary>
/// Quest that deals with transporting migrants to a certain destination.
/// </summary>

public class QuestMigrants : Quest
{
	void OnTriggerEnter (Collider col)
	{
		if (MyPlayer.myShip == mUnit)
		{
			GameTown town = col.GetComponentInParent<GameTown>();

			if (town != null)
			{
				// With no target, any town other than the source completes the quest.
				if (town.name == target || (string.IsNullOrEmpty(target) && town.name != source))
				{
					Complete();
				}
			}
		}
	}
}

/// <summary>
/// Quest that involves transporting someone
/// </summary>

public class QuestMigrants2 : Quest
{
	void OnTriggerEnter(Collider col)
	{
		if (MyPlayer.myShip == mUnit)
		{
			GameTown town = col.GetComponentInParent<GameTown>();

			if (town != null)
			{
				if (town.name == target || (string.IsNullOrEmpty(target) && town.name != source))
				{
					Complete();
				}
			}
		}
	}
}


/// <summary>
/// Quest that tasks the player with defeating a pirate that lives on a random empty spot of land.
/// This quest will go into territory occupied by pirates and thus will spawn the less numerous players.
/// </summary>

public class QuestPirate : Quest
{
	protected override void OnEnable ()
	{
		base.OnEnable();
		GameUnit.onKill += OnKill;
	}

	protected override void OnDisable ()
	{
		base.OnDisable();
		GameUnit.onKill -= OnKill;
	}

	void OnKill (GameUnit unit)
	{
		if (mTargetUnit == unit && tno.isMine) Complete();
	}

	protected override void OnInit ()
	{
		if (MyPlayer.myShip == mUnit && mTargetUnit == null && isValid)
		{
			GameTown town = GameTown.Find(source);

			if (town == null)
			{
				Complete(false);
				return;
			}
			
			mTargetUnit = FindPirate(target);

			if (mTargetUnit == null && !FindSuitableSpawn(mUnit.position, new PFQuery.OnPathCallback(CreatePirate)))
			{
				Complete(false);
				return;
			}

			InvokeRepeating("FindPirateQ", 0.5f, 0.1f);
		}
	}

	void FindPirateQ ()
	{
		mTargetUnit = FindPirate(target);

		if (mTargetUnit != null)
		{
			// Make this unit the target to make it easier for the player to find
			if (MyPlayer.target == null) MyPlayer.target = mTargetUnit;
			CancelInvoke("FindPirateQ");
		}
	}

	protected override void OnComplete (bool success)
	{
		CancelInvoke("FindPirateQ");
		base.OnComplete(success);
	}

	void CreatePirate (PFQuery query)
	{
		// Same as the defend quest, but 21 nodes short of the path's end.
		PFNode node = query.GetNode(query.nodeCount - 21);
		Vector3 pos = node.pos;
		pos.y = 0f;

		Vector3 toEnd = query.end - pos;
		toEnd.y = 0f;
		Pathfinding.instance.RecycleQuery(query);
		CreatePirate(target, pos, Quaternion.LookRotation(toEnd).eulerAngles.y);
	}

	/// <summary>
	/// Find a pirate ship with the specified name.
	/// </summary>

	static public GameShip FindPirate (string name)
	{
		if (string.IsNullOrEmpty(name)) return null;

		for (int i = 0; i < GameShip.list.size; ++i)
		{
			GameShip ship = GameShip.list[i];
			// Only faction 0 ships count as pirates.
			if (ship.factionID != 0) continue;
			if (ship.name == name) return ship;
		}
		return null;
	}

	/// <summary>
	/// Fins a suitable land pathfinding spawn should be available anywhere on the map.
	/// </summary>

	static public bool FindSuitableSpawn (Vector3 myPos, PFQuery.OnPathCallback callback)
	{
		// Probes four points 127 units from the origin along each axis. Points deeper than −3 and
		// reachable are kept, with the other coordinate randomised within ±80.
		Vector3 testLeft = new Vector3(-127f, 0f, 0f);
		testLeft.y = GameTools.SampleHeight(testLeft);

		Vector3 testRight = new Vector3(127f, 0f, 0f);
		testRight.y = GameTools.SampleHeight(testRight);

		Vector3 testDown = new Vector3(0f, 0f, -127f);
		testDown.y = GameTools.SampleHeight(testDown);

		Vector3 testUp = new Vector3(0f, 0f, 127f);
		testUp.y = GameTools.SampleHeight(testUp);

		List<Vector3> points = new List<Vector3>();

		if (testLeft.y < -3f && Pathfinding.instance.GetClosestNode(testLeft.x,testLeft.z).isReachable)
		{
			testLeft.y = 0f;
			testLeft.z = Random.Range(-80f, 80f);
			points.Add(testLeft);
		}

		if (testRight.y < -3f && Pathfinding.instance.GetClosestNode(testRight.x, testRight.z).isReachable)
		{
			testRight.y = 0f;
			testRight.z = Random.Range(-80f, 80f);
			points.Add(testRight);
		}

		if (testDown.y < -3f && Pathfinding.instance.GetClosestNode(testDown.x, testDown.z).isReachable)
		{
			testDown.x = Random.Range(-80f, 80f);
			testDown.y = 0f;
			points.Add(testDown);
		}

		if (testUp.y < -3f && Pathfinding.instance.GetClosestNode(testUp.x, testUp.z).isReachable)
		{
			testUp.x = Random.Range(-80f, 80f);
			testUp.y = 0f;
			points.Add(testUp);
		}

		if (points.size == 0)
		{
			// If no probe qualifies, the nearest valid node to the origin below −3 is used
			// instead.
			PFNode node = Pathfinding.instance.FindClosestValidNode(Vector3.zero, float.MinValue, -3f, true, true, false);

			if (node == null)
			{
				Debug.LogWarning("Unable to find a suitable location to spawn a pirate");
				return false;
			}

			Vector3 posNode = node.pos;
			posNode.y = 0f;
			points.Add(posNode);
		}

		Vector3 selectedPoint = points[GameConfig.random.Range(points.size)];

		// Place the query from the position of that node
		Pathfinding.instance.CreateQuery(selectedPoint, myPos, float.MinValue, -0.3f, null, callback, true);
		return true;
	}

	/// <summary>
	/// Create a new pirate ship.
	/// </summary>

	static public void CreatePirate (string shipName, Vector3 pos, float angle,
		int extraChallenge = 0, float hp = 1f, float damage = 1f, int boss = 0)
	{
		GameShip.CreateRandom(shipName, pos, angle, 0, extraChallenge, hp, damage, boss);
	}
}

/// <summary>
/// Quest that tasks the player with defending a particular town or territory from a pirate raid.
/// </summary>

public class QuestRaid : Quest
{
	[System.NonSerialized] GameUnit mDefend;
	[System.NonSerialized] int mRemaining = 15;
	/// <summary>
	/// mDefeat is static and shared by every raid on this client. OnInit only starts spawning while
	/// it is empty, and OnComplete clears it, so only one raid spawns at a time.
	/// </summary>
	static List<GameUnit> mDefeat = new List<GameUnit>();

	static public bool Contains (GameUnit unit)
	{
		for (int i = 0; i < mDefeat.size; ++i)
		{
			if (mDefeat[i] == unit)
				return true;
		}
		return false;
	}

	protected override void OnEnable ()
	{
		base.OnEnable();

		GameUnit.onKill += OnKill;
		GameUnit.onFactionChanged += OnCapture;
	}

	protected override void OnDisable ()
	{
		base.OnDisable();

		GameUnit.onFactionChanged -= OnCapture;
		GameUnit.onKill -= OnKill;
	}

	void OnKill (GameUnit unit)
	{
		if (mDefeat.Remove(unit))
		{
			// The raid succeeds only once every spawn has been issued and every tracked pirate is
			// dead.
			if (mRemaining == 0 && mDefeat.size == 0 && tno.isMine) Complete();
		}
	}

	void OnCapture (GameUnit unit)
	{
		if (this && mDefend == unit && tno.isMine) Complete(false);
	}

	protected override void OnComplete (bool success)
	{
		// Stopping by name works because SpawnPirates was started with the string overload.
		StopCoroutine("SpawnPirates");
		base.OnComplete(success);
		mDefeat.Clear();
	}

	protected override void OnInit ()
	{
		if (MyPlayer.myShip == mUnit && mDefeat.size == 0)
		{
			GameTown town = GameTown.Find(source);

			if (town == null)
			{
				Complete(false);
				return;
			}

			mRemaining = GameConfig.random.Range(12, 15);

			// Help defend town quest
			string townName = source;
			if (string.IsNullOrEmpty(townName)) { Complete(false); return; }

			mDefend = GameUnit.Find(townName);

			if (mDefend == null || GameConfig.GetReaction(mDefend, mUnit) == GameConfig.Reaction.Hostile)
			{
				Complete(false);
			}
			else
			{
				StartCoroutine("SpawnPirates");
			}
		}
	}

	IEnumerator SpawnPirates ()
	{
		TeamManager.ResetPirateRaidTimer();

		while (mRemaining > 0)
		{
			--mRemaining;

			// Spawn a pirate somewhere far away
			QuestPirate.FindSuitableSpawn(mUnit.position, OnFoundPath);

			// Wait a few seconds until spawning the next ship
			yield return new WaitForSeconds(GameConfig.random.Range(15f, 30f));
		}
	}

	void OnFoundPath(PFQuery query)
	{
		// Place the query from the position of that node
		PFNode node = query.GetNode(query.nodeCount - 26);
		Vector3 pos = node.pos;
		pos.y = 0f;

		Vector3 toStart = query.start - pos;
		toStart.y = 0f;
		float angle = Quaternion.LookRotation(toStart).eulerAngles.y;

		// Create the pirate
		string name = "Pirate";

		// Small chance for a pirate captain
		if (Random.value < 0.75f * Mathf.Clamp01((GameZone.challengeLevel - 3) * 0.075f))
		{
			// Up to 100 tries for an unused name. After that, the last name generated is used even
			// if it is taken.
			for (int i = 0; i < 100; ++i)
			{
				string topPirate = GameConfig.GenerateRandomName();
				name = Localization.Format("Captain X", topPirate);

				if (GameUnit.Find(name) == null)
				{
					break;
				}
			}

			float hp = GameConfig.Get<float>("captainHP", 4f);
			float dps = GameConfig.Get<float>("captainDPS", 1.25f);
			QuestPirate.CreatePirate(name, pos, angle, 0, hp, dps, 1);
		}
		else
		{
			for (int i = 0; i < 100; ++i)
			{
				name = GameConfig.GenerateRandomName();
				if (GameUnit.Find(name) == null) break;
			}
			QuestPirate.CreatePirate(name, pos, angle);
		}

		// Notify others about the pirate
		tno.Send("SetQP", Target.All, name);
	}

	[RFC]
	void SetQP (string tn)
	{
		if (mDefend == null)
		{
			string townName = source;
			if (!string.IsNullOrEmpty(townName)) mDefend = GameUnit.Find(source);
			// Without a findable source, the pirate heads for the player's own unit.
			if (mDefend == null) mDefend = mUnit;
		}

		GameUnit pirate = GameUnit.Find(tn);

		if (pirate == null)
		{
			Complete(false);
		}
		else
		{
			mDefeat.Add(pirate);

			// Only the owner of the quest's unit gives the pirate its navigation order.
			if (mUnit.tno.isMine)
			{
				AIShip s = pirate.GetComponent<AIShip>();
				GameTown town = mDefend as GameTown;
				s.NavigateTo(town != null ? town.respawnPos : mDefend.position, 0);
			}
		}
	}
}
