// Plain stand-in of the TNet game server (TNServerInstance): it runs in this process and never opens a socket.
// Written from the game's calls: channels with their data, created objects and saved calls, players (with the remote ones
// that an input script's `join NAME` adds; what they are sent is printed, and what their clients create and send, which
// the start plays, reaches the others), admins, kicks, bans and server-side files.
// The example can also start it as another program's server on this machine (StartOther): then this game hosts nothing.
using System;
using System.IO;
using TNet;
using UnityEngine;

/// <summary>
/// The game server, in this process. TNManager.Connect reaches it while it runs, on its port of this machine.
/// </summary>

static public class TNServerInstance
{
	/// <summary>
	/// A call kept by a channel (Target.AllSaved / OthersSaved) and replayed to whoever joins the channel.
	/// </summary>

	internal class SavedCall
	{
		public uint uid;
		public byte id;
		public string name;
		public object[] args;
	}

	/// <summary>
	/// An object created in a channel by TNManager.Create; persistent ones are created again for whoever joins.
	/// </summary>

	internal class CreatedObject
	{
		public uint uid;
		public int rccID;
		public string path;
		public object[] args;
		public int owner;
		public bool persistent;
	}

	/// <summary>
	/// A channel: its level, its players, its data string, and what it keeps for players that join it.
	/// </summary>

	internal class Channel
	{
		public int id;
		public string level;
		public bool persistent;
		public int playerLimit = 65535;
		public string password;
		public string data;
		public int host;
		public uint nextUID = 0x1000000;
		public TNet.List<Player> players = new TNet.List<Player>();
		public TNet.List<SavedCall> calls = new TNet.List<SavedCall>();
		public TNet.List<CreatedObject> created = new TNet.List<CreatedObject>();

		/// <summary>
		/// Keep a saved call, replacing an earlier one to the same object and function.
		/// </summary>

		public void Save (uint uid, byte rfcID, string rfcName, object[] args)
		{
			object[] copy = new object[args.Length];
			for (int i = 0; i < args.Length; ++i) copy[i] = Serialization.Copy(args[i]);

			for (int i = 0; i < calls.size; ++i)
			{
				SavedCall c = calls.buffer[i];

				if (c.uid == uid && c.id == rfcID && c.name == rfcName)
				{
					calls.RemoveAt(i);
					break;
				}
			}

			SavedCall sc = new SavedCall();
			sc.uid = uid;
			sc.id = rfcID;
			sc.name = rfcName;
			sc.args = copy;
			calls.Add(sc);
		}

		/// <summary>
		/// Forget an object: its creation and its saved calls.
		/// </summary>

		public void Forget (uint uid)
		{
			for (int i = calls.size; i > 0; ) if (calls.buffer[--i].uid == uid) calls.RemoveAt(i);
			for (int i = created.size; i > 0; ) if (created.buffer[--i].uid == uid) created.RemoveAt(i);
		}
	}

	static bool mActive = false;
	static bool mHosted = false;
	static int mPort = 0;
	static int mNextPlayerID = 1;
	static TNet.List<Player> mPlayers = new TNet.List<Player>();
	static TNet.List<Channel> mChannels = new TNet.List<Channel>();
	static TNet.List<string> mAdmins = new TNet.List<string>();
	static TNet.List<string> mBans = new TNet.List<string>();
	static TNet.List<int> mAdminPlayers = new TNet.List<int>();

	const string mAdminFile = "ServerConfig/admin.txt";
	const string mBanFile = "ServerConfig/ban.txt";
	const string mLogFile = "ServerLog.txt";

	/// <summary>
	/// Whether this game's own server runs (false while the server is another program's).
	/// </summary>

	static public bool isActive { get { TNManager.CheckReset(); return mActive && mHosted; } }

	/// <summary>
	/// The port it listens on (0 when stopped).
	/// </summary>

	static public int port { get { return isActive ? mPort : 0; } }

	/// <summary>
	/// Number of players connected, this process's own player included.
	/// </summary>

	static public int playerCount { get { return isActive ? mPlayers.size : 0; } }

	/// <summary>
	/// The ban list (names, ids or keys).
	/// </summary>

	static public TNet.List<string> bans { get { return mBans; } }

	/// <summary>
	/// The admin keys.
	/// </summary>

	static public TNet.List<string> admins { get { return mAdmins; } }

	/// <summary>
	/// Every connected player.
	/// </summary>

	static internal TNet.List<Player> allPlayers { get { return mPlayers; } }

	#region Start and stop

	/// <summary>
	/// Start the server on this port of this machine. Returns false if the port isn't valid.
	/// </summary>

	static public bool Start (int tcpPort) { return Start(tcpPort, 0, null); }

	/// <summary>
	/// Start the server; 'openToOthers' (listing it for other players) changes nothing here.
	/// </summary>

	static public bool Start (int tcpPort, bool openToOthers) { return Start(tcpPort, 0, null); }

	/// <summary>
	/// Start the server (the UDP port is not used: everything stays in this process).
	/// </summary>

	static public bool Start (int tcpPort, int udpPort) { return Start(tcpPort, udpPort, null); }

	/// <summary>
	/// Start the server (the UDP port and the save file name are not used). Not while another program's runs here.
	/// </summary>

	static public bool Start (int tcpPort, int udpPort, string fileName)
	{
		TNManager.CheckReset();
		// A port in range always starts the server here, because no socket is bound; TNet's own
		// server fails when it cannot open its listening socket on that port.
		if (tcpPort <= 0 || tcpPort > 65535 || (mActive && !mHosted)) return false;
		if (mActive) Stop();

		mActive = true;
		mHosted = true;
		mPort = tcpPort;
		mNextPlayerID = 1;
		mPlayers.Clear();
		mChannels.Clear();
		mAdminPlayers.Clear();
		mAdmins.Clear();
		mBans.Clear();
		Tools.LoadList(mAdminFile, mAdmins);
		Tools.LoadList(mBanFile, mBans);
		TNManager.EnsureInstance();
		RegisterCommands();
		Log("started on port " + tcpPort);
		return true;
	}

	/// <summary>
	/// Start the server as another program's on this machine (a friend's game or a dedicated server): clients of this
	/// game connect to it, and this game's own server stays inactive. Stop leaves it running.
	/// </summary>

	static public bool StartOther (int tcpPort)
	{
		if (!Start(tcpPort)) return false;
		mHosted = false;
		return true;
	}

	/// <summary>
	/// Stop this game's own server: every player is disconnected and the channels are forgotten.
	/// </summary>

	static public void Stop ()
	{
		TNManager.CheckReset();
		if (!mActive || !mHosted) return;
		Log("stopped");

		for (int i = 0; i < mPlayers.size; ++i)
			if (mPlayers.buffer[i].isRemote) Print(mPlayers.buffer[i], "disconnected (the server stopped)");

		mActive = false;
		TNManager.OnServerStopped();
		mPlayers.Clear();
		mChannels.Clear();
		mAdminPlayers.Clear();
		mPort = 0;
	}

	/// <summary>
	/// Forget everything (the engine was reset).
	/// </summary>

	static internal void ResetState ()
	{
		mActive = false;
		mHosted = false;
		mPort = 0;
		mPlayers.Clear();
		mChannels.Clear();
		mAdminPlayers.Clear();
		mAdmins.Clear();
		mBans.Clear();
	}

	/// <summary>
	/// Add the `join NAME` verb to the input script.
	/// </summary>

	static internal void RegisterCommands ()
	{
		if (Engine.commands != null) Engine.commands["join"] = OnJoinCommand;
	}

	#endregion
	#region Players

	static internal void Print (Player to, string text) { Engine.Print("to " + to.name + ": " + text); }

	/// <summary>
	/// A connected player by id, or null.
	/// </summary>

	static internal Player GetPlayer (int id)
	{
		for (int i = 0; i < mPlayers.size; ++i) if (mPlayers.buffer[i].id == id) return mPlayers.buffer[i];
		return null;
	}

	static Player FindPlayer (string name)
	{
		for (int i = 0; i < mPlayers.size; ++i)
			if (string.Equals(mPlayers.buffer[i].name, name, StringComparison.OrdinalIgnoreCase)) return mPlayers.buffer[i];
		return null;
	}

	static bool IsBanned (string key)
	{
		for (int i = 0; i < mBans.size; ++i) if (string.Equals(mBans.buffer[i], key, StringComparison.OrdinalIgnoreCase)) return true;
		return false;
	}

	/// <summary>
	/// A client of this process connects: null if accepted (the player gets its id), else why it was refused.
	/// </summary>

	static internal string Connect (Player p, string host, int port)
	{
		if (!mActive || port != mPort || !IsThisMachine(host)) return "Unable to connect to " + host + ":" + port + ": connection refused";
		if (IsBanned(p.name)) return "You have been banned from this server";
		p.id = mNextPlayerID++;
		mPlayers.Add(p);
		Log(p.name + " (" + p.id + ") connected");
		return null;
	}

	/// <summary>
	/// Whether the host name names this machine.
	/// </summary>

	static internal bool IsThisMachine (string host)
	{
		if (string.IsNullOrEmpty(host)) return false;
		host = host.Trim().Trim('[', ']');
		if (host == "127.0.0.1" || host == "::1" || string.Equals(host, "localhost", StringComparison.OrdinalIgnoreCase)) return true;
		if (host.StartsWith("127.")) return true;
		try { if (string.Equals(host, Environment.MachineName, StringComparison.OrdinalIgnoreCase)) return true; }
		catch (Exception) { }
		return false;
	}

	/// <summary>
	/// A player leaves the server.
	/// </summary>

	static internal void Disconnect (Player p)
	{
		if (p == null || !mPlayers.Contains(p)) return;
		LeaveChannel(p);
		mPlayers.Remove(p);
		mAdminPlayers.Remove(p.id);
		Log(p.name + " (" + p.id + ") disconnected");
	}

	/// <summary>
	/// The `join NAME` verb: another player connects and joins this process's channel. It gets what the channel keeps
	/// (summed up in one printed line), and OnNetworkPlayerJoin is sent to the objects here.
	/// </summary>

	static void OnJoinCommand (string rest)
	{
		string name = (rest ?? string.Empty).Trim();

		if (name.Length == 0) { Engine.Print("join: a player name is needed"); return; }
		if (!mActive) { Engine.Print("join " + name + ": connection refused (no server is running)"); return; }
		if (IsBanned(name)) { Engine.Print("to " + name + ": you are banned from this server"); return; }

		Player p = new Player(mNextPlayerID++, name);
		p.isRemote = true;
		mPlayers.Add(p);
		Log(name + " (" + p.id + ") connected");

		Channel ch = TNManager.isConnected ? GetChannel(TNManager.channelID) : null;

		if (ch == null)
		{
			Print(p, "connected as player " + p.id);
			return;
		}

		ch.players.Add(p);
		Print(p, "joined channel " + ch.id + " as player " + p.id + " (" + ch.created.size + " created objects, " + ch.calls.size + " saved calls)");
		TNManager.OnRemotePlayerJoined(p);
		if (onJoin != null) onJoin(p, ch.level);
	}

	static void Kick (Player p, string reason)
	{
		if (p == null) return;
		Log("Kicked " + p.name + " (" + p.id + "): " + reason);

		if (p.isRemote)
		{
			Print(p, "disconnected (" + reason + ")");
			Channel ch = ChannelOf(p);
			Disconnect(p);
			if (ch != null && TNManager.isConnected && ch.id == TNManager.channelID) TNManager.OnRemotePlayerLeft(p);
		}
		else TNManager.OnKicked(reason);
	}

	#endregion
	#region Admin

	/// <summary>
	/// A player asks for admin rights with a key: granted if the key is on the admin list, and always to this process's
	/// own player when the server runs in its process.
	/// </summary>

	static internal bool SetAdmin (Player p, string key)
	{
		if (!mActive || p == null) return false;
		bool ok = (!p.isRemote && mHosted) || (!string.IsNullOrEmpty(key) && mAdmins.Contains(key));
		if (ok && !mAdminPlayers.Contains(p.id)) mAdminPlayers.Add(p.id);
		return ok;
	}

	static internal bool IsAdmin (Player p) { return p != null && mAdminPlayers.Contains(p.id); }

	/// <summary>
	/// A request sent with TNManager.BeginSend/EndSend.
	/// </summary>

	static internal void HandlePacket (Player from, Packet packet, byte[] data)
	{
		if (!mActive) return;
		BinaryReader reader = new BinaryReader(new MemoryStream(data));

		try
		{
			switch (packet)
			{
				case Packet.RequestSetChannelData:
				{
					Channel ch = ChannelOf(from);
					if (ch != null) ch.data = reader.ReadString();
					break;
				}
				case Packet.RequestKick:
				{
					if (!IsAdmin(from)) { Log(from.name + " is not an admin: kick refused"); break; }
					int id = reader.ReadInt32();
					Player p = (id != 0) ? GetPlayer(id) : FindPlayer(reader.ReadString());
					if (p != null) Kick(p, "kicked by " + from.name);
					break;
				}
				case Packet.RequestBan:
				{
					if (data.Length == 4)
					{
						// A player id: ban that player's name and kick it
						if (!IsAdmin(from)) { Log(from.name + " is not an admin: ban refused"); break; }
						Player p = GetPlayer(reader.ReadInt32());
						if (p != null) { AddBan(p.name); Kick(p, "banned by " + from.name); }
					}
					else if (data.Length > 4 && BitConverter.ToInt32(data, 0) == 0 && ReadsAsString(data, 4))
					{
						// A keyword (name, id or key)
						if (!IsAdmin(from)) { Log(from.name + " is not an admin: ban refused"); break; }
						reader.ReadInt32();
						string key = reader.ReadString();
						AddBan(key);
						Player p = FindPlayer(key);
						if (p != null) Kick(p, "banned by " + from.name);
					}
					else
					{
						// A player bans itself (its own key): it goes
						string key = reader.ReadString();
						AddBan(key);
						if (!IsAdmin(from)) Kick(from, "banned");
					}
					break;
				}
				case Packet.RequestUnban:
				{
					if (!IsAdmin(from)) { Log(from.name + " is not an admin: unban refused"); break; }
					string key = reader.ReadString();

					for (int i = mBans.size; i > 0; )
						if (string.Equals(mBans.buffer[--i], key, StringComparison.OrdinalIgnoreCase)) mBans.RemoveAt(i);
					Tools.SaveList(mBanFile, mBans);
					Log("Unbanned " + key);
					break;
				}
				case Packet.RequestCreateAdmin:
				{
					if (!IsAdmin(from)) { Log(from.name + " is not an admin: admin refused"); break; }
					string key = reader.ReadString();

					if (!mAdmins.Contains(key))
					{
						mAdmins.Add(key);
						Tools.SaveList(mAdminFile, mAdmins);
					}
					Log("Added admin " + key);
					break;
				}
				case Packet.RequestLogPlayers:
				{
					if (!IsAdmin(from)) break;

					for (int i = 0; i < mPlayers.size; ++i)
					{
						Player p = mPlayers.buffer[i];
						Channel ch = ChannelOf(p);
						Log("Player " + p.id + ": " + p.name + (ch != null ? " in channel " + ch.id : ""));
					}
					break;
				}
			}
		}
		catch (EndOfStreamException) { Log("Malformed " + packet + " from " + from.name); }
	}

	static bool ReadsAsString (byte[] data, int offset)
	{
		try
		{
			BinaryReader r = new BinaryReader(new MemoryStream(data, offset, data.Length - offset));
			r.ReadString();
			return r.BaseStream.Position == r.BaseStream.Length;
		}
		catch (Exception) { return false; }
	}

	static void AddBan (string key)
	{
		if (string.IsNullOrEmpty(key) || IsBanned(key)) return;
		mBans.Add(key);
		Tools.SaveList(mBanFile, mBans);
		Log("Banned " + key);
	}

	#endregion
	#region Channels

	/// <summary>
	/// The channel with this id, or null.
	/// </summary>

	static internal Channel GetChannel (int id)
	{
		for (int i = 0; i < mChannels.size; ++i) if (mChannels.buffer[i].id == id) return mChannels.buffer[i];
		return null;
	}

	/// <summary>
	/// The channel the player is in, or null.
	/// </summary>

	static internal Channel ChannelOf (Player p)
	{
		for (int i = 0; i < mChannels.size; ++i) if (mChannels.buffer[i].players.Contains(p)) return mChannels.buffer[i];
		return null;
	}

	/// <summary>
	/// The player joins a channel (created if needed). Null with the reason if it may not.
	/// </summary>

	static internal Channel JoinChannel (Player p, int id, string level, bool persistent, int playerLimit, string password, out string error)
	{
		error = null;
		Channel ch = GetChannel(id);

		if (ch == null)
		{
			ch = new Channel();
			ch.id = id;
			ch.level = level;
			ch.persistent = persistent;
			ch.playerLimit = playerLimit;
			ch.password = password;
			ch.host = p.id;
			mChannels.Add(ch);
		}
		else
		{
			if (!string.IsNullOrEmpty(ch.password) && ch.password != password) { error = "Wrong password"; return null; }
			if (ch.players.size >= ch.playerLimit) { error = "The channel is full"; return null; }
			if (!string.IsNullOrEmpty(level)) ch.level = level;
		}

		// The `join` players only listen: a player of this process hosts when it can
		ch.players.Add(p);
		Player host = GetPlayerIn(ch, ch.host);
		if (host == null || (host.isRemote && !p.isRemote)) ch.host = p.id;

		for (int i = 0; i < ch.players.size; ++i)
			if (ch.players.buffer[i].isRemote) Print(ch.players.buffer[i], p.name + " joined the channel");
		return ch;
	}

	static Player GetPlayerIn (Channel ch, int id)
	{
		for (int i = 0; i < ch.players.size; ++i) if (ch.players.buffer[i].id == id) return ch.players.buffer[i];
		return null;
	}

	/// <summary>
	/// The player leaves its channel: its objects that weren't persistent go, and so does the channel if it is empty and not persistent.
	/// </summary>

	static internal void LeaveChannel (Player p)
	{
		Channel ch = ChannelOf(p);
		if (ch == null) return;
		ch.players.Remove(p);

		for (int i = ch.created.size; i > 0; )
		{
			CreatedObject co = ch.created.buffer[--i];
			if (!co.persistent && co.owner == p.id) ch.Forget(co.uid);
		}

		for (int i = 0; i < ch.players.size; ++i)
			if (ch.players.buffer[i].isRemote) Print(ch.players.buffer[i], p.name + " left the channel");

		if (ch.host == p.id)
		{
			ch.host = 0;
			for (int i = 0; i < ch.players.size && ch.host == 0; ++i) if (!ch.players.buffer[i].isRemote) ch.host = ch.players.buffer[i].id;
		}
		if (ch.players.size == 0 && !ch.persistent) mChannels.Remove(ch);
	}

	/// <summary>
	/// Delete a channel: its players leave it (and are disconnected if asked), then it is forgotten.
	/// </summary>

	static internal void DeleteChannel (int id, bool disconnect)
	{
		Channel ch = GetChannel(id);
		if (ch == null) return;
		Log("Channel " + id + " deleted");
		ch.persistent = false;

		for (int i = ch.players.size; i > 0; )
		{
			Player p = ch.players.buffer[--i];

			if (p.isRemote)
			{
				if (disconnect) Kick(p, "the channel was deleted");
				else { LeaveChannel(p); Print(p, "left channel " + id + " (deleted)"); }
			}
			else if (disconnect) TNManager.OnKicked("The channel was deleted");
		}

		if (ch.players.size == 0) mChannels.Remove(ch);
	}

	#endregion
	#region What the joined players send

	/// <summary>
	/// Called when a `join` player enters a channel, with the channel's level: the start plays there what that player's own
	/// client does by itself, through Create and Send.
	/// </summary>

	static public Action<Player, string> onJoin;

	/// <summary>
	/// A `join` player by name, or null.
	/// </summary>

	static public Player FindJoined (string name)
	{
		Player p = FindPlayer((name ?? string.Empty).Trim());
		return (p != null && p.isRemote) ? p : null;
	}

	/// <summary>
	/// A joined player's client creates the prefab at this path in its channel, owned by it (it goes when that player leaves):
	/// the other remote players are told, and this process's player, if in that channel, gets it at the next frame.
	/// Returns the object's id (0 if the player is in no channel).
	/// </summary>

	static public uint Create (Player owner, string path, params object[] args)
	{
		Channel ch = mActive ? ChannelOf(owner) : null;
		if (ch == null) return 0;

		CreatedObject co = new CreatedObject();
		co.uid = ch.nextUID++;
		co.path = path;
		co.args = args ?? new object[0];
		co.owner = owner.id;
		ch.created.Add(co);

		for (int i = 0; i < ch.players.size; ++i)
		{
			Player p = ch.players.buffer[i];
			if (!p.isRemote) TNManager.OnRemoteCreate(co, ch.id);
			else if (p != owner) Print(p, "create " + path + " #" + co.uid + " of " + owner.name);
		}
		return co.uid;
	}

	/// <summary>
	/// A joined player's client sends an RFC to the object with this id: to the players of its channel (All, Others, their
	/// saved forms, which the channel keeps, or its Host) or to every player (Broadcast). This process's player runs it at
	/// the next frame; what reaches the other remote players is printed.
	/// </summary>

	static public void Send (Player from, uint uid, string rfcName, Target target, params object[] args)
	{
		if (!mActive || from == null) return;
		if (args == null) args = new object[0];
		Channel ch = ChannelOf(from);

		if (target == Target.Broadcast)
		{
			for (int i = 0; i < mPlayers.size; ++i) Deliver(from, mPlayers.buffer[i], uid, rfcName, args);
		}
		else if (ch != null)
		{
			if (target == Target.AllSaved || target == Target.OthersSaved) ch.Save(uid, 0, rfcName, args);
			if (target == Target.Host) Deliver(from, GetPlayerIn(ch, ch.host), uid, rfcName, args);
			else for (int i = 0; i < ch.players.size; ++i) Deliver(from, ch.players.buffer[i], uid, rfcName, args);
		}
	}

	/// <summary>
	/// A joined player's client sends an RFC to the object with this id on the player of that name, anywhere on the server.
	/// </summary>

	static public void Send (Player from, uint uid, string rfcName, string playerName, params object[] args)
	{
		if (mActive && from != null) Deliver(from, FindPlayer((playerName ?? string.Empty).Trim()), uid, rfcName, args ?? new object[0]);
	}

	static void Deliver (Player from, Player to, uint uid, string rfcName, object[] args)
	{
		if (to == null || to == from) return;
		if (to.isRemote) Print(to, TNManager.CallText(0, rfcName, args));
		else TNManager.OnRemoteCall(from, uid, rfcName, args);
	}

	#endregion
	#region Files and log

	static string SafePath (string filename)
	{
		if (string.IsNullOrEmpty(filename) || filename.Contains("..")) return null;
		return Tools.GetDocumentsPath(filename.TrimStart('/', '\\'));
	}

	/// <summary>
	/// Save a file under the server's data folder.
	/// </summary>

	static internal void SaveFile (string filename, byte[] data)
	{
		string path = SafePath(filename);
		if (path != null) Tools.WriteFile(path, data);
	}

	/// <summary>
	/// Read a file under the server's data folder (null if missing).
	/// </summary>

	static internal byte[] LoadFile (string filename)
	{
		string path = SafePath(filename);
		if (path == null || !File.Exists(path)) return null;
		try { return File.ReadAllBytes(path); }
		catch (Exception) { return null; }
	}

	/// <summary>
	/// Delete a file under the server's data folder.
	/// </summary>

	static internal void DeleteFile (string filename)
	{
		string path = SafePath(filename);
		if (path != null && File.Exists(path)) File.Delete(path);
	}

	/// <summary>
	/// The server's log: each line is printed as "server: TEXT" and appended to ServerLog.txt in the data folder.
	/// </summary>

	static internal void Log (string text)
	{
		Engine.Print("server: " + text);
		Tools.AppendText(mLogFile, text);
	}

	#endregion
}
