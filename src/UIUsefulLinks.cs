/*
 * Fills the attached popup list with localized link entries keyed by short ids and opens the
 * matching page through Steamworks when one is picked. ReAdd runs on Start and again on every
 * localization change. It first clears the old items and handler, so switching language doesn't
 * duplicate entries.
 */
using UnityEngine;

/// <summary>
/// Useful links.
/// </summary>

[RequireComponent(typeof(UIPopupList))]
public class UIUsefulLinks : MonoBehaviour
{
	UIPopupList mPopup;

	void Start () { ReAdd(); }
	void OnLocalize () { ReAdd(); }

	void ReAdd ()
	{
		mPopup = GetComponent<UIPopupList>();
		mPopup.onChange.Clear();
		mPopup.Clear();
		mPopup.AddItem(Localization.Get("Patch Notes"), "Patch");
		mPopup.AddItem(Localization.Get("New Player Guide"), "Guide");
		mPopup.AddItem(Localization.Get("Discussion Forum"), "Forum");
		mPopup.AddItem(Localization.Get("Modding Forum"), "Modding");
		mPopup.AddItem(Localization.Get("Server Hosting"), "Server");
		mPopup.AddItem(Localization.Get("Music"), "Music");
		EventDelegate.Set(mPopup.onChange, OnSelectionChange);
	}

	void OnSelectionChange ()
	{
		// The id stored with each item picks the page, not its localized label, so translations
		// don't change the mapping; an unknown id does nothing.
		string o = (string)UIPopupList.current.data;

		if (o == "Guide")
		{
			Steamworks.OpenURL("http://steamcommunity.com/sharedfiles/filedetails/?id=349369177");
		}
		else if (o == "Patch")
		{
			Steamworks.OpenURL("https://docs.google.com/document/d/134aQGWrGfiwQFpcmsk0IxLsfS8WcB9rrXez2XNJVnB8/edit?usp=sharing");
		}
		else if (o == "Forum")
		{
			Steamworks.OpenURL("http://steamcommunity.com/app/326410/discussions/0/");
		}
		else if (o == "Modding")
		{
			Steamworks.OpenURL("http://steamcommunity.com/app/326410/discussions/2/");
		}
		else if (o == "Server")
		{
			Steamworks.OpenURL("http://steamcommunity.com/app/326410/discussions/0/618453594738962108/");
		}
		else if (o == "Music")
		{
			Steamworks.OpenURL("https://music.example/album/soundtrack");
		}
	}
}
