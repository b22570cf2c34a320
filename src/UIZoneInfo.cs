/*
 * Handles one zone's entry on the world map. Hovering and clicking show the zone's details in the
 * map's region info, and clicking also picks the zone as the player's zone. In edit stage 1,
 * pressing toggles the zone's blocked flag, and dragging over other entries copies that value
 * through the shared static mState. In stage 2, clicking converts factions, and scrolling changes
 * the challenge level in any stage. Every enabled entry sits in the static mList, so a click can
 * redirect the choice to a faction's home zone. Edits are refused while the world is locked, and
 * changes are pushed through GameWorld.onMapChanged or GameWorld.Sync.
 */
using UnityEngine;
using TNet;
using System;

/// <summary>
/// Attached to a zone entry in the world map, this handles the per-zone entry functionality.
/// </summary>

public class UIZoneInfo : MonoBehaviour
{
	/// <summary>
	/// Holds every currently enabled entry; OnEnable adds to it and OnDisable removes from it.
	/// </summary>
	static TNet.List<UIZoneInfo> mList = new TNet.List<UIZoneInfo>();

	[System.NonSerialized] public ZoneData zone;
	[System.NonSerialized] public UIWorldMap map;
	[System.NonSerialized] public GameObject button;
	[System.NonSerialized] public UISprite highlight;
	[System.NonSerialized] public UISprite player;

	/// <summary>
	/// The blocked value set by the last press, shared by all entries so a drag paints the same
	/// value over each zone it passes.
	/// </summary>
	static bool mState = false;

	bool canBeChosen { get { return zone != null && MyPlayer.CanFastTravelTo(zone.id); } }

	/// <summary>
	/// -1 means nothing has been chosen yet; Choose sets the zone, and sets the faction only for
	/// players without a saved faction.
	/// </summary>
	public static int chosenFaction = -1;
	public static int chosenZoneID = -1;

	void OnEnable () { mList.Add(this); }
	void OnDisable () { mList.Remove(this); }

	void OnHover (bool isOver)
	{
		// Details are shown for open zones and for blocked zones that still have towns; anything
		// else resets the map info.
		if (isOver && zone != null && (!zone.isBlocked || zone.townCount > 0)) ShowInfo();
		else map.ResetRegionInfo();
	}

	void OnPress (bool isPressed)
	{
		if (isPressed && zone != null && UIEditWorldMap.stage == 1 && !GameWorld.isLocked)
		{
			zone.isBlocked = !zone.isBlocked;
			mState = zone.isBlocked;
			GameWorld.onMapChanged();
		}
	}

	void OnDragOver ()
	{
        if (GameWorld.isLocked) return;

		if (UIEditWorldMap.stage == 1)
		{
			zone.isBlocked = mState;
			GameWorld.onMapChanged();
		}
	}

	void OnClick ()
	{
		if (zone != null) ShowInfo();

		if (zone == null)
		{
			NGUITools.PlaySound(map.errorSound);
			return;
		}

		if (UIEditWorldMap.stage == 0)
		{
			int faction = zone.dominantPlayerFaction;

			// A player with no saved faction (-1) who clicks a zone held by a player faction is
			// redirected to that faction's home zone, if an enabled entry for it exists; otherwise
			// the error sound plays.
			if (MyPlayer.savedFaction == -1 && faction > 0)
			{
				int zoneID = GameWorld.worldMap.GetFactionHome(faction);

				if (zoneID > -1)
				{
					for (int i = 0; i < mList.size; ++i)
					{
						if (mList[i].zone != null && mList[i].zone.id == zoneID)
						{
							mList[i].Choose();
							return;
						}
					}
				}

				NGUITools.PlaySound(map.errorSound);
			}
			else
			{
				Choose();
			}
		}
		else
		{
            if (GameWorld.isLocked)
            {
                NGUITools.PlaySound(GameAudio.instance.error);
                return;
            }

			if (UIEditWorldMap.stage == 2)
			{
				if (!zone.isBlocked)
				{
					// Convert factions
					int faction = zone.dominantPlayerFaction;

					// Clicking a player-faction zone removes that faction from every zone and
					// gives this zone to faction 0 with a value of 8, then calls GrowFactions and
					// syncs.
					if (faction != 0)
					{
						for (int i = 0; i < GameWorld.zones.Length; ++i)
						{
							GameWorld.zones[i].factions[faction] = 0;
						}

						zone.factions[0] = 8;
						GameWorld.worldMap.GrowFactions();
						GameWorld.Sync();
						NGUITools.PlaySound(GameAudio.instance.tap);
					}
					else
					{
						// Finds the first faction index from 1 that has no presence in any zone; i
						// advances only when the current index is found somewhere. For example, if
						// factions 1 and 2 hold zones and 3 does not, i ends at 3 and this zone
						// goes to faction 3. If every index is in use, found stays false and the
						// error sound plays.
						bool found = false;
						int i = 1;

						while (i < GameConfig.factions.children.size)
						{
							bool foundThisFaction = false;

							for (int b = 0; b < (GameWorld.zones.Length); ++b) if (GameWorld.zones[b].factions[i] != 0)
							{
								foundThisFaction = true;
								i++;
								break;
							}

							if (!foundThisFaction)
							{
								found = true;
								break;
							}
						}

						if (found)
						{
							zone.factions[i] = 8;
							zone.factions[0] = 0;
							GameWorld.worldMap.GrowFactions();
							GameWorld.Sync();
							NGUITools.PlaySound(GameAudio.instance.tap);
						}
						else NGUITools.PlaySound(map.errorSound);
					}
				}
				else NGUITools.PlaySound(map.errorSound);
			}
		}
	}

	void OnScroll (float delta)
	{
		if (!GameWorld.isLocked)
		{
			if (delta == 0) return;
			// Fractional deltas are pushed to a whole step, so a small wheel move still changes
			// the level by one: delta 0.3 becomes 1, taking level 5 to 6. The result is clamped to
			// the range 0 to maximumChallengeLevel.
			if (delta < 0f && delta > -1f) delta = -1f;
			else if (delta > 0f && delta < 1f) delta = 1f;

			int level = zone.challengeLevel + Mathf.RoundToInt(delta);
			if (level < 0) level = 0;
			if (level > GameConfig.maximumChallengeLevel) level = GameConfig.maximumChallengeLevel;

			zone.challengeLevel = level;
			ShowInfo();
			GameWorld.Sync();
			NGUITools.PlaySound(GameAudio.instance.tap);
		}
		else NGUITools.PlaySound(GameAudio.instance.error);
	}

	void Choose ()
	{
		int faction = zone.dominantPlayerFaction;
		if (faction == 0) { NGUITools.PlaySound(map.errorSound); return; }

		// Without a saved faction, any player-faction zone can be picked and its faction becomes
		// chosenFaction. With a saved faction, the zone must allow fast travel; otherwise the
		// faction's name and info are shown along with the error sound.
		if (MyPlayer.savedFaction == -1 || canBeChosen)
		{
			NGUITools.PlaySound(map.clickSound);
			chosenZoneID = zone.id;

			if (MyPlayer.savedFaction == -1 && faction > 0) chosenFaction = faction;

			UIWorldMap.UpdatePlayerZone();
			UIPlayButton.Refresh();
		}
		else if (UIWorldMap.instance != null)
		{
			int factionID = zone.dominantPlayerFaction;

			if (factionID != -1)
			{
				var f = GameConfig.GetFaction(factionID);
				if (UIWorldMap.instance.factionTitle != null) UIWorldMap.instance.factionTitle.text = Localization.Get(f.name);
				if (UIWorldMap.instance.factionInfo != null) UIWorldMap.instance.factionInfo.text = Localization.Get(f.name + " Info");
				NGUITools.PlaySound(map.errorSound);
			}
		}
	}

	public void ShowInfo ()
	{
		Vector2 temp = zone.temperature;
		int min = Mathf.RoundToInt(temp.x);
		int max = Mathf.RoundToInt(temp.y);
		string deg = "[sup]o[/sup]C";

		string text = "";

		text += "* " + Localization.Get("Climate") + ": " + Localization.Get(zone.climate.ToString());
		text += "\n";
		text += "* " + string.Format(Localization.Get("Temperature"), min + deg, max + deg);

		string fmt = Localization.Get("FactionControl");
		int total = 0;

		// Percentages are shares of the sum of all faction values, so values 6 and 2 give 75% and
		// 25%; a zero total shows 0%.
		for (int i = 0; i < zone.factions.Length; ++i)
		{
			total += zone.factions[i];
		}
		
		for (int i = 0; i < zone.factions.Length; ++i)
		{
			if (zone.factions[i] == 0) continue;
			var node = GameConfig.GetFaction(i);

			if (node == null)
			{
				Debug.LogError("This shouldn't happen... unable to retrieve the faction #" + i);
				continue;
			}

			int percent = (total > 0) ? Mathf.RoundToInt(Mathf.Clamp01((float)zone.factions[i] / (float)total) * 100f) : 0;

			text += "\n";
			text += "* " + string.Format(fmt, percent, Localization.Get(node.name));
		}

		int reqTP = GameTools.LevelToTalentPoints(zone.challengeLevel);
		int curTP = MyPlayer.talentPoints;

		// The requirement is shown in red when the player has fewer talent points than the zone's
		// challenge level needs.
		if (reqTP > curTP)
		{
			string red = "[ff3300]";
			text += "\n* [c]" + red + Localization.Get("Requires") + "[-] (TP) " + red + reqTP + "[-][/c]";
		}
		else text += "\n* " + Localization.Get("Requires") + " [c](TP)[/c] " + reqTP;

		int players = zone.playerCount;

		// Player counts are hidden in always-at-war mode, except for the zone whose id matches the
		// current channel.
		if (players > 0 && (!GameConfig.alwaysAtWar || zone.id == TNManager.channelID))
		{
			text += "\n* " + Localization.Format((players == 1) ? "X player" : "X players", players);
		}

		if (zone.contestedTime > 0f)
		{
			int time = Mathf.RoundToInt(zone.contestedTime);
			text += "\n* " + Localization.Format("Contested", GameTools.FormatTime(time));
		}

		if (MyPlayer.myShip != null)
		{
			// The fast-travel note appears when the saved faction has any presence here. Capture
			// notes appear only outside always-at-war mode, and only for zones not dominated by
			// the saved faction.
			if (MyPlayer.savedFaction > 0 && zone.factions[MyPlayer.savedFaction] > 0)
			{
				text += "\n* " + Localization.Get("Can FT");
			}

			if (!GameConfig.alwaysAtWar && zone.dominantFaction != MyPlayer.savedFaction)
			{
				if (GameZone.CanCaptureToOwn(zone.id, MyPlayer.savedFaction))
				{
					text += "\n* " + Localization.Get("Can capture");
				}
				else
				{
					text += "\n* " + Localization.Format("Can't capture", Localization.Get("Fac" + MyPlayer.savedFaction));
				}
			}
		}

		map.regionInfo.text = text;
		if (map.regionTitle != null) map.regionTitle.text = Localization.Get("Region") + " #" + zone.id;
	}
}
