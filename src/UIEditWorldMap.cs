/*
 * Drives a host-only button that moves a shared static editing stage through 0, 1 and 2, calling
 * GameWorld.Sync as it changes. Entering stage 1 zeroes every zone's faction and distance entries
 * and resets the player's and zone info's chosen faction and zone to -1. From stage 2 it returns
 * to 0 only when some faction has a home placed; otherwise it drops back to 1. Refresh sets the
 * label and enabled state from the stage and runs on enable and on each map change.
 */
using UnityEngine;

public class UIEditWorldMap : MonoBehaviour
{
	/// <summary>
	/// Static, so shared by all instances. It is reset to 0 in Awake and OnDisable.
	/// </summary>
	public static int stage = 0;

	public UILabel label;

	/// <summary>
	/// Faction index 0 is skipped, and -1 means no home. For example, three factions with a home
	/// only for faction 0 gives false.
	/// </summary>
	bool canFinishEditing
	{
		get
		{
			if (GameConfig.factions == null) return false;
			int max = GameConfig.factions.children.size;

			if (GameWorld.worldMap != null)
			{
				for (int i = 1; i < max; ++i)
					if (GameWorld.worldMap.GetFactionHome(i) != -1)
						return true;
			}
			return false;
		}
	}

	void Awake () { stage = 0; }

	void Start ()
	{
		// Set the label
		label.text = Localization.Get("Edit");

		// The host resets the editing stage if no faction home has been placed yet
		if (TNManager.isHosting && !canFinishEditing)
		{
			stage = 0;
			GameWorld.Sync();
		}
	}

	void OnEnable () { GameWorld.onMapChanged += Refresh; Refresh(); }
	void OnDisable () { GameWorld.onMapChanged -= Refresh; stage = 0; }

	/// <summary>
	/// User pressed one of the buttons.
	/// </summary>

	void OnClick ()
	{
		if (!TNManager.isHosting || GameWorld.isLocked)
		{
			// Play an error sound
			NGUITools.PlaySound(GameAudio.instance.error);
		}
		else if (stage == 0)
		{
			label.text = Localization.Get("Done");

			// Indexes distance with the same b as factions, so each distance array must be at
			// least as long.
			for (int i = 0; i < GameWorld.zones.Length; ++i)
			{
				ZoneData data = GameWorld.zones[i];

				for (int b = 0; b < data.factions.Length; ++b)
				{
					data.factions[b] = 0;
					data.distance[b] = 0;
				}
			}

			stage = 1;
			MyPlayer.factionID = -1;
			MyPlayer.zoneID = -1;
			UIZoneInfo.chosenFaction = -1;
			UIZoneInfo.chosenZoneID = -1;
			GameWorld.Sync();
		}
		else if (stage == 1)
		{
			stage = 2;
			GameWorld.Sync();
		}
		else if (stage == 2)
		{
			if (canFinishEditing)
			{
				stage = 0;
				GameWorld.Sync();
			}
			else
			{
				// Going back to stage 1 only refreshes the label; no Sync is made here.
				stage = 1;
				Refresh();
			}
		}
		else
		{
			NGUITools.PlaySound(GameAudio.instance.error);
		}
	}

	public void Refresh ()
	{
		bool enable = true;

		if (!TNManager.isHosting)
		{
			enable = false;
		}
		else if (stage == 0)
		{
			label.text = Localization.Get("Edit");
			enable = !GameWorld.isLocked;
		}
		else if (stage == 1)
		{
			label.text = Localization.Get("Next");
		}
		else if (canFinishEditing)
		{
			label.text = Localization.Get("Done");
		}
		else
		{
			label.text = Localization.Get("Back");
		}

		// Needs a UIButton on the same object.
		GetComponent<UIButton>().isEnabled = enable;
	}
}
