// Stand-in for TNet's TNManager (TNet can't be had here): a small working replacement written from the game's calls.
// The client side: connection to the in-process server (TNServerInstance), channels, object creation, RFC delivery,
// player data. What the server answers arrives at the next frame, in order, while TNManager.isActive is set, as it would
// over a connection; calls to Target.All run here at once; what goes to the `join` players is printed, and what they
// create and send arrives as the server's answers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using TNet;
using UnityEngine;

/// <summary>
/// The network manager: static calls, with a hidden object that delivers the server's answers each frame.
/// </summary>

public class TNManager : MonoBehaviour
{
	/// <summary>
	/// Player data sync notification.
	/// </summary>

	public delegate void OnPlayerSync (Player p);

	/// <summary>
	/// A file read from the server (data is null if there was none).
	/// </summary>

	public delegate void LoadFileCallback (string filename, byte[] data);

	/// <summary>
	/// Invoked when a player's data has been synchronized (this player's too).
	/// </summary>

	static public OnPlayerSync onPlayerSync;

	/// <summary>
	/// Whether the server's answers are delivered (the game turns it off while it builds a level).
	/// </summary>

	static public bool isActive = true;

	/// <summary>
	/// The scene being loaded by JoinChannel, or null.
	/// </summary>

	static public AsyncOperation loadLevelOperation;

	/// <summary>
	/// Milliseconds at simulated time 0: serverTime is this plus the simulated clock, so runs repeat exactly.
	/// </summary>

	public const long serverTimeBase = 1400000000000L;

	static TNManager mInst;
	static bool mHadInstance = false;

	static bool mConnected = false;
	static bool mTrying = false;
	static bool mJoining = false;
	static bool mAdmin = false;
	static int mSource = 0;
	static int mChannelID = 0;
	static int mTimeout = 10;
	static int mObjectOwner = -1;
	static int mCreating = 0;
	static uint mNextStaticID = 1;
	static uint mNextOfflineID = 0x40000000;
	static Player mPlayer = new Player(1, "Guest");
	static TNet.List<Player> mPlayers = new TNet.List<Player>();
	static TNet.List<Func<bool>> mIncoming = new TNet.List<Func<bool>>();
	static TNet.List<Action> mEvents = new TNet.List<Action>();
	static Packet mPacket;
	static MemoryStream mPacketStream;
	static BinaryWriter mPacketWriter;
	static Dictionary<int, MethodInfo> mRCCs = new Dictionary<int, MethodInfo>();
	static bool mScannedRCCs = false;
	static Dictionary<string, MethodInfo> mMessages = new Dictionary<string, MethodInfo>();

	#region State

	/// <summary>
	/// Whether this process is connected to the server.
	/// </summary>

	static public bool isConnected { get { CheckReset(); return mConnected; } }

	/// <summary>
	/// Whether a connection is being made.
	/// </summary>

	static public bool isTryingToConnect { get { CheckReset(); return mTrying; } }

	/// <summary>
	/// Whether a channel is being joined (its level loading, its objects arriving).
	/// </summary>

	static public bool isJoiningChannel { get { CheckReset(); return mJoining; } }

	/// <summary>
	/// Whether this player is the host of its channel (always when not connected).
	/// </summary>

	static public bool isHosting { get { CheckReset(); return !mConnected || hostID == mPlayer.id; } }

	/// <summary>
	/// Whether the server granted this player admin rights (SetAdmin).
	/// </summary>

	static public bool isAdmin { get { CheckReset(); return mConnected && mAdmin; } }

	/// <summary>
	/// Whether the server granted the player with this id admin rights (this player's are isAdmin).
	/// </summary>

	static public bool IsAdmin (int playerID)
	{
		CheckReset();
		if (playerID == mPlayer.id) return isAdmin;
		return mConnected && TNServerInstance.IsAdmin(TNServerInstance.GetPlayer(playerID));
	}

	/// <summary>
	/// Id of the player who sent the RFC that is running now: this player's for its own calls, a joined player's for
	/// theirs, 0 for a call that the channel kept (or when none runs).
	/// </summary>

	static public int packetSourceID { get { return mSource; } }

	/// <summary>
	/// Id of the channel this player is in (0 if none).
	/// </summary>

	static public int channelID { get { CheckReset(); return mConnected ? mChannelID : 0; } }

	/// <summary>
	/// Id of the channel's host.
	/// </summary>

	static public int hostID
	{
		get
		{
			if (!mConnected) return mPlayer.id;
			TNServerInstance.Channel ch = TNServerInstance.GetChannel(mChannelID);
			return (ch != null && ch.players.Contains(mPlayer)) ? ch.host : mPlayer.id;
		}
	}

	/// <summary>
	/// This player.
	/// </summary>

	static public Player player { get { CheckReset(); return mPlayer; } }

	/// <summary>
	/// This player's id.
	/// </summary>

	static public int playerID { get { CheckReset(); return mPlayer.id; } }

	/// <summary>
	/// This player's name.
	/// </summary>

	static public string playerName
	{
		get { CheckReset(); return mPlayer.name; }
		// Unlike TNet, which sends a new name to the server so the other players learn of it, this
		// stub only renames this player here and, when connected, writes a log line.
		set
		{
			CheckReset();
			if (mPlayer.name == value) return;
			string before = mPlayer.name;
			mPlayer.name = value;
			if (mConnected) TNServerInstance.Log(before + " is now called " + value);
		}
	}

	/// <summary>
	/// The other players in this player's channel.
	/// </summary>

	static public TNet.List<Player> players { get { RefreshPlayers(); return mPlayers; } }

	/// <summary>
	/// This player's shared data (null until set).
	/// </summary>

	static public DataNode playerData
	{
		get { CheckReset(); return mPlayer.data as DataNode; }
		set { CheckReset(); mPlayer.data = value; }
	}

	/// <summary>
	/// This player's shared data, created if there is none.
	/// </summary>

	static public DataNode playerDataNode { get { CheckReset(); return mPlayer.dataNode; } set { CheckReset(); mPlayer.data = value; } }

	/// <summary>
	/// Milliseconds on the server's clock: the simulated clock unaffected by Time.timeScale (Time.realtimeSinceStartup), from serverTimeBase.
	/// </summary>

	static public long serverTime { get { return serverTimeBase + (long)Math.Round(Time.realtimeSinceStartup * 1000.0); } }

	/// <summary>
	/// Round-trip time to the server in milliseconds (it is in this process).
	/// </summary>

	static public int ping { get { return 0; } }

	/// <summary>
	/// Owner of the object being created (valid while its scripts wake); this player otherwise.
	/// </summary>

	static public int objectOwnerID { get { return (mObjectOwner != -1) ? mObjectOwner : mPlayer.id; } }

	/// <summary>
	/// Seconds of silence before the server would drop the connection (kept; nothing times out here).
	/// </summary>

	static public int timeout { get { return mTimeout; } }

	/// <summary>
	/// A player by id: this one, one in the channel, or one on the server. Null if unknown.
	/// </summary>

	static public Player GetPlayer (int id)
	{
		if (id == mPlayer.id) return mPlayer;
		RefreshPlayers();
		for (int i = 0; i < mPlayers.size; ++i) if (mPlayers.buffer[i].id == id) return mPlayers.buffer[i];
		return mConnected ? TNServerInstance.GetPlayer(id) : null;
	}

	/// <summary>
	/// A player by name (this one included), or null.
	/// </summary>

	static public Player GetPlayer (string name)
	{
		if (mPlayer.name == name) return mPlayer;
		RefreshPlayers();
		for (int i = 0; i < mPlayers.size; ++i) if (mPlayers.buffer[i].name == name) return mPlayers.buffer[i];
		return null;
	}

	/// <summary>
	/// A player by name anywhere on the server (this one included), or null.
	/// </summary>

	static internal Player FindPlayer (string name)
	{
		if (string.IsNullOrEmpty(name)) return null;
		name = name.Trim();
		if (string.Equals(mPlayer.name, name, StringComparison.OrdinalIgnoreCase)) return mPlayer;
		if (!mConnected) return null;
		TNet.List<Player> all = TNServerInstance.allPlayers;
		for (int i = 0; i < all.size; ++i) if (string.Equals(all.buffer[i].name, name, StringComparison.OrdinalIgnoreCase)) return all.buffer[i];
		return null;
	}

	static void RefreshPlayers ()
	{
		CheckReset();
		mPlayers.Clear();
		if (!mConnected) return;
		TNServerInstance.Channel ch = TNServerInstance.GetChannel(mChannelID);
		if (ch == null || !ch.players.Contains(mPlayer)) return;
		for (int i = 0; i < ch.players.size; ++i) if (ch.players.buffer[i] != mPlayer) mPlayers.Add(ch.players.buffer[i]);
	}

	#endregion
	#region The hidden object and the incoming queue

	/// <summary>
	/// If the engine was reset (the hidden object is gone), forget the connection and the server.
	/// </summary>

	static internal void CheckReset ()
	{
		if (mHadInstance && mInst == null)
		{
			mHadInstance = false;
			mInst = null;
			ResetState();
		}
	}

	static void ResetState ()
	{
		TNServerInstance.ResetState();
		mConnected = false;
		mTrying = false;
		mJoining = false;
		mAdmin = false;
		mChannelID = 0;
		mObjectOwner = -1;
		mCreating = 0;
		mNextStaticID = 1;
		mNextOfflineID = 0x40000000;
		mPlayer = new Player(1, "Guest");
		mPlayers.Clear();
		mIncoming.Clear();
		mEvents.Clear();
		onPlayerSync = null;
		isActive = true;
		loadLevelOperation = null;
	}

	/// <summary>
	/// Make sure the hidden object that delivers the server's answers exists.
	/// </summary>

	static internal void EnsureInstance ()
	{
		CheckReset();
		if (mInst != null) return;
		GameObject go = new GameObject("TNManager");
		DontDestroyOnLoad(go);
		mInst = go.AddComponent<TNManager>();
		mHadInstance = true;
		TNServerInstance.RegisterCommands();
	}

	void Awake ()
	{
		if (mInst == null) mInst = this;
	}

	static void Enqueue (Func<bool> item) { EnsureInstance(); mIncoming.Add(item); }
	static void Enqueue (Action item) { Enqueue(delegate () { item(); return true; }); }

	/// <summary>
	/// Deliver what the server answered, in order, while isActive is set (an answer may wait, e.g. for a level to load).
	/// </summary>

	void Update ()
	{
		if (mInst != this) return;

		while (mEvents.size > 0)
		{
			Action a = mEvents.buffer[0];
			mEvents.RemoveAt(0);
			try { a(); }
			catch (Exception ex) { Debug.LogException(ex); }
		}

		while (isActive && mIncoming.size > 0)
		{
			Func<bool> item = mIncoming.buffer[0];
			bool done = true;
			try { done = item(); }
			catch (Exception ex) { Debug.LogException(ex); }
			if (!done) break;
			if (mIncoming.size > 0 && mIncoming.buffer[0] == item) mIncoming.RemoveAt(0);
		}
	}

	/// <summary>
	/// Send a network message (OnNetworkConnect and the like) to every script of the active objects, with its arguments.
	/// </summary>

	static void Broadcast (string message, params object[] args)
	{
		MonoBehaviour[] all = FindObjectsOfType<MonoBehaviour>();

		for (int i = 0; i < all.Length; ++i)
		{
			MonoBehaviour mb = all[i];
			if (mb == null) continue;
			MethodInfo mi = FindMessage(mb.GetType(), message, args.Length);
			if (mi == null) continue;

			ParameterInfo[] ps = mi.GetParameters();
			object[] call = new object[ps.Length];
			for (int a = 0; a < ps.Length; ++a) call[a] = Serialization.ConvertValue(args[a], ps[a].ParameterType);

			try { mi.Invoke(mb, call); }
			catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex); }
		}
	}

	static MethodInfo FindMessage (Type type, string name, int argCount)
	{
		string key = type.FullName + ":" + name + ":" + argCount;
		MethodInfo mi;
		if (mMessages.TryGetValue(key, out mi)) return mi;

		for (Type t = type; t != null && mi == null && t != typeof(MonoBehaviour); t = t.BaseType)
		{
			MethodInfo[] methods = t.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);

			for (int i = 0; i < methods.Length; ++i)
			{
				if (methods[i].Name != name) continue;
				int count = methods[i].GetParameters().Length;
				if (count == argCount) { mi = methods[i]; break; }
				if (count == 0 && mi == null) mi = methods[i];
			}
		}
		mMessages[key] = mi;
		return mi;
	}

	#endregion
	#region Connection

	/// <summary>
	/// Connect to a server: "host" or "host:port" (port 5127 if none).
	/// </summary>

	static public void Connect (string address)
	{
		string host = (address ?? string.Empty).Trim();
		int port = 5127;
		int colon = host.LastIndexOf(':');

		if (colon > 0 && host.IndexOf(':') == colon)
		{
			int.TryParse(host.Substring(colon + 1), NumberStyles.Integer, CultureInfo.InvariantCulture, out port);
			host = host.Substring(0, colon);
		}
		else if (host.StartsWith("[") && host.Contains("]:"))
		{
			int end = host.IndexOf("]:");
			int.TryParse(host.Substring(end + 2), NumberStyles.Integer, CultureInfo.InvariantCulture, out port);
			host = host.Substring(1, end - 1);
		}
		Connect(host, port);
	}

	/// <summary>
	/// Connect to the server on this host and port. Only a server running in this process on this machine answers;
	/// anything else is refused (nothing touches the real network). OnNetworkConnect(success, message) follows.
	/// </summary>

	static public void Connect (string host, int port)
	{
		EnsureInstance();
		if (mConnected) Disconnect();
		mTrying = true;

		Enqueue(delegate ()
		{
			mTrying = false;
			string error = TNServerInstance.Connect(mPlayer, host, port);

			if (error == null)
			{
				mConnected = true;
				mAdmin = false;
				mChannelID = 0;
				Broadcast("OnNetworkConnect", true, null);
			}
			else Broadcast("OnNetworkConnect", false, error);
		});
	}

	/// <summary>
	/// Leave the server. OnNetworkDisconnect follows at the next frame, and the channel's scene goes with the connection:
	/// the first level loads again.
	/// </summary>

	static public void Disconnect ()
	{
		CheckReset();

		if (mTrying)
		{
			mTrying = false;
			mIncoming.Clear();
			return;
		}
		if (!mConnected) return;

		LeaveChannelNow(false);
		TNServerInstance.Disconnect(mPlayer);
		mConnected = false;
		mJoining = false;
		mAdmin = false;
		mChannelID = 0;
		mPlayers.Clear();
		mIncoming.Clear();
		isActive = true;
		loadLevelOperation = null;
		EnsureInstance();
		mEvents.Add(delegate ()
		{
			Broadcast("OnNetworkDisconnect");
			if (Application.loadedLevel != 0) Application.LoadLevel(0);
		});
	}

	/// <summary>
	/// The server stopped while this player was on it.
	/// </summary>

	static internal void OnServerStopped ()
	{
		if (mConnected || mTrying) Disconnect();
	}

	/// <summary>
	/// The server removed this player.
	/// </summary>

	static internal void OnKicked (string reason)
	{
		if (!mConnected) return;
		mEvents.Add(delegate () { Broadcast("OnNetworkError", reason); });
		Disconnect();
	}

	/// <summary>
	/// Seconds before an idle connection would be dropped (kept only: nothing times out here).
	/// </summary>

	static public void SetTimeout (int seconds) { mTimeout = seconds; }

	/// <summary>
	/// Ask the server for admin rights with a key.
	/// </summary>

	static public void SetAdmin (string key) { mAdmin = mConnected && TNServerInstance.SetAdmin(mPlayer, key); }

	/// <summary>
	/// Hand the host role of this channel to another player.
	/// </summary>

	static public void SetHost (Player p)
	{
		if (!mConnected || p == null || !isHosting) return;
		TNServerInstance.Channel ch = TNServerInstance.GetChannel(mChannelID);
		if (ch == null || !ch.players.Contains(p)) return;
		ch.host = p.id;
		if (p.isRemote) TNServerInstance.Print(p, "you are now the host of channel " + ch.id);
	}

	#endregion
	#region Channels

	/// <summary>
	/// Join a channel: the current one is left (OnNetworkLeaveChannel), the level loads, the channel's persistent objects
	/// are created again and its saved calls replayed, then OnNetworkJoinChannel(true, null) (or false and why).
	/// </summary>

	static public void JoinChannel (int channelID, string levelName, bool persistent, int playerLimit, string password)
	{
		CheckReset();
		EnsureInstance();

		if (!mConnected)
		{
			Enqueue(delegate () { Broadcast("OnNetworkJoinChannel", false, "Not connected"); });
			return;
		}

		mJoining = true;
		int stage = 0;

		Enqueue(delegate ()
		{
			if (!mConnected) return true;

			if (stage == 0)
			{
				LeaveChannelNow(true);
				int level = string.IsNullOrEmpty(levelName) ? -1 : Engine.SceneIndex(levelName);

				if (!string.IsNullOrEmpty(levelName) && level == -1)
				{
					mJoining = false;
					Broadcast("OnNetworkJoinChannel", false, "Level '" + levelName + "' isn't part of the build");
					return true;
				}

				string error;
				TNServerInstance.Channel ch = TNServerInstance.JoinChannel(mPlayer, channelID, levelName, persistent, playerLimit, password, out error);

				if (ch == null)
				{
					mJoining = false;
					Broadcast("OnNetworkJoinChannel", false, error);
					return true;
				}

				mChannelID = channelID;
				stage = 1;

				if (level != -1)
				{
					mNextStaticID = 1;
					loadLevelOperation = Application.LoadLevelAsync(level);
					return false;
				}
			}

			if (loadLevelOperation != null && !loadLevelOperation.isDone) return false;
			loadLevelOperation = null;
			CompleteJoin();
			return true;
		});
	}

	/// <summary>
	/// Whether the channel's level is waiting to load: objects that still send are the previous level's, so what they
	/// send is not kept by the new channel.
	/// </summary>

	static bool isLevelLoading { get { return loadLevelOperation != null && !loadLevelOperation.isDone; } }

	/// <summary>
	/// The level is there: create the channel's objects again, replay its saved calls and tell the scripts.
	/// </summary>

	static void CompleteJoin ()
	{
		TNServerInstance.Channel ch = TNServerInstance.GetChannel(mChannelID);

		if (ch != null)
		{
			TNServerInstance.CreatedObject[] created = ch.created.ToArray();

			for (int i = 0; i < created.Length; ++i)
			{
				TNServerInstance.CreatedObject co = created[i];
				if (TNObject.Find(co.uid) != null) continue;
				if (co.owner != mPlayer.id && TNServerInstance.GetPlayer(co.owner) == null) co.owner = mPlayer.id;
				CreateNow(co.rccID, co.path, CopyArgs(co.args), co.uid, co.owner);
			}

			TNServerInstance.SavedCall[] calls = ch.calls.ToArray();

			for (int i = 0; i < calls.Length; ++i)
			{
				TNServerInstance.SavedCall sc = calls[i];
				TNObject obj = TNObject.Find(sc.uid);
				if (obj != null) Execute(0, obj, sc.id, sc.name, CopyArgs(sc.args));
			}
		}

		mJoining = false;
		Broadcast("OnNetworkJoinChannel", true, null);
	}

	static void LeaveChannelNow (bool notify)
	{
		TNServerInstance.Channel ch = TNServerInstance.GetChannel(mChannelID);
		if (ch == null || !ch.players.Contains(mPlayer)) return;
		TNServerInstance.LeaveChannel(mPlayer);
		mPlayers.Clear();
		if (notify) Broadcast("OnNetworkLeaveChannel");
	}

	/// <summary>
	/// Delete a channel on the server (its players are disconnected if asked).
	/// </summary>

	static public void DeleteChannel (int id, bool disconnect)
	{
		if (!mConnected) return;
		TNServerInstance.DeleteChannel(id, disconnect);
	}

	/// <summary>
	/// A remote player joined this channel.
	/// </summary>

	static internal void OnRemotePlayerJoined (Player p) { Enqueue(delegate () { Broadcast("OnNetworkPlayerJoin", p); }); }

	/// <summary>
	/// A remote player left this channel; then its objects that the channel no longer keeps go.
	/// </summary>

	static internal void OnRemotePlayerLeft (Player p)
	{
		Enqueue(delegate ()
		{
			Broadcast("OnNetworkPlayerLeave", p);
			DestroyLeftObjects(p);
		});
	}

	#endregion
	#region Object creation

	/// <summary>
	/// Whether an object is being created by TNManager (its TNObject gets its id afterwards).
	/// </summary>

	static internal bool isCreating { get { return mCreating > 0; } }

	/// <summary>
	/// The next id for an object that is part of the scene (counted again from 1 when a channel's level loads).
	/// </summary>

	static internal uint NextStaticID ()
	{
		while (TNObject.Find(mNextStaticID) != null) ++mNextStaticID;
		return mNextStaticID++;
	}

	/// <summary>
	/// Create the prefab at this Resources path; it goes when its creator leaves the channel.
	/// Arguments: position, rotation, velocity, angular velocity (all optional).
	/// </summary>

	static public void Create (string path, params object[] objs) { CreateEx(0, false, path, objs); }

	/// <summary>
	/// Create an object with the RCC function of this id (0: the plain one): it gets the prefab at the path and the arguments.
	/// The object gets a fresh id; a persistent one is created again for whoever joins the channel later.
	/// When connected it appears at the next frame (as the server's answer), else at once.
	/// </summary>

	static public void CreateEx (int rccID, bool persistent, string path, params object[] objs)
	{
		CheckReset();
		if (objs == null) objs = new object[0];

		TNServerInstance.Channel ch = mConnected ? TNServerInstance.GetChannel(mChannelID) : null;

		if (ch == null || !ch.players.Contains(mPlayer) || isLevelLoading)
		{
			CreateNow(rccID, path, objs, mNextOfflineID++, mPlayer.id);
			return;
		}

		TNServerInstance.CreatedObject co = new TNServerInstance.CreatedObject();
		co.uid = ch.nextUID++;
		co.rccID = rccID;
		co.path = path;
		co.args = CopyArgs(objs);
		co.owner = mPlayer.id;
		co.persistent = persistent;
		ch.created.Add(co);

		for (int i = 0; i < ch.players.size; ++i)
			if (ch.players.buffer[i].isRemote) TNServerInstance.Print(ch.players.buffer[i], "create " + path + " #" + co.uid + FormatArgs(objs));

		int channel = mChannelID;

		Enqueue(delegate ()
		{
			if (!mConnected || mChannelID != channel) return true;
			TNServerInstance.Channel c = TNServerInstance.GetChannel(channel);
			if (c == null || !c.created.Contains(co)) return true;
			CreateNow(co.rccID, co.path, CopyArgs(co.args), co.uid, co.owner);
			return true;
		});
	}

	static object[] CopyArgs (object[] args)
	{
		object[] copy = new object[args.Length];
		for (int i = 0; i < args.Length; ++i) copy[i] = Serialization.Copy(args[i]);
		return copy;
	}

	/// <summary>
	/// Register the RCC functions of this script's class (they are also found by themselves).
	/// </summary>

	static public void AddRCCs (MonoBehaviour script) { if (script != null) AddRCCs(script.GetType()); }

	/// <summary>
	/// Register the RCC functions of this class.
	/// </summary>

	static public void AddRCCs (Type type)
	{
		for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
		{
			MethodInfo[] methods = t.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.DeclaredOnly);

			for (int i = 0; i < methods.Length; ++i)
			{
				RCC attr = (RCC)Attribute.GetCustomAttribute(methods[i], typeof(RCC));
				if (attr != null) mRCCs[attr.id] = methods[i];
			}
		}
	}

	static MethodInfo FindRCC (int id)
	{
		MethodInfo mi;
		if (mRCCs.TryGetValue(id, out mi)) return mi;

		// The scripts of the scene first, then every script class that is loaded
		MonoBehaviour[] all = FindObjectsOfType<MonoBehaviour>();
		HashSet<Type> seen = new HashSet<Type>();
		for (int i = 0; i < all.Length; ++i) if (all[i] != null && seen.Add(all[i].GetType())) ScanRCCs(all[i].GetType());
		if (mRCCs.TryGetValue(id, out mi)) return mi;

		if (!mScannedRCCs)
		{
			mScannedRCCs = true;

			foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
			{
				string an = asm.GetName().Name;
				if (an.StartsWith("System") || an.StartsWith("Microsoft") || an.StartsWith("xunit") || an == "mscorlib" || an == "netstandard") continue;
				Type[] types;
				try { types = asm.GetTypes(); }
				catch (ReflectionTypeLoadException ex) { types = ex.Types; }

				for (int i = 0; i < types.Length; ++i)
					if (types[i] != null && typeof(MonoBehaviour).IsAssignableFrom(types[i])) ScanRCCs(types[i]);
			}
		}
		mRCCs.TryGetValue(id, out mi);
		return mi;
	}

	static void ScanRCCs (Type type)
	{
		MethodInfo[] methods = type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.DeclaredOnly);

		for (int i = 0; i < methods.Length; ++i)
		{
			RCC attr = (RCC)Attribute.GetCustomAttribute(methods[i], typeof(RCC));
			if (attr != null && !mRCCs.ContainsKey(attr.id)) mRCCs[attr.id] = methods[i];
		}
	}

	/// <summary>
	/// Create the object here and now, and give its TNObject the id and owner.
	/// </summary>

	static GameObject CreateNow (int rccID, string path, object[] args, uint uid, int owner)
	{
		GameObject prefab = Resources.Load(path, typeof(GameObject)) as GameObject;

		if (prefab == null)
		{
			Debug.LogError("TNManager: no prefab at \"" + path + "\"");
			return null;
		}

		GameObject go = null;
		int prevOwner = mObjectOwner;
		mObjectOwner = owner;
		++mCreating;

		try
		{
			if (rccID == 0)
			{
				Vector3 pos = (args.Length > 0 && args[0] is Vector3) ? (Vector3)args[0] : prefab.transform.position;
				Quaternion rot = (args.Length > 1 && args[1] is Quaternion) ? (Quaternion)args[1] : prefab.transform.rotation;
				go = Instantiate(prefab, pos, rot) as GameObject;

				if (go != null && args.Length > 2)
				{
					Rigidbody rb = go.GetComponent<Rigidbody>();

					if (rb != null)
					{
						rb.velocity = (Vector3)Serialization.ConvertValue(args[2], typeof(Vector3));
						if (args.Length > 3) rb.angularVelocity = (Vector3)Serialization.ConvertValue(args[3], typeof(Vector3));
					}
				}
			}
			else
			{
				MethodInfo mi = FindRCC(rccID);

				if (mi == null) Debug.LogError("TNManager: no RCC function with id " + rccID + " (for \"" + path + "\")");
				else
				{
					ParameterInfo[] ps = mi.GetParameters();

					if (ps.Length != args.Length + 1)
					{
						Debug.LogError("RCC " + rccID + " (" + mi.Name + ") takes " + (ps.Length - 1) + " arguments after the prefab, got " + args.Length);
					}
					else
					{
						object[] call = new object[ps.Length];
						call[0] = prefab;
						for (int i = 0; i < args.Length; ++i) call[i + 1] = Serialization.ConvertValue(args[i], ps[i + 1].ParameterType);
						go = mi.Invoke(null, call) as GameObject;
					}
				}
			}
		}
		catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex); }
		finally
		{
			--mCreating;
			mObjectOwner = prevOwner;
		}

		if (go != null)
		{
			TNObject tno = go.GetComponent<TNObject>();
			if (tno == null) tno = go.AddComponent<TNObject>();
			tno.uid = uid;
			tno.ownerID = owner;
		}
		return go;
	}

	/// <summary>
	/// Destroy a networked object everywhere: the channel forgets its creation and saved calls.
	/// </summary>

	static internal void DestroyObject (TNObject obj)
	{
		if (obj == null) return;

		if (mConnected && !isLevelLoading)
		{
			TNServerInstance.Channel ch = TNServerInstance.GetChannel(mChannelID);
			if (ch != null && obj.uid != 0) ch.Forget(obj.uid);
		}
		Destroy(obj.gameObject);
	}

	#endregion
	#region Remote function calls

	/// <summary>
	/// Send an RFC to a target: All, AllSaved and Broadcast run here, and Host does if this player hosts (behind the server's
	/// answers still to come); the others are printed for the remote players. Saved calls are kept by the channel.
	/// </summary>

	static internal void SendRFC (TNObject obj, byte rfcID, string rfcName, Target target, object[] args)
	{
		CheckReset();
		if (obj == null) return;
		if (args == null) args = new object[0];
		bool local = false;
		bool toOthers = false;
		bool toEveryone = false;
		Player host = null;

		switch (target)
		{
			case Target.All:
			case Target.AllSaved: local = true; toOthers = true; break;
			case Target.Others:
			case Target.OthersSaved: toOthers = true; break;
			case Target.Broadcast: local = true; toEveryone = true; break;
			case Target.Host:
			{
				if (isHosting) local = true;
				else host = GetPlayer(hostID);
				break;
			}
		}

		if (mConnected)
		{
			TNServerInstance.Channel ch = TNServerInstance.GetChannel(mChannelID);
			bool inChannel = (ch != null && ch.players.Contains(mPlayer) && !isLevelLoading);

			if (inChannel && (target == Target.AllSaved || target == Target.OthersSaved) && obj.uid != 0)
				ch.Save(obj.uid, rfcID, rfcName, args);

			string text = null;

			if (toEveryone)
			{
				text = CallText(rfcID, rfcName, args);
				foreach (Player p in AllRemotePlayers()) TNServerInstance.Print(p, text);
			}
			else if (toOthers && inChannel)
			{
				for (int i = 0; i < ch.players.size; ++i)
				{
					Player p = ch.players.buffer[i];
					if (!p.isRemote) continue;
					if (text == null) text = CallText(rfcID, rfcName, args);
					TNServerInstance.Print(p, text);
				}
			}
			else if (host != null && host.isRemote) TNServerInstance.Print(host, CallText(rfcID, rfcName, args));
		}

		// The server answers in order: a call made right after a create finds the object there
		int me = mPlayer.id;
		if (local && mIncoming.size > 0) Enqueue(delegate () { if (obj != null) Execute(me, obj, rfcID, rfcName, args); });
		else if (local) Execute(me, obj, rfcID, rfcName, args);
	}

	/// <summary>
	/// Send an RFC to one player: it runs here if that is this player, else it is printed for the remote one.
	/// </summary>

	static internal void SendRFC (TNObject obj, byte rfcID, string rfcName, Player target, object[] args)
	{
		if (obj == null || target == null) return;
		if (args == null) args = new object[0];

		if (target == mPlayer) Execute(mPlayer.id, obj, rfcID, rfcName, args);
		else if (mConnected && target.isRemote) TNServerInstance.Print(target, CallText(rfcID, rfcName, args));
	}

	/// <summary>
	/// Run the RFC on the object as sent by the player with this id, which packetSourceID tells while it runs.
	/// </summary>

	static void Execute (int source, TNObject obj, byte rfcID, string rfcName, object[] args)
	{
		int before = mSource;
		mSource = source;
		try { obj.Execute(rfcID, rfcName, args); }
		finally { mSource = before; }
	}

	static System.Collections.Generic.List<Player> AllRemotePlayers ()
	{
		System.Collections.Generic.List<Player> list = new System.Collections.Generic.List<Player>();
		if (!mConnected) return list;
		TNet.List<Player> all = TNServerInstance.allPlayers;
		for (int i = 0; i < all.size; ++i) if (all.buffer[i].isRemote) list.Add(all.buffer[i]);
		return list;
	}

	static internal string CallText (byte rfcID, string rfcName, object[] args)
	{
		return (rfcName ?? rfcID.ToString(CultureInfo.InvariantCulture)) + FormatArgs(args);
	}

	static string FormatArgs (object[] args)
	{
		StringBuilder sb = new StringBuilder();
		for (int i = 0; i < args.Length; ++i) { sb.Append(' '); sb.Append(FormatArg(args[i])); }
		return sb.ToString();
	}

	/// <summary>
	/// One argument as it is printed for the remote players.
	/// </summary>

	static public string FormatArg (object o)
	{
		if (o == null) return "null";
		if (o is string) return (string)o;
		if (o is bool) return ((bool)o) ? "true" : "false";
		if (o is float) return ((float)o).ToString("0.###", CultureInfo.InvariantCulture);
		if (o is double) return ((double)o).ToString("0.###", CultureInfo.InvariantCulture);
		if (o is DataNode) return "DataNode(" + ((DataNode)o).name + ")";

		if (o is System.Collections.IEnumerable)
		{
			StringBuilder sb = new StringBuilder("[");
			bool first = true;

			foreach (object e in (System.Collections.IEnumerable)o)
			{
				if (!first) sb.Append(", ");
				first = false;
				sb.Append(FormatArg(e));
			}
			return sb.Append(']').ToString();
		}

		IFormattable f = o as IFormattable;
		return (f != null) ? f.ToString(null, CultureInfo.InvariantCulture) : o.ToString();
	}

	#endregion
	#region What the joined players send

	/// <summary>
	/// A joined player's client created an object in this player's channel: it appears at the next frame (as the server's
	/// answer), owned by that player, unless joining the channel already made it.
	/// </summary>

	static internal void OnRemoteCreate (TNServerInstance.CreatedObject co, int channel)
	{
		Enqueue(delegate ()
		{
			if (!mConnected || mChannelID != channel || TNObject.Find(co.uid) != null) return;
			TNServerInstance.Channel c = TNServerInstance.GetChannel(channel);
			if (c != null && c.created.Contains(co)) CreateNow(co.rccID, co.path, CopyArgs(co.args), co.uid, co.owner);
		});
	}

	/// <summary>
	/// A joined player's RFC reached this player: it runs at the next frame on the object with that id here.
	/// </summary>

	static internal void OnRemoteCall (Player from, uint uid, string rfcName, object[] args)
	{
		object[] copy = CopyArgs(args);
		Enqueue(delegate () { TNObject obj = TNObject.Find(uid); if (obj != null) Execute(from.id, obj, 0, rfcName, copy); });
	}

	/// <summary>
	/// A player left this channel: its objects here that the channel no longer keeps (the ones that weren't persistent) go.
	/// </summary>

	static void DestroyLeftObjects (Player p)
	{
		TNServerInstance.Channel ch = TNServerInstance.GetChannel(mChannelID);
		TNObject[] all = FindObjectsOfType<TNObject>();

		for (int i = 0; i < all.Length; ++i)
		{
			TNObject obj = all[i];
			if (obj == null || obj.ownerID != p.id) continue;
			bool kept = false;
			for (int c = 0; ch != null && c < ch.created.size && !kept; ++c) kept = (ch.created.buffer[c].uid == obj.uid);
			if (!kept) Destroy(obj.gameObject);
		}
	}

	#endregion
	#region Player data, packets, files

	/// <summary>
	/// Send this player's data to the others; onPlayerSync follows here at the next frame.
	/// </summary>

	static public void SyncPlayerData ()
	{
		if (mConnected)
		{
			foreach (Player p in AllRemotePlayers()) TNServerInstance.Print(p, "player data of " + mPlayer.name);
		}

		Player me = mPlayer;
		Enqueue(delegate () { if (onPlayerSync != null) onPlayerSync(me); });
	}

	/// <summary>
	/// Start a request to the server: write its data to the returned writer, then call EndSend.
	/// </summary>

	static public BinaryWriter BeginSend (Packet packet)
	{
		mPacket = packet;
		mPacketStream = new MemoryStream();
		mPacketWriter = new BinaryWriter(mPacketStream);
		return mPacketWriter;
	}

	/// <summary>
	/// Send the request started with BeginSend to the server.
	/// </summary>

	static public void EndSend ()
	{
		if (mPacketWriter == null) return;
		mPacketWriter.Flush();
		byte[] data = mPacketStream.ToArray();
		mPacketWriter = null;
		mPacketStream = null;
		if (mConnected) TNServerInstance.HandlePacket(mPlayer, mPacket, data);
	}

	/// <summary>
	/// Save a file on the server (under its data folder).
	/// </summary>

	static public void SaveFile (string filename, byte[] data)
	{
		if (mConnected) TNServerInstance.SaveFile(filename, data);
		else Tools.WriteFile(filename, data);
	}

	/// <summary>
	/// Read a file from the server; the callback gets it (or null) at the next frame.
	/// </summary>

	static public void LoadFile (string filename, LoadFileCallback callback)
	{
		Enqueue(delegate ()
		{
			byte[] data = mConnected ? TNServerInstance.LoadFile(filename) : Tools.ReadFile(filename);
			if (callback != null) callback(filename, data);
		});
	}

	/// <summary>
	/// Delete a file on the server.
	/// </summary>

	static public void DeleteFile (string filename)
	{
		if (mConnected) TNServerInstance.DeleteFile(filename);
		else Tools.DeleteFile(filename);
	}

	/// <summary>
	/// Write a line to the server's log (to the local log file when not connected).
	/// </summary>

	static public void Log (string text)
	{
		if (mConnected) TNServerInstance.Log(text);
		else Tools.LogFile(text);
	}

	#endregion
}
