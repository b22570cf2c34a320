// Stand-in for TNet's TNObject (TNet can't be had here): a small working replacement written from the game's calls.
using System;
using System.Collections.Generic;
using System.Reflection;
using TNet;
using UnityEngine;

/// <summary>
/// A networked object: its unique id, its owner, and the remote function calls (RFCs) sent to it.
/// Objects made by TNManager.Create get their id from the channel; objects built with the scene get one in wake order.
/// </summary>

public class TNObject : MonoBehaviour
{
	/// <summary>
	/// Called when the object goes away.
	/// </summary>

	public delegate void OnDestroyCallback ();

	/// <summary>
	/// Invoked when the object is destroyed.
	/// </summary>

	public OnDestroyCallback onDestroy;

	[NonSerialized] uint mUID = 0;
	[NonSerialized] int mOwner = -1;
	[NonSerialized] bool mRegistered = false;

	static Dictionary<uint, TNObject> mDictionary = new Dictionary<uint, TNObject>();

	struct CachedRFC
	{
		public MethodInfo method;
		public ParameterInfo[] parameters;
		public int id;
	}

	static Dictionary<Type, System.Collections.Generic.List<CachedRFC>> mRFCs = new Dictionary<Type, System.Collections.Generic.List<CachedRFC>>();

	/// <summary>
	/// The object's unique id (0 until it has one).
	/// </summary>

	public uint uid
	{
		get { return mUID; }
		set
		{
			Unregister();
			mUID = value;
			Register();
		}
	}

	/// <summary>
	/// Id of the player that owns the object (the host's for objects built with the scene).
	/// </summary>

	public int ownerID
	{
		get { return (mOwner == -1) ? TNManager.hostID : mOwner; }
		set { mOwner = value; }
	}

	/// <summary>
	/// Whether this process controls the object: it owns it, or it isn't connected at all.
	/// </summary>

	public bool isMine { get { return !TNManager.isConnected || ownerID == TNManager.playerID; } }

	/// <summary>
	/// The object with the specified id, or null.
	/// </summary>

	static public TNObject Find (uint id)
	{
		TNObject obj;
		if (id != 0 && mDictionary.TryGetValue(id, out obj) && obj != null) return obj;
		return null;
	}

	void Register ()
	{
		if (mUID == 0) return;
		TNObject other;
		if (mDictionary.TryGetValue(mUID, out other) && other != this && other != null)
			Debug.LogWarning("TNObject id " + mUID + " is used by both " + other.name + " and " + name);
		mDictionary[mUID] = this;
		mRegistered = true;
	}

	void Unregister ()
	{
		if (!mRegistered) return;
		TNObject other;
		if (mDictionary.TryGetValue(mUID, out other) && (object)other == (object)this) mDictionary.Remove(mUID);
		mRegistered = false;
	}

	/// <summary>
	/// Objects that are part of the scene get their id here (in wake order); created ones get it from TNManager.
	/// </summary>

	void Awake ()
	{
		TNManager.CheckReset();
		if (mUID != 0 && Find(mUID) != null && Find(mUID) != this) mUID = 0;
		if (mUID == 0 && !TNManager.isCreating) mUID = TNManager.NextStaticID();
		Register();
	}

	void OnDestroy ()
	{
		if (onDestroy != null)
		{
			try { onDestroy(); }
			catch (Exception ex) { Debug.LogException(ex); }
		}
		Unregister();
	}

	/// <summary>
	/// Destroy the object everywhere: the channel forgets it and its saved calls.
	/// </summary>

	public void DestroySelf () { TNManager.DestroyObject(this); }

	#region Send

	/// <summary>
	/// Call the RFC with this id on the specified target.
	/// </summary>

	public void Send (byte rfcID, Target target, params object[] objs) { TNManager.SendRFC(this, rfcID, null, target, objs); }

	/// <summary>
	/// Call the RFC with this name on the specified target.
	/// </summary>

	public void Send (string rfcName, Target target, params object[] objs) { TNManager.SendRFC(this, 0, rfcName, target, objs); }

	/// <summary>
	/// Call the RFC with this id on one player.
	/// </summary>

	public void Send (byte rfcID, Player target, params object[] objs) { TNManager.SendRFC(this, rfcID, null, target, objs); }

	/// <summary>
	/// Call the RFC with this name on one player.
	/// </summary>

	public void Send (string rfcName, Player target, params object[] objs) { TNManager.SendRFC(this, 0, rfcName, target, objs); }

	/// <summary>
	/// Call the RFC with this id on the player with this id.
	/// </summary>

	public void Send (byte rfcID, int playerID, params object[] objs) { TNManager.SendRFC(this, rfcID, null, TNManager.GetPlayer(playerID), objs); }

	/// <summary>
	/// Call the RFC with this name on the player with this id.
	/// </summary>

	public void Send (string rfcName, int playerID, params object[] objs) { TNManager.SendRFC(this, 0, rfcName, TNManager.GetPlayer(playerID), objs); }

	/// <summary>
	/// Call the RFC with this id on the player with this name (anywhere on the server).
	/// </summary>

	public void Send (byte rfcID, string playerName, params object[] objs) { TNManager.SendRFC(this, rfcID, null, TNManager.FindPlayer(playerName), objs); }

	/// <summary>
	/// Call the RFC with this name on the player with this name (anywhere on the server).
	/// </summary>

	public void Send (string rfcName, string playerName, params object[] objs) { TNManager.SendRFC(this, 0, rfcName, TNManager.FindPlayer(playerName), objs); }

	#endregion
	#region Execution

	static System.Collections.Generic.List<CachedRFC> GetRFCs (Type type)
	{
		System.Collections.Generic.List<CachedRFC> list;
		if (mRFCs.TryGetValue(type, out list)) return list;
		list = new System.Collections.Generic.List<CachedRFC>();

		for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
		{
			MethodInfo[] methods = t.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly);

			for (int i = 0; i < methods.Length; ++i)
			{
				RFC attr = (RFC)Attribute.GetCustomAttribute(methods[i], typeof(RFC));
				if (attr == null) continue;
				bool overridden = false;
				for (int j = 0; j < list.Count; ++j) if (list[j].method.Name == methods[i].Name && list[j].id == attr.id) overridden = true;
				if (overridden) continue;
				CachedRFC c = new CachedRFC();
				c.method = methods[i];
				c.parameters = methods[i].GetParameters();
				c.id = attr.id;
				list.Add(c);
			}
		}
		mRFCs[type] = list;
		return list;
	}

	/// <summary>
	/// Run the RFC (by id if not 0, else by name) on every script of this object and of its children that have no TNObject
	/// of their own, with the arguments converted to the parameters' types. Returns whether a method was found.
	/// </summary>

	public bool Execute (byte rfcID, string rfcName, object[] args)
	{
		if (this == null) return false;
		if (args == null) args = new object[0];
		bool found = false;
		MonoBehaviour[] scripts = GetComponentsInChildren<MonoBehaviour>(true);

		for (int s = 0; s < scripts.Length; ++s)
		{
			MonoBehaviour mb = scripts[s];
			if (mb == null) continue;
			if (mb.gameObject != gameObject && mb.GetComponentInParent<TNObject>() != this) continue;
			System.Collections.Generic.List<CachedRFC> rfcs = GetRFCs(mb.GetType());

			for (int r = 0; r < rfcs.Count; ++r)
			{
				CachedRFC c = rfcs[r];
				if (rfcID != 0 ? c.id != rfcID : c.method.Name != rfcName) continue;

				if (c.parameters.Length != args.Length)
				{
					Debug.LogError("RFC " + (rfcName ?? rfcID.ToString()) + " on " + name + " takes " + c.parameters.Length + " arguments, got " + args.Length);
					found = true;
					continue;
				}

				object[] converted = new object[args.Length];
				for (int i = 0; i < args.Length; ++i) converted[i] = Serialization.ConvertValue(args[i], c.parameters[i].ParameterType);
				found = true;

				try { c.method.Invoke(c.method.IsStatic ? null : mb, converted); }
				catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex); }
			}
		}

		if (!found) Debug.LogWarning("No RFC " + (rfcName ?? rfcID.ToString()) + " on " + name + " (#" + mUID + ")");
		return found;
	}

	#endregion
}
