using UnityEngine;
using TNet;

/// <summary>
/// Chat messages over the network. The component sits on the chat window's object (beside its TNObject) and carries
/// the messages as RFCs: local ones to the players of the region, global ones to every player on the server, private
/// ones to the named player. Team messages only reach players of the same faction, private admin talk only admins.
/// </summary>

public class GameChat : TNBehaviour
{
	public delegate void OnMessage (string playerName, int playerID, int factionID, string text);
	public delegate void OnErrorMessage (string msg);

	enum Kind { Local, Team, Global, GlobalTeam, PM, AdminPublic, AdminPrivate }

	static public OnMessage onGlobal;
	static public OnMessage onLocal;
	static public OnMessage onTeam;
	static public OnMessage onGlobalTeam;
	static public OnMessage onPM;
	static public OnMessage onAdminPublic;
	static public OnMessage onAdminPrivate;
	static public OnErrorMessage onError;

	/// <summary>
	/// Name of the last player who sent us a private message.
	/// </summary>

	static public string lastPlayerPM;

	static GameChat mInst;

	protected override void OnEnable ()
	{
		base.OnEnable();
		mInst = this;
	}

	void OnDisable () { if (mInst == this) mInst = null; }

	/// <summary>
	/// Send a message to every player on the server, or to every player of our faction.
	/// </summary>

	static public void SendGlobal (string text, bool team) { Send(team ? Kind.GlobalTeam : Kind.Global, Target.Broadcast, text); }

	/// <summary>
	/// Send a message to the players of this region, or to those of our faction.
	/// </summary>

	static public void SendLocal (string text, bool team) { Send(team ? Kind.Team : Kind.Local, Target.All, text); }

	/// <summary>
	/// Admin message: a public announcement to everyone, or private talk among the admins.
	/// </summary>

	static public void SendAdminMsg (string text, bool isPrivate) { Send(isPrivate ? Kind.AdminPrivate : Kind.AdminPublic, Target.Broadcast, text); }

	/// <summary>
	/// Send a private message to the named player.
	/// </summary>

	static public void SendPM (string playerName, string text)
	{
		if (mInst == null || !TNManager.isConnected) Error("Not connected");
		else mInst.tno.Send("OnChat", playerName.Trim(), (int)Kind.PM, TNManager.playerName, TNManager.playerID, MyPlayer.activeFaction, text);
	}

	static void Send (Kind kind, Target target, string text)
	{
		if (mInst == null || !TNManager.isConnected) Error("Not connected");
		else mInst.tno.Send("OnChat", target, (int)kind, TNManager.playerName, TNManager.playerID, MyPlayer.activeFaction, text);
	}

	static void Error (string msg) { if (onError != null) onError(Localization.Get(msg)); }

	/// <summary>
	/// A message arrived: hand it to the matching hook.
	/// </summary>

	[RFC] protected void OnChat (int kind, string playerName, int playerID, int factionID, string text)
	{
		OnMessage hook = null;

		switch ((Kind)kind)
		{
			case Kind.Local: hook = onLocal; break;
			case Kind.Global: hook = onGlobal; break;
			case Kind.AdminPublic: hook = onAdminPublic; break;
			case Kind.Team: if (factionID == MyPlayer.activeFaction) hook = onTeam; break;
			case Kind.GlobalTeam: if (factionID == MyPlayer.activeFaction) hook = onGlobalTeam; break;
			case Kind.AdminPrivate: if (TNManager.isAdmin) hook = onAdminPrivate; break;
			case Kind.PM: lastPlayerPM = playerName; hook = onPM; break;
		}
		if (hook != null) hook(playerName, playerID, factionID, text);
	}
}
