using UnityEngine;
using TNet;


/// <summary>
/// Extension of the TNChat with in-game specific code.
/// </summary>

[RequireComponent(typeof(TNObject))]
public class UIGameChat : UIChat
{
	static public UIGameChat instance;

	/// <summary>
	/// C# Event callback when a command is entered.
	/// </summary>

	static public OnCommandDelegate onCommand;
	public delegate void OnCommandDelegate (string msg, ref bool handled);

	public UIInput input;
	public AudioClip messageSound;

	public Color globalColor = new Color(0.7f, 0.7f, 0.7f);
	public Color localColor = new Color(0.7f, 0.7f, 0.7f);
	public Color pmColor = new Color(0f, 1f, 1f);

	bool mSkipPrefix = false;
	string mLastPrefix = string.Empty;
	/// <summary>
	/// Holds player names plus two special entries. "global" hides all global chat, and "join"
	/// hides join and leave notices. The list is loaded in Awake and saved after each /ignore
	/// toggle.
	/// </summary>
	TNet.List<string> mIgnore = new TNet.List<string>();

	/// <summary>
	/// Register a listener for when the user clicks on the input.
	/// </summary>

	void Awake ()
	{
		UIEventListener.Get(input.gameObject).onSelect = OnSelectInput;
		// Keeps a prefilled prefix from being selected on focus, where the first keystroke would
		// replace it.
		input.selectAllTextOnFocus = false;
		Tools.LoadList("ClientConfig/ignore.txt", mIgnore);
	}

	/// <summary>
	/// When joining a player channel, we able to make the chatbox visible if we have someone to chat with.
	/// </summary>

	void OnNetworkJoinChannel (bool success, string msg)
	{
		// Hides the input while this client hosts a local server alone. It shows when connected
		// elsewhere or when another player is present.
		input.gameObject.SetActive(!TNServerInstance.isActive || TNServerInstance.playerCount > 1);
	}

	/// <summary>
	/// Register as the chat listener.
	/// </summary>

	protected override void OnEnable ()
	{
		base.OnEnable();
		// The static callbacks and helpers address only the most recently enabled chat. The static
		// helpers do nothing while instance is null.
		instance = this;
		GameChat.onGlobal = OnGlobal;
		GameChat.onLocal = OnLocal;
		GameChat.onTeam = OnTeam;
		GameChat.onGlobalTeam = OnGTeam;
		GameChat.onPM = OnPM;
		GameChat.onError = OnError;
		GameChat.onAdminPublic = OnAnnounce;
		GameChat.onAdminPrivate = OnAdminTalk;
	}

	/// <summary>
	/// Remove this listener.
	/// </summary>

	protected override void OnDisable ()
	{
		base.OnDisable();
		// Clears the registrations regardless of which instance set them.
		instance = null;
		GameChat.onGlobal = null;
		GameChat.onLocal = null;
		GameChat.onTeam = null;
		GameChat.onGlobalTeam = null;
		GameChat.onPM = null;
		GameChat.onError = null;
		GameChat.onAdminPublic = null;
		GameChat.onAdminPrivate = null;
	}

	/// <summary>
	/// Keep or don't the chatbox visible depending on whether the input field is selected or not.
	/// </summary>

	void OnSelectInput (GameObject go, bool isSelected)
	{
		forceVisible = isSelected;

		// Callers that set the field's text themselves raise this flag before selecting the input.
		// The selection event then uses up the flag instead of overwriting their text with
		// mLastPrefix.
		if (mSkipPrefix)
		{
			mSkipPrefix = false;
			return;
		}

		if (isSelected)
		{
			// Refills the field with the last channel prefix, such as "/team ", so the next
			// message goes to the same channel. Plain local messages clear the prefix.
			if (string.IsNullOrEmpty(input.value) && !string.IsNullOrEmpty(mLastPrefix))
			{
				input.value = mLastPrefix;
			}
		}
	}

	/// <summary>
	/// Send the entered message to the server.
	/// </summary>

	public void OnSubmit ()
	{
		string msg = UIInput.current.value;

		if (!string.IsNullOrEmpty(msg))
		{
			msg = NGUIText.StripSymbols(msg);

			// Splitting on the first space only, with empty entries dropped, means "/g hello
			// world" gives ["g", "hello  world"], while a bare "/who" or "/who " gives one part
			// and goes to the single-word branch below. An empty message never reaches this index.
			if (msg[0] == '/')
			{
				// Remove the slash
				msg = msg.Substring(1);

				// The channel commands send parts[1] as typed. The other commands use the trimmed
				// str.
				string[] parts = msg.Split(new char[] { ' ' }, 2, System.StringSplitOptions.RemoveEmptyEntries);

				if (parts.Length == 2)
				{
					string cmd = parts[0].Trim();
					string str = parts[1].Trim();

					if (cmd == "g" || cmd == "global")
					{
						mLastPrefix = "/global ";
						GameChat.SendGlobal(parts[1], false);
					}
					else if (cmd == "gt" || cmd == "globalTeam")
					{
						mLastPrefix = "/gt ";
						GameChat.SendGlobal(parts[1], true);
					}
					else if (cmd == "t" || cmd == "team")
					{
						mLastPrefix = "/team ";
						GameChat.SendLocal(parts[1], true);
					}
					else if (TNManager.isAdmin && cmd == "ad")
					{
						mLastPrefix = "/ad ";
						TNManager.SetAdmin(Steamworks.steamID);
						GameChat.SendAdminMsg(parts[1], false);
					}
					else if (TNManager.isAdmin && cmd == "pac")
					{
						mLastPrefix = "/pac ";
						TNManager.SetAdmin(Steamworks.steamID);
						GameChat.SendAdminMsg(parts[1], true);
					}
					else if (cmd == "who")
					{
						int playerID = -1;

						// "all" passes -1, a number is taken as an id, and anything else is looked
						// up as a name.
						if (str == "all") UIGameWindow.ShowWho(-1);
						else if (int.TryParse(str, out playerID)) UIGameWindow.ShowWho(playerID);
						else UIGameWindow.ShowWho(str);
					}
					else if (TNManager.isAdmin && cmd == "admin")
					{
						// Permanently elevate a user to admin status
						GamePlayer p = GamePlayer.Find(str);

						if (p != null)
						{
							var writer = TNManager.BeginSend(Packet.RequestCreateAdmin);
							writer.Write(p.steamID);
							TNManager.EndSend();
						}
						else OnAdd(str + " was not found. Did you mean /ad?", Color.yellow);
					}
					else if (TNManager.isAdmin && cmd == "info")
					{
						// Show some player information
						GamePlayer p = GamePlayer.Find(str);

						if (p != null)
						{
							string pre = p.name + " (" + p.ipAddress + "), Steam: " + p.steamUser + " (" + p.steamID + ")";
							// "N0" adds group separators and no decimals, e.g. 12345 shows as
							// "12,345" under an English culture.
							string post = "(G) " + p.gold.ToString("N0") + ", (W) " + p.wood.ToString("N0") + ", (S) " + p.stone.ToString("N0") + ", (P) " + p.powder.ToString("N0");
							Tools.LogFile(pre + " -- " + post);
							OnAdd(pre, Color.yellow);
							OnAdd(post, Color.yellow);
						}
					}
					else if (TNManager.isAdmin && cmd == "kick")
					{
						// Kick the specified player
						GamePlayer p = GamePlayer.Find(str);
						var writer = TNManager.BeginSend(Packet.RequestKick);

						if (p != null)
						{
							writer.Write(p.netPlayer.id);
							TNManager.EndSend();
							OnAdd("Kicking " + p.name + " (" + p.ipAddress + ")", Color.yellow);
						}
						else
						{
							// An unknown name goes out as id 0 followed by the typed text. A found
							// player is sent by network id only.
							writer.Write(0);
							writer.Write(str);
							TNManager.EndSend();
							OnAdd("Kicking " + str, Color.yellow);
						}
					}
					else if (TNManager.isAdmin && cmd == "ban")
					{
						// Ban the specified player
						GamePlayer p = GamePlayer.Find(str);
						var writer = TNManager.BeginSend(Packet.RequestBan);

						if (p != null)
						{
							// A found player produces two RequestBan packets. The first carries 0
							// and the steam ID, the second carries the network player id.
							writer.Write(0);
							writer.Write(p.steamID);
							TNManager.EndSend();

							writer = TNManager.BeginSend(Packet.RequestBan);
							writer.Write(p.netPlayer.id);
							TNManager.EndSend();
							OnAdd("Banning " + p.name + " (" + p.ipAddress + ")", Color.yellow);
						}
						else
						{
							writer.Write(0);
							writer.Write(str);
							TNManager.EndSend();
							OnAdd("Banning " + str, Color.yellow);
						}
					}
					else if (TNManager.isAdmin && cmd == "unban")
					{
						// Unban the specified player
						var writer = TNManager.BeginSend(Packet.RequestUnban);
						writer.Write(str);
						TNManager.EndSend();
						OnAdd("Unbanning " + str, Color.yellow);
					}
					else if (TNManager.isAdmin && cmd == "rename")
					{
						GamePlayer p = GamePlayer.Find(str);

						if (p != null)
						{
							p.tno.Send("RenameSelf", p.netPlayer.id, "WSS " + GameConfig.GenerateRandomName(null));
							GameConfig.instance.tno.Send("Kick", p.tno.ownerID);
						}
					}
					else if (cmd == "r" || cmd == "reply")
					{
						// Reply
						if (!string.IsNullOrEmpty(GameChat.lastPlayerPM))
						{
							OnAdd(Localization.Format("Chat To", GameChat.lastPlayerPM, str), pmColor);
							GameChat.SendPM(GameChat.lastPlayerPM, str);
						}
						else NGUITools.PlaySound(GameAudio.instance.error);
					}
					else if (cmd == "pm" || cmd == "w" || cmd == "whisper")
					{
						// Only the first colon separates, so "/pm Bob: hi: there" sends " hi:
						// there" to "Bob". The message keeps its leading space.
						parts = str.Split(new char[] { ':' }, 2, System.StringSplitOptions.RemoveEmptyEntries);

						if (parts.Length == 2)
						{
							OnAdd(Localization.Format("Chat To", parts[0], parts[1]), pmColor);
							GameChat.SendPM(parts[0], parts[1]);
						}
						else Error("Invalid command");
					}
					else if (cmd == "duel")
					{
						MyPlayer.Duel(str, false);
					}
					else if (cmd == "invite")
					{
						Invite(str);
					}
					else if (cmd == "observe" || cmd == "obs")
					{
						int playerID = -1;

						if (int.TryParse(str, out playerID))
						{
							MyPlayer.Observe(playerID);
						}
						else Error("Invalid command");
					}
					else if (cmd == "award2")
					{
						MyPlayer.GiveAward(str, (int)GameData.ItemType.GoldMedalion);
					}
					else if (cmd == "award3")
					{
						MyPlayer.GiveAward(str, (int)GameData.ItemType.SilverMedalion);
					}
					else if (cmd == "award4")
					{
						MyPlayer.GiveAward(str, (int)GameData.ItemType.BronzeMedalion);
					}
					else if (cmd == "award5")
					{
						MyPlayer.GiveAward(str, (int)GameData.ItemType.ParticipationMedalion);
					}
					else if (cmd == "summon0")
					{
						int val = 0;
						// If parsing fails, TryParse leaves val at 0, so "/summon1 abc" summons
						// with 0.
						int.TryParse(str, out val);
						MyPlayer.SummonShip(0, val);
					}
					else if (cmd == "summon1")
					{
						int val = 0;
						int.TryParse(str, out val);
						MyPlayer.SummonShip(1, val);
					}
					else if (cmd == "summon2")
					{
						int val = 0;
						int.TryParse(str, out val);
						MyPlayer.SummonShip(2, val);
					}
					else if (cmd == "summon3")
					{
						int val = 0;
						int.TryParse(str, out val);
						MyPlayer.SummonShip(3, val);
					}
					else if (cmd == "ignore")
					{
						if (mIgnore.Contains(str))
						{
							Unignore(str);
						}
						else Ignore(str);
						// Saved after every toggle so the list outlives the session.
						Tools.SaveList("ClientConfig/ignore.txt", mIgnore);
					}
					else if (TNManager.isAdmin && cmd == "summon")
					{
						TNManager.Log("[DEV] Summoning " + str + " to " + TNManager.channelID);
						TNManager.SetAdmin(Steamworks.steamID);
						GameConfig.instance.tno.Send("Summon", str, TNManager.channelID);
					}
					else if (TNManager.isAdmin && cmd == "goto")
					{
						int val = -1;

						if (int.TryParse(str, out val))
						{
							TNManager.Log("[DEV] Goto " + str);
							TNManager.SetAdmin(Steamworks.steamID);
							MyPlayer.TravelTo(val, GameZone.RegionType.World);
						}
						else Error("Invalid command");
					}
					else if (TNManager.isAdmin && cmd == "delete")
					{
						TNManager.Log("[DEV] Delete " + str);
						TNManager.SetAdmin(Steamworks.steamID);
						int val = 0;

						if (int.TryParse(str, out val))
						{
							OnAdd("Deleting region [" + val + "]", Color.yellow);
							TNManager.DeleteChannel(val, true);
						}
						else Debug.Log("Not recognized");
					}
					else if (cmd != "global" && cmd != "g" && cmd != "gt"
						&& cmd != "team" && cmd != "at")
					{
						// Let other methods attach themselves to the command
						bool handled = false;
						// Handlers receive the whole text without the slash, arguments included,
						// and set handled to suppress the error.
						if (onCommand != null) onCommand(msg, ref handled);
						if (!handled) Error("Invalid command");
					}
				}
				else if ((msg == "observe" || msg == "obs"))
				{
					MyPlayer.Observe(!MyPlayer.isObserver);
				}
				else if (msg == "who")
				{
					UIGameWindow.ShowWho(TNManager.channelID);
				}
				else if (TNManager.isAdmin && msg == "log")
				{
					TNManager.BeginSend(Packet.RequestLogPlayers);
					TNManager.EndSend();
				}
				else if (msg == "info")
				{
					GamePlayer p = GamePlayer.me;

					if (p != null)
					{
						OnAdd(p.steamID, Color.yellow);
					}
				}
				else if (msg == "admin")
				{
					TNManager.SetAdmin(Steamworks.steamID);
				}
				else if (msg == "beta")
				{
					GameConfig.useBetaFeatures = !GameConfig.useBetaFeatures;
					UIChat.Add("Beta opt-in: " + GameConfig.useBetaFeatures, new Color(1f, 1f, 0f));
				}
				else if (msg == "award2")
				{
					MyPlayer.GiveAward((int)GameData.ItemType.GoldMedalion);
				}
				else if (msg == "award3")
				{
					MyPlayer.GiveAward((int)GameData.ItemType.SilverMedalion);
				}
				else if (msg == "award4")
				{
					MyPlayer.GiveAward((int)GameData.ItemType.BronzeMedalion);
				}
				else if (msg == "award5")
				{
					MyPlayer.GiveAward((int)GameData.ItemType.ParticipationMedalion);
				}
				else if (msg == "die")
				{
					// Applies -1 HP to our own ship, with the ship itself as the source.
					if (MyPlayer.ship != null) MyPlayer.ship.AdjustHP(-1f, 0f, MyPlayer.ship, 1f);
				}
				else if (msg == "anon" || msg == "anonymous")
				{
					bool val = !MyPlayer.isAnonymous;
					MyPlayer.isAnonymous = val;
					OnAdd("Anonymous: " + (val ? "ON" : "OFF"), globalColor);
				}
				else if (msg != "global ")
				{
					// Let other methods attach themselves to the command
					bool handled = false;
					if (onCommand != null) onCommand(msg, ref handled);
					if (!handled) Error("Invalid command");
				}
			}
			else
			{
				mLastPrefix = string.Empty;
				GameChat.SendLocal(msg, false);
			}
			UIInput.current.value = string.Empty;
		}
		UIInput.current.isSelected = false;
	}

	/// <summary>
	/// Add a global message to the scroll view.
	/// </summary>

	protected void OnGlobal (string playerName, int playerID, int factionID, string text)
	{
		// Checked before ShowInput, so ignored senders do not reveal the chat box.
		if (mIgnore.Contains(playerName))
			return;

		// Ignore all global messages
		if (mIgnore.Contains("global"))
			return;

		ShowInput();

		// Color is based on which team the player is on
		Color c = (factionID != 0) ? GameConfig.GetFactionColor(factionID) : Color.gray;

		// Add the message to the chat window
		OnAdd("[" + Localization.Get("Global") + "][[c][" + NGUIText.EncodeColor(c) +
			"][url=p:" + playerName + "]" + playerName + "[/url][-][/c]]: " + text, globalColor);
	}

	/// <summary>
	/// Display the chat input.
	/// </summary>

	static public void ShowInput ()
	{
		if (instance != null && instance.input != null)
			instance.input.gameObject.SetActive(true);
	}

	/// <summary>
	/// Add a local message to the scroll view.
	/// </summary>

	protected void OnLocal (string playerName, int playerID, int factionID, string text)
	{
		if (mIgnore.Contains(playerName))
			return;

		// If other players present in the area, make the input visible
		if (TNManager.players.size > 0) ShowInput();

		// A message without a sender name is plain text with no player link.
		if (string.IsNullOrEmpty(playerName)) OnAdd(text, localColor);
		else
		{
			// Color is based on which team the player is on
			Color c = (factionID != 0) ? GameConfig.GetFactionColor(factionID) : Color.gray;

			// Add the message to the chat window
			OnAdd("[[c][" + NGUIText.EncodeColor(c) +
				"][url=p:" + playerName + "]" + playerName + "[/url][-][/c]]: " + text, localColor);
		}
	}

	/// <summary>
	/// Add a team message to the scroll view.
	/// </summary>

	protected void OnTeam (string playerName, int playerID, int factionID, string text)
	{
		if (mIgnore.Contains(playerName))
			return;

		ShowInput();
		NGUITools.PlaySound(messageSound);

		// Color is based on which team the player is on
		Color c = (factionID != 0) ? GameConfig.GetFactionColor(factionID) : Color.gray;

		// Add the message to the chat window
		OnAdd("[" + Localization.Get("Team") + "][[c][" + NGUIText.EncodeColor(c) +
			"][url=p:" + playerName + "]" + playerName + "[/url][-][/c]]: " + text, globalColor);
	}

	/// <summary>
	/// Add a global team message to the scroll view.
	/// </summary>

	protected void OnGTeam (string playerName, int playerID, int factionID, string text)
	{
		if (mIgnore.Contains(playerName))
			return;

		ShowInput();
		NGUITools.PlaySound(messageSound);

		// Color is based on which team the player is on
		Color c = (factionID != 0) ? GameConfig.GetFactionColor(factionID) : Color.gray;

		// Add the message to the chat window
		OnAdd("[" + Localization.Get("GTeam") + "][[c][" + NGUIText.EncodeColor(c) +
			"][url=p:" + playerName + "]" + playerName + "[/url][-][/c]]: " + text, globalColor);
	}

	/// <summary>
	/// Add an announcement message to the scroll view.
	/// </summary>

	protected void OnAnnounce (string playerName, int playerID, int factionID, string text)
	{
		ShowInput();
		NGUITools.PlaySound(messageSound);

		Color bkg = Color.Lerp(Color.white, Color.white, 0.35f);

		// Add the message to the chat window
		OnAdd("[" + Localization.Get("Admin") + "][[c][" + NGUIText.EncodeColor(Color.white) +
			"][url=p:" + playerName + "]" + playerName + "[/url][-][/c]]: " + text, bkg);
	}

	/// <summary>
	/// Add an announcement message to the scroll view.
	/// </summary>

	protected void OnAdminTalk (string playerName, int playerID, int factionID, string text)
	{
		ShowInput();
		NGUITools.PlaySound(messageSound);

		Color bkg = Color.Lerp(Color.white, Color.white, 0.25f);

		// Add the message to the chat window
		OnAdd("[[c][" + NGUIText.EncodeColor(Color.white) +
			"][url=p:" + playerName + "]" + playerName + "[/url][-][/c]]: " + text, bkg);
	}

	/// <summary>
	/// Add a private message to the scroll view.
	/// </summary>

	protected void OnPM (string playerName, int playerID, int factionID, string text)
	{
		if (mIgnore.Contains(playerName))
			return;

		ShowInput();
		NGUITools.PlaySound(messageSound);

		// Color is based on which team the player is on
		Color c = (factionID != 0) ? GameConfig.GetFactionColor(factionID) : Color.gray;

		// Add the message to the chat window
		OnAdd("[" + Localization.Get("Private") + "][[c][" + NGUIText.EncodeColor(c) +
			"][url=p:" + playerName + "]" + playerName + "[/url][-][/c]]: " + text, pmColor);
	}

	/// <summary>
	/// Mask the error code as something more user-friendly.
	/// </summary>

	void Error (string msg)
	{
		// The message is a localization key, not display text.
		OnError(Localization.Get(msg));
	}

	/// <summary>
	/// Add a message to the scroll view.
	/// </summary>

	protected void OnError (string msg)
	{
		// Errors appear only for admins, so an "Invalid command" is silent for other players.
		if (TNManager.isAdmin)
		{
			OnAdd(msg, new Color(1f, 0.65f, 0f));
		}
	}

	/// <summary>
	/// Create the player name label entry.
	/// </summary>

	protected override void OnCreateLabel (GameObject go)
	{
		NGUITools.AddWidgetCollider(go);
		UIEventListener.Get(go).onClick = this.OnClickLabel;
	}

	/// <summary>
	/// Clicking on the player name should target that player.
	/// </summary>

	protected override void OnClickLabel (GameObject go)
	{
		UILabel lbl = go.GetComponent<UILabel>();

		if (lbl != null)
		{
			// Find out which item was clicked
			string url = lbl.GetUrlAtPosition(UICamera.lastWorldPosition);
			// Links have the form "<kind>:<value>", e.g. "p:Bob" or "j:12,3,2". At least three
			// characters are required so the value is never empty.
			if (string.IsNullOrEmpty(url) || url.Length < 3 || url[1] != ':') return;
			char kind = url[0];
			url = url.Substring(2);

			// In NGUI, touch ID -2 is the right mouse button. Right-click opens the context menu,
			// and any other click acts at once.
			if (UICamera.currentTouchID != -2)
			{
				if (kind == 'p')
				{
					mSkipPrefix = true;
					input.isSelected = true;
					input.value = "/pm " + url + ": ";
				}
				else if (kind == 'j')
				{
					// These fields are channel, level and region type, in the order Invite writes
					// them into the link. Both sides must change together.
					string[] args = url.Split(',');
					if (args.Length < 3) return;
					int zoneID, level, zoneType;

					if (int.TryParse(args[0], out zoneID) && int.TryParse(args[1], out level) && int.TryParse(args[2], out zoneType))
					{
						GameZone.initialLevel = level;
						MyPlayer.isObserver = false;
						MyPlayer.TravelTo(zoneID, (GameZone.RegionType)zoneType);
					}
				}
			}
			else if (kind == 'p')
			{
				UIPopupList popup = UIGameWindow.popupList;

				// No menu is shown for our own name.
				if (popup != null && TNManager.playerName != url)
				{
					popup.Clear();
					popup.AddItem(Localization.Get("PM"), "PM");

					if (IsIgnoring(url))
					{
						popup.AddItem(Localization.Get("Un-ignore"), "Un-ignore");
					}
					else popup.AddItem(Localization.Get("Ignore"), "Ignore");

					// Mirrors the checks in Invite so the option only appears when inviting can
					// succeed.
					if (GameZone.regionType != GameZone.RegionType.World && !MyPlayer.isObserver)
					{
						popup.AddItem(Localization.Get("Invite"), "Invite");
					}

					// Set replaces earlier handlers, so the reused popup acts only on the name
					// clicked last.
					EventDelegate.Set(popup.onChange, delegate()
					{
						string opt = UIPopupList.current.data as string;
						if (opt == "PM") PM(url);
						else if (opt == "Invite") Invite(url);
						else if (opt == "Ignore") Ignore(url);
						else if (opt == "Un-ignore") Unignore(url);
						UICamera.selectedObject = null;
					});
					popup.Show();
				}
			}
		}
	}

	/// <summary>
	/// PM the specified player.
	/// </summary>

	static public void PM (string name, string extra = "")
	{
		if (instance != null)
		{
			instance.mSkipPrefix = true;
			instance.input.isSelected = true;
			instance.input.value = "/pm " + name + ": " + extra;
		}
	}

	/// <summary>
	/// Invite the specified player using their name.
	/// </summary>

	static public void Invite (string targetPlayerName)
	{
		if (GameZone.regionType != GameZone.RegionType.World)
		{
			Invite(targetPlayerName, TNManager.channelID, GameZone.challengeLevel, GameZone.regionType);
		}
		else UIChat.Add(Localization.Get("Invite Error"), Color.yellow);
	}

	/// <summary>
	/// Invite the specified player using their name.
	/// </summary>

	static public void Invite (string targetPlayerName, int channelID, int level, GameZone.RegionType type)
	{
		if (MyPlayer.isObserver)
		{
			UIChat.Add(Localization.Get("Not as observer"), Color.yellow);
		}
		else if (GamePlayer.CountNonObservers() < 15)
		{
			UIChat.Add(Localization.Format("Invited X", targetPlayerName), Color.yellow);
			string objective = Localization.Get(type == GameZone.RegionType.Questing ? "Questing / Trading" : type.ToString());
			string msg = Localization.Format("Invite Msg", TNManager.playerName, objective);
			// Builds the "j:" link that OnClickLabel parses back, e.g. "[url=j:12,3,2]".
			msg += " [url=j:" + channelID + "," + level + "," + (int)type + "][u]" + Localization.Format("Invite Msg2") + "[/u][/url]";
			GameChat.SendPM(targetPlayerName, msg);
		}
		else UIChat.Add(Localization.Get("Instance full"), Color.yellow);
	}

	/// <summary>
	/// Add the specified player to the ignored list.
	/// </summary>

	static public void Ignore (string s)
	{
		if (instance != null && !instance.mIgnore.Contains(s))
		{
			instance.mIgnore.Add(s);
			instance.OnAdd(Localization.Format("Ignore X", s), Color.yellow);
		}
	}

	/// <summary>
	/// Remove the specified player from the ignored list.
	/// </summary>

	static public void Unignore (string s)
	{
		if (instance != null && instance.mIgnore.Contains(s))
		{
			instance.mIgnore.Remove(s);
			instance.OnAdd(Localization.Format("Unignore X", s), Color.yellow);
		}
	}

	/// <summary>
	/// Is the specified player already ignored?
	/// </summary>

	static public bool IsIgnoring (string s)
	{
		if (instance == null) return false;
		return instance.mIgnore.Contains(s);
	}

	/// <summary>
	/// Start listening for key input.
	/// </summary>

	protected override void Update ()
	{
		base.Update();

		// The hotkeys are skipped while any text field has focus, or when the player has bound the
		// key to something else.
		if (!UICamera.inputHasFocus)
		{
			if (UICamera.GetKeyDown(KeyCode.Slash) && !MyPlayer.HasBoundKey(KeyCode.Slash))
			{
				if (input != null && !input.gameObject.activeInHierarchy)
				{
					ShowInput();
				}
				// Invoke with a tiny delay runs this on a later frame instead of inside the
				// current key handling.
				Invoke("AddSlashToChat", 0.001f);
			}
			else if (UICamera.GetKeyUp(KeyCode.R) && !MyPlayer.HasBoundKey(KeyCode.R))
			{
				if (input != null && !input.gameObject.activeInHierarchy)
				{
					ShowInput();
				}
				mSkipPrefix = true;
				input.isSelected = true;
				// R opens a reply to whoever sent the last private message.
				input.value = "/pm " + GameChat.lastPlayerPM + ": ";
			}
			else if (UICamera.GetKeyDown(KeyCode.Return) && input != null && !input.gameObject.activeInHierarchy)
			{
				ShowInput();
			}
		}
	}

	private void AddSlashToChat ()
	{
		mSkipPrefix = true;
		input.isSelected = true;
		input.value = "/";
	}

	private void OnNetworkPlayerJoin (TNet.Player p)
	{
		// The chat is revealed for every joiner, anonymous ones included. Only the notice is
		// suppressed for them.
		ShowInput();
		if (!p.dataNode.GetChild<bool>("anon"))
		{
			// A "join" entry in the ignore list hides both join and leave notices.
			if (mIgnore.Contains("join")) return;
			string str = p.dataNode.GetChild<bool>("observer") ? "Observer join" : "Player join";
			Add(Localization.Format(str, p.name), globalColor);
		}
	}

	private void OnNetworkPlayerLeave (TNet.Player p)
	{
		if (!p.dataNode.GetChild<bool>("anon"))
		{
			if (mIgnore.Contains("join")) return;
			string str = p.dataNode.GetChild<bool>("observer") ? "Observer leave" : "Player leave";
			Add(Localization.Format(str, p.name), globalColor);
		}
	}
}
