using UnityEngine;

/// <summary>
/// "Play" and "Reset" buttons below the zone info window.
/// </summary>

public class UIPlayButton : MonoBehaviour
{
	/// <summary>
	/// Holds the last instance to wake; Refresh does nothing while it is null.
	/// </summary>
	static UIPlayButton mInst;

	public UIPanel transitionPanel;

	void Awake ()
	{
		mInst = this;
		collider.enabled = false;
	}

	void OnDestroy () { mInst = null; }

	void OnEnable()
	{
		GameWorld.onMapChanged += Refresh;
		// Refreshing at once sets the button's state before any map change fires.
		Refresh();
	}

	void OnDisable() { GameWorld.onMapChanged -= Refresh; }

	/// <summary>
	/// "Play" button functionality that fast-travels the player to the selected location.
	/// </summary>

	void OnClick ()
	{
		if (canPlay)
		{
			FastTravel();
		}
	}

	void FastTravel()
	{
		bool inProc = Application.loadedLevelName == "3. Procedural";

		if (MyPlayer.activeFaction == 0 && inProc)
		{
			UIStatusBar.ShowLocalized("FT pirate");
			UIWindow.Close();
		}
		else if (MyPlayer.myShip != null && MyPlayer.myShip.isInCombat)
		{
			UIStatusBar.ShowLocalized("FT combat");
			UIWindow.Close();
		}
		else
		{
			// -1 means no faction yet, so the one picked in the zone window is adopted.
			if (MyPlayer.factionID == -1) MyPlayer.factionID = UIZoneInfo.chosenFaction;

			// Choosing the zone the player is already in does nothing.
			if (UIZoneInfo.chosenZoneID != GameZone.id)
			{
				GameWorld.isLocked = true;

				// Respawn info is cleared and saved only when the stored zone actually changes.
				if (MyPlayer.zoneID != UIZoneInfo.chosenZoneID)
				{
					MyPlayer.zoneID = UIZoneInfo.chosenZoneID;
					MyPlayer.ClearRespawnInfo();
					MyPlayer.Sync();
					MyPlayer.Save(true);
				}

				if (inProc) UIProTip.Hide(19, true);

				collider.enabled = false;
				GetComponentInParent<UIPanel>().gameObject.SetActive(false);
				MyPlayer.isObserver = false;
				MyPlayer.TravelTo(MyPlayer.zoneID, GameZone.RegionType.World);
				UILoadingScreen.Show("Loading...", 0f);
			}
		}
	}

	/// <summary>
	/// Whether the player is currently able to travel to the chosen zone.
	/// </summary>

	static public bool canPlay
	{
		get
		{
			int zone = UIZoneInfo.chosenZoneID;

			if (MyPlayer.myShip != null)
			{
				// A player with a ship can't travel to the zone they are already in.
				if (zone == GameZone.id) return false;
				return MyPlayer.CanFastTravelTo(zone);
			}

			// Can't play with editor-only zones
			if (UIZoneInfo.chosenZoneID > 10000) return false;

			// Can't play with no zones to choose from
			if (MyPlayer.zoneID == -1 && zone == -1) return false;

			// No other requirement if the player already has a saved faction
			if (MyPlayer.savedFaction != -1) return true;

			// Must be a playable faction
			return WorldData.IsPlayable(GameConfig.GetFaction(UIZoneInfo.chosenFaction));
		}
	}

	static public void Refresh ()
	{
		if (mInst != null) mInst.GetComponent<UIButton>().isEnabled = canPlay;
	}
}
