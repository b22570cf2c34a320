using UnityEngine;

/// <summary>
/// Script used only in observer mode
/// </summary>

public class UIObserver : MonoBehaviour
{
	static public UIObserver instance;

	public GameObject root;
	public UIPopupList popup;
	public UILabel label;
	public EnvelopContent envelop;

	void Awake ()
	{
		instance = this;
		InvokeRepeating("UpdateList", 0.001f, 1f);
	}

	void OnDestroy () { instance = null; }

	void OnNetworkPlayerJoin (TNet.Player p) { Refresh(); }
	void OnNetworkPlayerLeave (TNet.Player p) { Refresh(); }

	/// <summary>
	/// When joining a channel, add an event listener to the popup list.
	/// </summary>

	void OnNetworkJoinChannel (bool success, string err)
	{
		Refresh();
		EventDelegate.Set(popup.onChange, OnChooseTarget);
	}

	/// <summary>
	/// Popup list was changed to something else -- let's follow the new selection.
	/// </summary>

	void OnChooseTarget ()
	{
		GamePlayer p = UIPopupList.current.data as GamePlayer;

		if (p != null)
		{
			GameObserver.ship = null;
			GameObserver.player = p;
		}
		else
		{
			GameObserver.ship = UIPopupList.current.data as GameShip;
			GameObserver.player = null;
		}
		Refresh();
	}

	/// <summary>
	/// Refresh the status of the interface.
	/// </summary>

	public void Refresh ()
	{
		UpdateList();

		if (MyPlayer.isObserver)
		{
			root.SetActive(true);
			label.text = popup.value;
			envelop.Execute();
		}
		else root.SetActive(false);
	}

	/// <summary>
	/// Rebuild the list of available targets.
	/// </summary>

	void UpdateList ()
	{
		popup.Clear();
		popup.AddItem(Localization.Get("Random"), null);

		for (int i = 0; i < GameShip.list.size; ++i)
		{
			GameShip s = GameShip.list[i];
			if (!s || !s.isActive) continue;
			popup.AddItem(s.name, s.player != null ? (object)s.player : (object)s);
		}
	}
}
