/*
 * Adds town-specific behaviour to the Capturable base: capture and recovery times grow with town
 * size, and "close" means docked at the town's dock. Start caches the GameTown before the base
 * starts. Update then creates, re-skins or removes a floating clickable icon each frame while the
 * local ship is nearby. OnAboutToCapture may swap an unowned town's new owner for a random allied
 * faction. OnCapture adjusts reputation, sends AI ships home and, on the host only, works out
 * plunder and sends it to every client through the OnPlunder RFC, where each client decides
 * whether its own ship gets resources.
 */
using UnityEngine;

/// <summary>
/// Script attached to towns that allows the player to capture them.
/// </summary>

[RequireComponent(typeof(GameTown))]
public class CapturableTown : Capturable
{
	[System.NonSerialized] GameTown mTown;
	[System.NonSerialized] bool mWasHostile;

	/// <summary>
	/// With townSize 3 this gives 20 + 12 = 32 seconds to capture, and the recovery line below
	/// gives 100 + 60 = 160 seconds.
	/// </summary>
	public override int secondsToCapture { get { return 20 + mTown.townSize * 4; } }
	public override int secondsToRecover { get { return 100 + mTown.townSize * 20; } }

	/// <summary>
	/// Starting point.
	/// </summary>

	protected override void Start ()
	{
		// Cached before base.Start because the time properties, IsClose and Update all dereference
		// mTown.
		mTown = GetComponent<GameTown>();
		base.Start();
	}

	/// <summary>
	/// Checks to see whether the unit is docked at this town.
	/// </summary>

	public override bool IsClose (GameUnit unit)
	{
		// Only a ship actually registered in the town's dock counts as close; towns with no dock
		// never do.
		return mTown && unit && mTown.dock != null && mTown.dock.HasShip(unit);
	}

	/// <summary>
	/// Check the distance to see whether we should display the UI indicator.
	/// </summary>

	protected void Update ()
	{
		if (TNManager.isJoiningChannel) return;

		// The icon exists only while no window is open, a ship exists, no skill is being aimed and
		// the ship is in proximity; any other frame falls to the removal branch at the end.
		if (UIWindow.current == null && MyPlayer.ship != null &&
			GameSkill.activeSkill == null && mTown.InProximityTo(MyPlayer.ship))
		{
			// Decides the flag icon (capturable by the player's active faction) versus the house
			// icon (friendly, dockable).
			bool hostile = CanBeCapturedBy(MyPlayer.activeFaction);

			if (mTarget == null)
			{
				// Remembered so later frames only swap the sprite when hostility flips, instead of
				// recreating the target.
				mWasHostile = hostile;

				if (hostile)
				{
					string icon = GameConfig.GetFaction(MyPlayer.activeFaction).GetChild<string>("icon", "Skill - Red Flag");
					mTarget = UIClickableTarget.Create(transform, icon);
				}
				else
				{
					mTarget = UIClickableTarget.Create(transform, "Skill - House");
				}

				// Clicking refuses entry if the town is hostile or the player's reputation rank is
				// negative, docks if IsClose, otherwise reports "Too far"; without a ship it only
				// plays the error sound.
				mTarget.onClick = delegate()
				{
					if (MyPlayer.myShip != null)
					{
						if (MyPlayer.GetReaction(mUnit) == GameConfig.Reaction.Hostile ||
							MyPlayer.GetReputationRank(mUnit.factionID) < 0)
						{
							MyPlayer.myShip.hudText.AddLocalized("Not welcome", Color.yellow, 0f);
						}
						else if (IsClose(MyPlayer.myShip))
						{
							mTown.dock.AddShip(MyPlayer.myShip);
							MyPlayer.myShip.dockedTown = mTown;
							MyPlayer.respawnTown = mTown;
							UIGameWindow.ShowTownUI(mTown);
						}
						else
						{
							MyPlayer.myShip.hudText.AddLocalized("Too far", Color.yellow, 0f);
						}
					}
					else NGUITools.PlaySound(GameAudio.instance.error);
				};
			}
			else if (mWasHostile != hostile)
			{
				mWasHostile = hostile;

				if (hostile)
				{
					string icon = GameConfig.GetFaction(MyPlayer.activeFaction).GetChild<string>("icon", "Skill - Red Flag");
					mTarget.icon.spriteName = icon;
				}
				else
				{
					mTarget.icon.spriteName = "Skill - House";
				}
			}
		}
		else if (mTarget != null)
		{
			// Releases the icon as soon as any display condition fails, so the next qualifying
			// frame builds a fresh one.
			mTarget.DestroySelf();
			mTarget = null;
		}
	}

	/// <summary>
	/// Potentially change the faction of the town.
	/// </summary>

	protected override int OnAboutToCapture (int factionID)
	{
		// A substitution happens only for an unowned town (faction 0) in a world region with the
		// player close, liberation enabled, the zone still eligible, a dominant player faction,
		// and a 50% roll.
		if (GameWorld.region != null && mUnit.factionID == 0 && mUnit.isPlayerClose &&
			GameConfig.canLiberateTowns && GameZone.regionType == GameZone.RegionType.World &&
			GameZone.eligibleForRandomFaction && GameWorld.region.dominantPlayerFaction != 0 && Random.value < 0.5f)
		{
			int maxFaction = Mathf.Min(6, GameConfig.factions.children.size);
			int randomFaction = GameConfig.random.Range(1, maxFaction);

			if (randomFaction != factionID &&
				GameConfig.GetReaction(factionID, randomFaction) != GameConfig.Reaction.Hostile)
			{
				// Cleared so no further capture in this zone is redirected while the flag stays
				// false.
				GameZone.eligibleForRandomFaction = false;
				return randomFaction;
			}
		}
		// Non-hostile, different draws replace the capturer; everything else keeps the requested
		// faction.
		return factionID;
	}

	/// <summary>
	/// The town has been captured.
	/// </summary>

	protected override void OnCapture (int previousFaction, int capturer, bool isPlayerClose)
	{
		int faction = mTown.factionID;

		if (isPlayerClose && MyPlayer.myShip != null)
		{
			// The player gains 2 reputation with the town's new owner when nearby at capture time.
			MyPlayer.AdjustReputation(faction, 2f);
			
			if (previousFaction == 0 && GameZone.challengeLevel > 2)
				Steamworks.UnlockAchievement("Foothold", true);
		}

		// The town's faction differs from the capturer when the town went to another faction, such
		// as through the substitution above.
		if (capturer != faction)
		{
			string oldName = Localization.Get(GameConfig.GetFaction(faction).name);
			string oldColor = NGUIText.EncodeColor(oldName, GameConfig.GetFactionColor(faction));
			string newName = Localization.Get(GameConfig.GetFaction(capturer).name);
			newName = NGUIText.EncodeColor(newName, GameConfig.GetFactionColor(capturer));
			UIStatusBar.Show(Localization.Format("Town liberated", mTown.name, newName, oldColor), 3f);
		}

		// On a high challenge level, AI ships of the previous owner will navigate back to the town
		if (GameZone.challengeLevel > 4)
		{
			// Only active, discovered AI ships owned locally and belonging to the previous owner
			// are sent back.
			for (int i = 0; i < GameShip.list.size; ++i)
			{
				GameShip ship = GameShip.list[i];

				if (ship == null || ship.player != null || !ship.isActive || ship.isUndiscoveredQuestUnit)
					continue;

				if (!ship.tno.isMine || ship.factionID != previousFaction)
					continue;

				AIShip ai = ship.GetComponent<AIShip>();

				if (ai != null) ai.NavigateTo(mTown.respawnPos);
			}
		}

		// Only the host computes plunder and broadcasts it, so clients never grant resources from
		// their own rolls.
		if (TNManager.isHosting)
		{
			int loot = mTown.Plunder();

			if (loot > 0)
			{
				// Each ship of the owning faction in sight range after the first cuts loot by 20%:
				// loot 100 with three such ships gives 100 × 0.8 × 0.8 = 64.
				float percent = loot;
				bool firstShip = true;

				// The loot is reduced for every additional ship of the conquering faction in sight range
				TNet.List<GameUnit> units = mTown.sightRangeList;

				for (int i = 0; i < units.size; ++i)
				{
					GameShip ship = units[i] as GameShip;

					if (ship != null && ship.factionID == faction)
					{
						if (firstShip)
						{
							firstShip = false;
						}
						else
						{
							percent *= 0.8f;
						}
					}
				}

				loot = Mathf.RoundToInt(percent);

				// Rounding can reach 0 once many ships share the loot, in which case nothing is
				// sent.
				if (loot > 0)
				{
					// Send that value to all players
					tno.Send("OnPlunder", TNet.Target.All, loot);
				}
			}

			GameZone.UpdateChannelInfo();

			// The log lists each region faction as one character: values below 10 as digits, 10 to
			// 35 as A to Z, so factions {0, 3, 12} print "03C".
			if (!TNServerInstance.isActive && GameWorld.region != null)
			{
				System.Text.StringBuilder owners = new System.Text.StringBuilder();

				for (int i = 0; i < GameWorld.region.factions.Length; ++i)
				{
					byte f = GameWorld.region.factions[i];

					if (f < 10)
					{
						owners.Append(f);
					}
					else
					{
						// Range: 10-35 => A-Z
						owners.Append((char)('A' + (f - 10)));
					}
				}

				TNManager.Log("Town #" + tno.uid + " (" + mTown.name + ") in region #" + TNManager.channelID +
					" now belongs to " + Localization.Get("Fac" + faction) + " [" + owners + "]");
			}
		}

		base.OnCapture(previousFaction, capturer, isPlayerClose);

		// Pirate XP is awarded only for towns that had no owner, and only by the host.
		if (previousFaction == 0 && TNManager.isHosting)
		{
			GameZone.AwardPirateXP();
		}

		// Dock the player's ship if it's at the town
		if (IsClose(MyPlayer.myShip))
		{
			mTown.dock.AddShip(MyPlayer.myShip);
			MyPlayer.myShip.dockedTown = mTown;
			MyPlayer.respawnTown = mTown;
			UIProTip.Show((int)GameProtips.AllTips.ConfigureFaction);
		}
	}

	/// <summary>
	/// Invoked by the host when the town gets plundered. Nearby ships of the town's faction receive resources.
	/// </summary>

	[TNet.RFC]
	protected void OnPlunder (int value)
	{
		// Each client grants resources only to its own ship, and only if that ship belongs to the
		// town's faction and is within its sight range.
		if (MyPlayer.myShip != null && MyPlayer.myShip.factionID == mTown.factionID && mTown.sightRangeList.Contains(MyPlayer.myShip))
		{
			TNet.DataNode node = GameConfig.data.GetChild("Loot Resources");

			int gold = node.GetChild<int>("gold", 15);
			int wood = node.GetChild<int>("wood", 8);
			int stone = node.GetChild<int>("stone", 6);
			int powder = node.GetChild<int>("powder", 4);

			// Splits value in proportion to the configured weights with ±15% noise: the defaults
			// sum to 33, so value 66 gives gold about 66 × 15 / 33 = 30, scaled by 0.85 to 1.15.
			float mult = 1f / (gold + wood + stone + powder);
			gold = Mathf.RoundToInt(value * gold * mult * Random.Range(0.85f, 1.15f));
			wood = Mathf.RoundToInt(value * wood * mult * Random.Range(0.85f, 1.15f));
			stone = Mathf.RoundToInt(value * stone * mult * Random.Range(0.85f, 1.15f));
			powder = Mathf.RoundToInt(value * powder * mult * Random.Range(0.85f, 1.15f));

			NamedInt[] resources = new NamedInt[] { new NamedInt("gold", gold), new NamedInt("wood", wood),
				new NamedInt("stone", stone), new NamedInt("powder", powder) };
			MyPlayer.AddResources(resources);
		}
	}
}
