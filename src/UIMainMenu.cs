/*
 * Runs the main menu. Inputs are locked while a connection is pending or open. The create button
 * and player name are labelled by whether saved files exist. The world, server and player popups
 * are filled from local files, Steam storage and PlayerPrefs. Start runs UpdateState once and
 * wires the buttons and popups to their handlers, and the network callbacks run UpdateState again.
 * Connect and Host fade in the background and put off the real connect or server start by 0.2
 * seconds through Invoke, passing the target in mAddress. Picking "Delete" in a popup only writes
 * a confirmation link into the status label, and clicking that link deletes the file.
 */
using UnityEngine;
using System;
using System.IO;
using TNet;

/// <summary>
/// Similar to GameMenu, but specific to the main menu.
/// </summary>

public class UIMainMenu : MonoBehaviour
{
	public UIInput username;
	public UIInput address;
	public UIInput worldName;
	public UIButton create;
	public UIButton connect;
	public UIButton servers;
	public UIPanel serverSelection;
	public UILabel createLabel;
	public UILabel playerLabel;
	public UIPopupList worldList;
	public UIPopupList serverList;
	public UIPopupList playerList;
	public UILabel statusLabel;
	public UIToggle openWorld;
	public GameObject background;

	/// <summary>
	/// Address picked by Connect for ConnectContinue to use. Host sets it to null so
	/// OnNetworkConnect records no history. After a recorded connect it briefly holds the new
	/// history string before being cleared.
	/// </summary>
	string mAddress;

	/// <summary>
	/// Update the inputs based on the current state.
	/// </summary>

	public void UpdateState ()
	{
		// True both while an attempt is pending and once connected, so the fields stay locked for
		// as long as a session is open.
		bool connecting = TNManager.isConnected || TNManager.isTryingToConnect;

		if (username != null) username.collider.enabled = !connecting;
		if (address != null) address.collider.enabled = !connecting;
		if (connect != null) connect.collider.enabled = !connecting;
		if (create != null) create.collider.enabled = !connecting;

		if (connect != null)
		{
			UIButton[] btns = connect.GetComponents<UIButton>();

			for (int i = 0; i < btns.Length; ++i)
			{
				// Every UIButton on the object is set each time, so a button leaves Disabled once
				// the connection ends: Hover if the pointer is over it, otherwise Normal.
				UIButtonColor.State state = connecting ? UIButtonColor.State.Disabled :
					(UICamera.hoveredObject == btns[i].gameObject ? UIButtonColor.State.Hover : UIButtonColor.State.Normal);

				btns[i].SetState(state, false);
			}
		}

		if (create != null)
		{
			UIButton[] btns = create.GetComponents<UIButton>();
			
			for (int i = 0; i < btns.Length; ++i)
			{
				UIButtonColor.State state = connecting ? UIButtonColor.State.Disabled :
					(UICamera.hoveredObject == btns[i].gameObject ? UIButtonColor.State.Hover : UIButtonColor.State.Normal);
				
				btns[i].SetState(state, false);
			}
		}

		if (worldName != null)
		{
			string name = string.IsNullOrEmpty(worldName.value) ? "World" : worldName.value;
			// The search uses the raw field, but the fallback uses "World" for an empty field. For
			// example, an unfound "Isle" falls back to "Isle.dat", and File.Exists on that picks
			// Continue or Create.
			string fileName = Tools.FindFile("Worlds/" + worldName.value + ".dat");

			if (string.IsNullOrEmpty(fileName))
				fileName = name + ".dat";

			if (createLabel != null) createLabel.text = (File.Exists(fileName)) ? Localization.Get("Continue") : Localization.Get("Create");
		}

		if (username != null)
		{
			string player = username.value;
			// With no name typed the label is hidden. Otherwise a name counts as existing if its
			// file is in Steam storage or on disk.
			if (string.IsNullOrEmpty(player))
			{
				playerLabel.enabled = false;
			}
			else
			{
				string filename = "Players/" + player + ".player";
				bool exists = (Steamworks.HasFile(filename) || !string.IsNullOrEmpty(Tools.FindFile(filename)));
				playerLabel.text = exists ? Localization.Get("existing player") : Localization.Get("new player");
				playerLabel.enabled = true;
			}
		}

		string delete = Localization.Get("Delete");
		char[] separator = new char[] { '/', '\\' };

		if (worldList != null)
		{
			worldList.Clear();

			string[] files = Tools.GetFiles("Worlds", true);

			if (files != null)
			{
				for (int i = 0; i < files.Length; ++i)
				{
					string fil = files[i];
					// Cuts the folder at the last '/' or '\\' and drops ".dat", so
					// "Worlds/Isle.dat" becomes "Isle", used as both text and data.
					int index = fil.LastIndexOfAny(separator);
					if (index != -1) fil = fil.Substring(index + 1);
					fil = fil.Replace(".dat", string.Empty);
					worldList.AddItem(fil, fil);
				}
			}

			// The Delete entry has the localized text but the data "Delete", so SetWorld matches
			// on data. It is only offered while a world name is typed.
			if (!string.IsNullOrEmpty(worldName.value))
				worldList.AddItem(delete, "Delete");
		}

		if (serverList != null)
		{
			serverList.Clear();
			// Loopback is always listed first. Saved entries equal to it are skipped so it shows
			// once. These items carry no data, so SetAddress reads value.
			serverList.AddItem("127.0.0.1");
			string addr = PlayerPrefs.GetString("AddressList");

			if (!string.IsNullOrEmpty(addr))
			{
				string[] split = addr.Split(new char[] { '|' });

				for (int i = 0; i < split.Length; ++i)
				{
					if (split[i] != "127.0.0.1")
						serverList.AddItem(split[i]);
				}
			}
		}

		if (playerList != null)
		{
			playerList.Clear();

			// Steam files are filtered to ".player" first. A local player is then added only if
			// that name isn't listed yet, so a player saved in both places shows once.
			string[] files = Steamworks.GetFiles();

			if (files != null)
			{
				for (int i = 0; i < files.Length; ++i)
				{
					string file = files[i];
					if (!file.EndsWith(".player")) continue;
					int index = file.LastIndexOfAny(separator);
					if (index != -1) file = file.Substring(index + 1);
					file = file.Replace(".player", string.Empty);
					playerList.AddItem(file, file);
				}
			}

			files = Tools.GetFiles("Players", true);

			if (files != null)
			{
				for (int i = 0; i < files.Length; ++i)
				{
					string file = files[i];
					int index = file.LastIndexOfAny(separator);
					if (index != -1) file = file.Substring(index + 1);
					file = file.Replace(".player", string.Empty);
					if (!playerList.items.Contains(file))
						playerList.AddItem(file, file);
				}
			}

			if (!string.IsNullOrEmpty(username.value))
				playerList.AddItem(delete, "Delete");
		}
	}

	void OnLocalize ()
	{
		if (worldName != null)
		{
			string fileName = Tools.FindFile("Worlds/" + worldName.value + ".dat");

			if (string.IsNullOrEmpty(fileName))
			{
				string name = string.IsNullOrEmpty(worldName.value) ? "World" : worldName.value;
				fileName = name + ".dat";
			}

			if (createLabel != null) createLabel.text = (File.Exists(fileName)) ? Localization.Get("Continue") : Localization.Get("Create");
		}
	}

	void OnEnable ()
	{
		// Just in case the server was still running
		TNServerInstance.Stop();
	}

	void Start ()
	{
		UpdateState();

		// Selects the entries matching the typed names so the popups open on the current player
		// and world.
		if (playerList != null) playerList.value = username.value;
		if (worldList != null) worldList.value = worldName.value;

		if (connect != null) EventDelegate.Set(connect.onClick, Connect);
		if (create != null) EventDelegate.Set(create.onClick, Host);
		if (servers != null) EventDelegate.Set(servers.onClick, Servers);
		if (worldList != null) EventDelegate.Set(worldList.onChange, SetWorld);
		if (serverList != null) EventDelegate.Set(serverList.onChange, SetAddress);
		if (playerList != null) EventDelegate.Set(playerList.onChange, SetPlayer);

		if (statusLabel != null) UIEventListener.Get(statusLabel.gameObject).onClick = OnClickStatus;
		Steamworks.SetPublicStatus("Preparing to play", null);
	}

	void SetWorld ()
	{
		// Data, not text, marks the Delete entry. Nothing is deleted here: the underlined part of
		// the message becomes a "World" link that OnClickStatus acts on.
		string val = UIPopupList.current.data as string;

		if (val == "Delete")
		{
			string world = worldName.value;
			if (string.IsNullOrEmpty(world)) return;
			world = Localization.Format("Delete confirm", world);
			world = world.Replace("[u]", "[u][url=World]");
			world = world.Replace("[/u]", "[/url][/u]");
			statusLabel.text = world;
			statusLabel.alpha = 1f;
		}
		else
		{
			worldName.value = val;
		}
	}

	void SetAddress ()
	{
		// SaveValue keeps the picked address for the next session.
		address.value = UIPopupList.current.value;
		address.SaveValue();
	}

	void SetPlayer ()
	{
		string val = UIPopupList.current.data as string;

		if (val == "Delete")
		{
			string player = username.value;
			if (string.IsNullOrEmpty(player)) return;
			player = Localization.Format("Delete confirm", player);
			player = player.Replace("[u]", "[u][url=Player]");
			player = player.Replace("[/u]", "[/url][/u]");
			statusLabel.text = player;
			statusLabel.alpha = 1f;
		}
		else
		{
			username.value = val;
		}
	}

	void OnClickStatus (GameObject go)
	{
		// "Player" deletes both the local and the Steam copy, while "World" deletes only the local
		// file. The label is then cleared, except on the early return for an empty name.
		string action = statusLabel.GetUrlAtPosition(UICamera.lastWorldPosition);

		if (action == "Player")
		{
			string player = username.value;
			if (string.IsNullOrEmpty(player)) return;

			string fileName = "Players/" + player + ".player";
			Tools.DeleteFile(fileName);
			Steamworks.DeleteFile(fileName);
			UpdateState();
		}
		else if (action == "World")
		{
			string world = worldName.value;
			if (string.IsNullOrEmpty(world)) return;

			Tools.DeleteFile("Worlds/" + world + ".dat");
			UpdateState();
		}

		statusLabel.text = string.Empty;
	}

	/// <summary>
	/// Connect to the specified server.
	/// </summary>

	void Connect ()
	{
		if (username != null)
		{
			username.SaveValue();
			if (address != null) address.SaveValue();

			if (string.IsNullOrEmpty(username.value))
			{
				UIStatusBar.Show("Give yourself a name");
				username.isSelected = true;
				return;
			}

			Steamworks.SetPublicStatus("Playing on a private server", null);
			// Without an address field, Steamworks.autoConnectString is used as the target.
			mAddress = (address != null ? address.value : Steamworks.autoConnectString);
			TNManager.playerName = username.value;
			UIStatusBar.ShowLocalized("Connecting");
			// The background fades in over 0.2 seconds, the same delay as the Invoke. CancelInvoke
			// keeps repeated clicks to a single pending call.
			TweenAlpha.Begin(background, 0.2f, 1f).delay = 0f;
			CancelInvoke("ConnectContinue");
			Invoke("ConnectContinue", 0.2f);
		}
	}

	void ConnectContinue () { GlobalManager.instance.ConnectTo(mAddress); }

	/// <summary>
	/// Show a list of available servers.
	/// </summary>

	void Servers ()
	{
		username.SaveValue();

		if (string.IsNullOrEmpty(username.value))
		{
			UIStatusBar.Show("Give yourself a name");
			username.isSelected = true;
			return;
		}

		TNManager.playerName = username.value;
		UIWindow.Show(serverSelection);
	}

	/// <summary>
	/// Host a new game.
	/// </summary>

	void Host ()
	{
		// Null marks a hosted session, so OnNetworkConnect saves no address history.
		mAddress = null;
		username.SaveValue();
		if (address != null) address.SaveValue();
		if (worldName != null) worldName.SaveValue();

		if (string.IsNullOrEmpty(username.value))
		{
			UIStatusBar.Show("Give yourself a name");
			username.isSelected = true;
			return;
		}

		TNManager.playerName = username.value;
		UIStatusBar.Show("Starting the server...");
		TweenAlpha.Begin(background, 0.2f, 1f).delay = 0f;
		CancelInvoke("HostContinue");
		Invoke("HostContinue", 0.2f);
	}

	void HostContinue ()
	{
		// The world is public only if the toggle exists and is on. Then the status advertises
		// Tools.externalAddress with GlobalManager.port.
		bool open = (openWorld != null && openWorld.value);

		if (GlobalManager.instance.StartServer(open))
		{
			UIStatusBar.Show("Connecting...");

			if (open)
			{
				Steamworks.SetPublicStatus("Playing on a public server", new System.Net.IPEndPoint(Tools.externalAddress, GlobalManager.port));
			}
			else
			{
				Steamworks.SetPublicStatus("Playing on a private server", null);
			}
		}
		else
		{
			UIStatusBar.Show("Failed to start the server!");
		}
	}

	void OnNetworkConnect (bool success, string msg)
	{
		if (success)
		{
			if (!string.IsNullOrEmpty(mAddress))
			{
				string addr = PlayerPrefs.GetString("AddressList");

				if (!string.IsNullOrEmpty(addr))
				{
					// Rebuilds the history with the new address first. Empty entries, the new
					// address itself and repeats are dropped, and at most five old entries are
					// kept. For example, "a|b|a" reached through "b" becomes "b|a".
					string[] split = addr.Split(new char[] { '|' });
					List<string> list = new List<string>();

					for (int i = 0; i < split.Length; ++i)
					{
						string a = split[i];
						if (string.IsNullOrEmpty(a)) continue;
						if (a == mAddress) continue;
						if (list.Contains(a)) continue;
						list.Add(a);
					}

					for (int i = 0, imax = Mathf.Min(list.size, 5); i < imax; ++i)
					{
						mAddress += '|';
						mAddress += list[i];
					}
				}

				PlayerPrefs.SetString("AddressList", mAddress);
				mAddress = null;
			}

			UIStatusBar.Show("Joining the game...");
			GameZone.regionType = GameZone.RegionType.World;
			TNManager.JoinChannel(10000, "2. WorldGen", true, 65535, null);
		}
		else
		{
			UIStatusBar.Show(msg);
			Steamworks.SetPublicStatus("Preparing to play", null);
		}

		// Runs on success and failure alike, so the inputs lock or unlock to match the new
		// connection state.
		UpdateState();
	}

	void OnNetworkJoinChannel (bool success, string msg)
	{
		if (!success) UIStatusBar.Show(msg);
		// A failed join leaves the connection open, so the inputs stay locked.
		UpdateState();
	}

	void OnNetworkError (string msg)
	{
		UIStatusBar.Show(msg);
	}

	void OnNetworkDisconnect ()
	{
		// After a disconnect the public status goes back to the menu's, and UpdateState unlocks
		// the inputs.
		Steamworks.SetPublicStatus("Preparing to play", null);
		UIStatusBar.Show("Disconnected");
		UpdateState();
	}
}
