// The joined players' clients (`join NAME`): the game as it runs for another player, as far as this process can see it.
// In a zone its CreatePlayer makes its player object, whose GamePlayer sends its user's data; what its player types into
// its chat (`say NAME: TEXT`) goes out as its UIGameChat and GameChat send it. All of it reaches this process through the
// server stand-in, from that player.
using System;
using System.Collections.Generic;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using TNet;
using UnityEngine;

static public partial class Host
{
	/// <summary>
	/// What a joined player's client knows of the zone it entered (this player's, when it joined): the region's id,
	/// challenge level and type, and the faction it flies there (this player's, whom it joined).
	/// </summary>

	class Client
	{
		public int channel;
		public int level;
		public GameZone.RegionType type;
		public int faction;
	}

	static Dictionary<int, Client> mClients = new Dictionary<int, Client>();

	/// <summary>
	/// Play the joined players' clients: what they do on joining, and the `say` line.
	/// </summary>

	static void RegisterPlayers ()
	{
		mClients.Clear();
		TNServerInstance.onJoin = OnJoin;
		Engine.commands["say"] = Say;
	}

	/// <summary>
	/// A joined player entered this player's channel, its data holding its faction in this world. In a zone its client
	/// makes its player object (CreatePlayer) and sends its user's data from it (GamePlayer.SyncSteamData): a guest's, as
	/// there's no Steam there either, with its own machine's id.
	/// </summary>

	static void OnJoin (Player p, string level)
	{
		Client c = new Client();
		c.channel = TNManager.channelID;
		c.level = GameZone.challengeLevel;
		c.type = GameZone.regionType;
		c.faction = MyPlayer.activeFaction;
		mClients[p.id] = c;
		p.dataNode.GetChild("Worlds", true).GetChild(GameWorld.seed.ToString(), true).SetChild("faction", c.faction);
		if (level != "3. Procedural") return;

		uint uid = TNServerInstance.Create(p, "Prefabs/Player");
		byte[] device = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(p.name));
		TNServerInstance.Send(p, uid, "SetUserData", Target.OthersSaved, BitConverter.ToString(device).Replace("-", "").ToLowerInvariant(),
			"Guest", IPAddress.Loopback.ToString());
	}

	/// <summary>
	/// `say NAME: TEXT`: the joined player types TEXT into its chat, which sends it to the chat's object (the same in every
	/// copy of the scene) as the game's chat does: a local message, or `/g TEXT` global, `/t TEXT` team, `/gt TEXT` global
	/// team, `/pm TO: TEXT` private, `/invite TO` an invite to its region (refused in a world zone, as the game does).
	/// </summary>

	static void Say (string rest)
	{
		int colon = rest.IndexOf(':');
		Player p = (colon > 0) ? TNServerInstance.FindJoined(rest.Substring(0, colon)) : null;

		if (p == null)
		{
			Engine.output.WriteLine("say: no joined player named in '" + rest + "'");
			return;
		}

		Client c;
		if (!mClients.TryGetValue(p.id, out c)) c = new Client();
		uint chat = (UIGameChat.instance != null) ? UIGameChat.instance.GetComponent<TNObject>().uid : 0;
		string text = NGUIText.StripSymbols(rest.Substring(colon + 1).Trim());
		string[] parts = text.Split(new char[] { ' ' }, 2);
		string cmd = (text.StartsWith("/") && parts.Length == 2) ? parts[0] : "";
		string str = (cmd.Length > 0) ? parts[1].Trim() : text;

		if (cmd == "/g") TNServerInstance.Send(p, chat, "OnChat", Target.Broadcast, 2, p.name, p.id, c.faction, str);
		else if (cmd == "/t") TNServerInstance.Send(p, chat, "OnChat", Target.All, 1, p.name, p.id, c.faction, str);
		else if (cmd == "/gt") TNServerInstance.Send(p, chat, "OnChat", Target.Broadcast, 3, p.name, p.id, c.faction, str);
		else if (cmd == "/pm" && str.Contains(":"))
		{
			int at = str.IndexOf(':');
			TNServerInstance.Send(p, chat, "OnChat", str.Substring(0, at), 4, p.name, p.id, c.faction, str.Substring(at + 1).Trim());
		}
		else if (cmd == "/invite" && c.type != GameZone.RegionType.World)
		{
			string objective = Localization.Get(c.type == GameZone.RegionType.Questing ? "Questing / Trading" : c.type.ToString());
			string msg = Localization.Format("Invite Msg", p.name, objective) + " [url=j:" + c.channel + "," + c.level + "," +
				(int)c.type + "][u]" + Localization.Format("Invite Msg2") + "[/u][/url]";
			TNServerInstance.Send(p, chat, "OnChat", str, 4, p.name, p.id, c.faction, msg);
		}
		else if (cmd == "/invite") Engine.output.WriteLine(p.name + "'s chat: " + Localization.Get("Invite Error"));
		else if (text.StartsWith("/")) Engine.output.WriteLine("say: " + p.name + "'s chat sends no '" + text + "'");
		else TNServerInstance.Send(p, chat, "OnChat", Target.All, 0, p.name, p.id, c.faction, text);
	}
}
