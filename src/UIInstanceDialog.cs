/*
 * Fills the popup with instance kinds each time the dialog is enabled, preselects the saved kind
 * and shows its description. Later choices are saved to player preferences and refresh the text.
 * The accept button creates a private instance of the selected kind unless the player's ship is in
 * combat.
 */
using UnityEngine;

/// <summary>
/// Dialog that lets the player choose and create a private instance.
/// </summary>

public class UIInstanceDialog : MonoBehaviour
{
	public UIPopupList popup;
	public UILabel text;
	public UIButton acceptButton;

	string savedValue { get { return PlayerPrefs.GetString("Desired Instance", "Combat"); } }

	/// <summary>
	/// Any popup data other than Quest, Duel or Heroic maps to Combat.
	/// </summary>
	GameZone.RegionType type
	{
		get
		{
			string s = (string)popup.data;
			if (s == "Quest") return GameZone.RegionType.Questing;
			if (s == "Duel") return GameZone.RegionType.Duel;
			if (s == "Heroic") return GameZone.RegionType.Heroic;
			return GameZone.RegionType.Combat;
		}
	}

	void Start ()
	{
		EventDelegate.Set(acceptButton.onClick, delegate()
		{
			if (MyPlayer.myShip != null && MyPlayer.myShip.isInCombat)
			{
				UIStatusBar.ShowLocalized("Not combat skill");
				NGUITools.PlaySound(GameAudio.instance.error);
			}
			else MyPlayer.CreatePrivateInstance(type);
		});
	}

	void OnEnable ()
	{
		string quest = Localization.Get("Questing / Trading");
		string combat = Localization.Get("Combat");
		string heroic = Localization.Get("Heroic");

		popup.Clear();
		popup.AddItem(quest, "Quest");
		popup.AddItem(combat, "Combat");

		// Heroic is offered only with at least 40 talent points.
		if (MyPlayer.talentPoints > 39) popup.AddItem(heroic, "Heroic");

		string type = savedValue;
		// A saved kind that is not offered, such as Heroic below 40 points, falls back to Combat.
		if (!popup.itemData.Contains(type)) type = "Combat";

		for (int i = 0; i < popup.itemData.Count; ++i)
		{
			string val = (string)popup.itemData[i];

			if (val == type)
			{
				popup.value = popup.items[i];
				UpdateInfo(val);
				break;
			}
		}
		EventDelegate.Add(popup.onChange, OnChange);
	}

	void OnDisable () { EventDelegate.Remove(popup.onChange, OnChange); }

	void OnChange ()
	{
		PlayerPrefs.SetString("Desired Instance", (string)popup.data);
		UpdateInfo((string)popup.data);
	}

	void UpdateInfo (string type)
	{
		// Any type other than Heroic or Quest gets the combat text.
		if (type == "Heroic")
		{
			text.text = Localization.Get("Heroic Info");
		}
		else if (type == "Quest")
		{
			text.text = Localization.Get("Instance Quest") + "\n\n(" + Localization.Get("Instance Note") + ")";
		}
		else text.text = Localization.Get("Instance Combat") + "\n\n(" + Localization.Get("Instance Note") + ")";
	}
}
