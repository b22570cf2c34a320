/*
 * Handles clicks on a player name label. A click with touch ID -2 (NGUI's right mouse button)
 * fills the shared game popup with PM, Duel or Invite depending on the region type, and Observe,
 * unless the name is the local player's. Any other click opens a PM. OnPopupItem then acts on the
 * string data of the chosen item.
 */
using UnityEngine;

/// <summary>
/// Click this object to PM the player.
/// </summary>

public class UIPMonClick : MonoBehaviour
{
	public UILabel nameLabel;
	/// <summary>
	/// -1 means no region is known, so choosing Observe shows an error instead.
	/// </summary>
	[System.NonSerialized] public int regionID = -1;

	void OnClick ()
	{
		if (nameLabel == null) return;

		if (UICamera.currentTouchID == -2)
		{
			UIPopupList list = UIGameWindow.popupList;

			if (list != null && TNManager.playerName != nameLabel.text)
			{
				list.Clear();
				list.AddItem(Localization.Get("PM"), "PM");

				if (GameZone.regionType == GameZone.RegionType.World)
				{
					list.AddItem(Localization.Get("Duel"), "Duel");
				}
				else
				{
					list.AddItem(Localization.Get("Invite"), "Invite");
				}

				list.AddItem(Localization.Get("Observe"), "Observe");
				// Set replaces any earlier listener on the shared popup, so only this label's
				// handler answers the choice.
				EventDelegate.Set(list.onChange, OnPopupItem);
				list.Show();
			}
		}
		else UIGameChat.PM(nameLabel.text, string.Empty);
	}

	void OnPopupItem ()
	{
		if (nameLabel != null)
		{
			string choice = UIPopupList.current.data as string;

			if (choice == "PM")
			{
				UIGameChat.PM(nameLabel.text, string.Empty);
			}
			else if (choice == "Invite")
			{
				UIGameChat.Invite(nameLabel.text);
			}
			else if (choice == "Duel")
			{
				MyPlayer.Duel(nameLabel.text, true);
			}
			else if (choice == "Observe")
			{
				if (regionID != -1)
				MyPlayer.Observe(regionID);
				else UIStatusBar.ShowLocalized("Observer err");
			}
			// Clears the selection once the action has run.
			UICamera.selectedObject = null;
		}
	}
}
