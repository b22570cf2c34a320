using UnityEngine;
using TNet;

/// <summary>
/// The in-game interface's windows, reachable from anywhere: the town window, the town creation dialog,
/// the game menu and the shared right-click popup list.
/// </summary>

public class UIGameWindow : MonoBehaviour
{
	static UIGameWindow mInst;

	public UITown town;
	public UICreateTown createTown;
	public UIPanel gameMenu;
	public UIPopupList popup;

	void OnEnable () { mInst = this; }
	void OnDisable () { if (mInst == this) mInst = null; }

	/// <summary>
	/// Popup list shown for right-click menus.
	/// </summary>

	static public UIPopupList popupList { get { return (mInst != null) ? mInst.popup : null; } }

	/// <summary>
	/// Show the specified town's window, or hide it if the town is null.
	/// </summary>

	static public void ShowTownUI (GameTown town)
	{
		if (mInst != null && mInst.town != null) mInst.town.Show(town);
	}

	/// <summary>
	/// Show the town creation dialog for the spot closest to the position. Returns false if there is no spot there.
	/// </summary>

	static public bool ShowCreateTown (Vector3 pos, UICreateTown.OnBuildCallback onBuild)
	{
		return mInst != null && mInst.createTown != null && mInst.createTown.Show(pos, onBuild);
	}

	/// <summary>
	/// Bring up the game menu (the game goes on underneath: it's a multiplayer one).
	/// </summary>

	static public void PauseGame ()
	{
		if (mInst != null && mInst.gameMenu != null && UIWindow.current == null) UIWindow.Show(mInst.gameMenu);
	}

	/// <summary>
	/// List the players of this region in the chat (-1 or the region's ID), or the player with the specified ID.
	/// </summary>

	static public void ShowWho (int id)
	{
		if (id != -1 && id != TNManager.channelID) { ShowWho(GamePlayer.Find(id), id.ToString()); return; }
		UIChat.Add(Localization.Get("Region") + " #" + TNManager.channelID + ": " + GamePlayer.list.size, Color.yellow);
		for (int i = 0; i < GamePlayer.list.size; ++i) ShowWho(GamePlayer.list[i], null);
	}

	/// <summary>
	/// Show the player with the specified name in the chat.
	/// </summary>

	static public void ShowWho (string playerName) { ShowWho(GamePlayer.Find(playerName), playerName); }

	static void ShowWho (GamePlayer gp, string search)
	{
		if (gp == null || gp.netPlayer == null)
		{
			if (search != null) UIChat.Add(Localization.Format("Player not found", search), Color.yellow);
			return;
		}
		UIChat.Add("[url=p:" + gp.name + "]" + gp.name + "[/url] (" + Localization.Get("Fac" + gp.factionID) + ", " + gp.level + ")" +
			(gp.isObserver ? " - " + Localization.Get("Observer") : ""), Color.yellow);
	}
}
