/*
 * Base class for spawned effects that can follow a networked object, fade in and out, and tear
 * themselves down across the network. The static Create methods call TNManager.CreateEx with a
 * creation ID, and the matching RCC callback instantiates the prefab through DynamicRoot and fills
 * in the public fields. Start then optionally attaches the effect to a target and snaps it to the
 * ground before calling OnStart. Update moves the effect with its target, counts down duration,
 * drives mAlpha and calls OnUpdate while armed. CreatePlayerEffects matches the local player's
 * equipment against the effects in list, updating, expiring or creating effects as needed.
 */
using UnityEngine;
using System.Collections.Generic;
using TNet;
using Drararix;

/// <summary>
/// Base class for all effects.
/// </summary>

public abstract class Effect : TNBehaviour
{
	/// <summary>
	/// Holds every enabled effect: OnEnable adds it and OnDisable removes it. CreatePlayerEffects
	/// scans this list for effects owned by the local player.
	/// </summary>
	static public TNet.List<Effect> list = new TNet.List<Effect>();

	/// <summary>
	/// -1 means no owning player; CreatePlayerEffects compares this value with TNManager.playerID.
	/// </summary>
	[System.NonSerialized] public int playerID = -1;
	/// <summary>
	/// -1 means unattached; any other value is looked up as a TNObject ID in Start.
	/// </summary>
	public int targetID = -1;
	public int factionID = 0;
	public float strength = 0f;
	/// <summary>
	/// -1 disables the countdown; a positive value counts down in Update, and 0 starts the
	/// fade-out.
	/// </summary>
	public float duration = -1f;
	/// <summary>
	/// When disarmed, these objects are moved under DynamicRoot and destroyed 4 seconds later
	/// instead of staying children of this effect.
	/// </summary>
	public GameObject[] detach;
	[System.NonSerialized] public GameUnit source;
	[System.NonSerialized] public byte quality = 10;

	protected Transform mTarget;
	protected Transform mTrans;
	protected GameShip mShip;
	protected bool mFollowing = false;
	/// <summary>
	/// Cleared by DestroySelf; while false, OnUpdate is no longer called and a second DestroySelf
	/// does nothing.
	/// </summary>
	protected bool mIsArmed   = true;
	protected float mAlpha    = 0f;
	/// <summary>
	/// Because mAlpha always stays in 0..1, starting at -1 makes the first Update report
	/// alphaChanged as true.
	/// </summary>
	protected float mLastAlpha = -1f;

	/// <summary>
	/// Whether the effect is visible or not.
	/// </summary>

	public float alpha { get { return mAlpha; } }
	public Vector3 position { get { return mTrans.position; } }

	public void Deserialize (DataNode node) { if (node != null) OnDeserialize(node); }

	void Awake () { mTrans = transform; }

	/// <summary>
	/// Ensure that required variables have been initialized.
	/// </summary>
	
	protected override void OnEnable ()
	{
		base.OnEnable();
		list.Add(this);
	}

	protected virtual void OnDisable ()
	{
		// Puts the fields that the creation callbacks fill in back to their default values.
		source = null;
		targetID = -1;
		playerID = -1;
		factionID = 0;
		quality = 10;
		list.Remove(this);
	}

	/// <summary>
	/// First update. If connected to a target object, tie this effect to it.
	/// </summary>

	void Start ()
	{
		// A follower keeps mFollowing set even if the lookup fails, so Update treats a missing
		// target as a lost one.
		if (targetID != -1)
		{
			mFollowing = true;
			TNObject tno = TNObject.Find((uint)targetID);

			if (tno != null)
			{
				mTarget = tno.transform;
				mShip = tno.GetComponent<GameShip>();
			}
		}

		// When there is no ship, or the ship is an airship that is not flying, y is set to the
		// sampled terrain height, with a floor of 0.
		if (mShip == null)
		{
			Vector3 pos = transform.position;
			pos.y = Mathf.Max(GameTools.SampleHeight(pos), 0f);
			transform.position = pos;
		}
		else if (mShip is GameAirShip)
		{
			GameAirShip ship = mShip as GameAirShip;

			if (ship == null || !ship.isFlying)
			{
				Vector3 pos = transform.position;
				pos.y = Mathf.Max(GameTools.SampleHeight(pos), 0f);
				transform.position = pos;
			}
		}
		// Runs after positioning, so subclasses see the final position, as AreaEffect does with
		// its overlap sphere.
		OnStart();
	}

	/// <summary>
	/// Interpolate alpha.
	/// </summary>

	void Update ()
	{
		bool fadeOut = false;

		if (mTarget)
		{
			mTrans.position = mTarget.position;

			// When the ship becomes inactive the effect detaches: a timed effect fades out, and an
			// untimed one stays where it is.
			if (mShip && !mShip.isActive)
			{
				if (duration != -1f) fadeOut = true;
				mFollowing	= false;
				mTarget		= null;
				mShip		= null;
			}
		}
		else if (mFollowing)
		{
			// The target is gone while the effect was still following: a timed effect fades out,
			// and an untimed one simply stops following.
			if (duration != -1f)
			{
				fadeOut = true;
			}
			else
			{
				mFollowing = false;
			}
		}

		float delta = Time.deltaTime;

		// Example: with duration 0.5 and frames of 0.2 seconds, the values go 0.3, then 0.1, then
		// 0, and at 0 the fade begins.
		if (duration > 0f)
		{
			duration = Mathf.Max(0f, duration - delta);
		}

		// Also catches a duration set to 0 from outside, as CreatePlayerEffects does to expire an
		// effect.
		if (duration == 0f) fadeOut = true;

		if (fadeOut)
		{
			// Fading out runs at 1 per second and fading in at 2 per second, so a full fade-in
			// takes 0.5 seconds and a full fade-out takes 1 second.
			mAlpha = Mathf.Clamp01(mAlpha - delta);
		}
		else
		{
			mAlpha = Mathf.Clamp01(mAlpha + delta * 2f);
		}

		if (mIsArmed)
		{
			OnUpdate(mLastAlpha != mAlpha);

			// Only the owner destroys the effect, and only once it has fully faded out.
			if (fadeOut && tno.isMine && mAlpha == 0f)
			{
				DestroySelf();
			}
		}
		mLastAlpha = mAlpha;
	}

	/// <summary>
	/// Destroy the effect, or make it invisible.
	/// </summary>

	override public void DestroySelf ()
	{
		if (mIsArmed)
		{
			mIsArmed = false;
			// The disarm message is broadcast to every player, this one included, before the
			// network destroy.
			tno.Send("DisarmEffect", Target.All);
			base.DestroySelf();
		}
	}

	[RFC]
	protected void DisarmEffect ()
	{
		OnDisarm();

		if (detach != null)
		{
			foreach (GameObject go in detach)
			{
				if (go == null) continue;
				go.transform.parent = DynamicRoot.instance.transform;
				Destroy(go, 4f);
			}
		}
	}

	protected virtual void OnDisarm () {}

	/// <summary>
	/// The owner sends a newly joined player the current duration, alpha and quality.
	/// </summary>
	void OnNetworkPlayerJoin (Player p) { if (tno.isMine) Sync(p); }

	[RFC]
	protected void SyncEffect (float duration, float alpha, byte quality)
	{
		this.duration = duration;
		this.quality = quality;
		mAlpha = alpha;
	}

	protected virtual void Sync (Player target)
	{
		tno.Send("SyncEffect", target, duration, mAlpha, quality);
	}

	/// <summary>
	/// Call this function to modify what happens when a new remote data node is received.
	/// </summary>

	protected virtual void OnDeserialize (DataNode node) {}
	protected virtual void OnStart () {}
	protected virtual void OnUpdate (bool alphaChanged) {}
	protected virtual void OnDestroy () {}

	/// <summary>
	/// Collect the aggregate effect from the player's equipment
	/// </summary>

	static void CollectPlayerEffects ()
	{
		// Builds mPlayerEffects, mapping each effect type named by equipped items to the highest
		// quality among them; for example, two items granting the same type at qualities 3 and 7
		// give 7.
		DataNode equipment = GamePlayer.me.equipment;

		for (int b = 0; b < equipment.children.size; ++b)
		{
			DataNode node = equipment.children[b];
			PlayerItem item = node.Get<PlayerItem>();
			if (item == null || item.effects == null || item.effects.Length == 0) continue;

			for (int i = 0, imax = item.effects.Length; i < imax; ++i)
			{
				string type = item.effects[i];
				int itemQuality = item.quality;
				int best;

				if (mPlayerEffects.TryGetValue(type, out best))
				{
					if (best < itemQuality) mPlayerEffects[type] = itemQuality;
				}
				else
				{
					mPlayerEffects[type] = itemQuality;
				}
			}
		}
	}

	/// <summary>
	/// Scratch map that CollectPlayerEffects fills and CreatePlayerEffects consumes and clears.
	/// </summary>
	static Dictionary<string, int> mPlayerEffects = new Dictionary<string, int>();

	/// <summary>
	/// This function is called when the player potentially changes their equipment,
	/// and is located here because it's shared between server and client. If this
	/// function is not called on the server, it won't create the necessary effects.
	/// </summary>

	static public void CreatePlayerEffects ()
	{
		if (MyPlayer.myShip == null) return;

		CollectPlayerEffects();

		// Caching is faster
		int pid = TNManager.playerID;
		Vector3 fwd = MyPlayer.myShip.flatForward;
		Vector3 angle = Quaternion.LookRotation(fwd).eulerAngles;
		int factionID = MyPlayer.activeFaction;
		Vector3 pos = MyPlayer.myShip.position;

		// Talent changes
		for (int i = 0; i < list.size; ++i)
		{
			Effect ef = list[i];

			// Looks only at this player's effects that are not already expiring. A type found in
			// the collected map gets its quality updated and synced, then is removed from the map
			// so it is not created again. A type not found has its duration set to 0, which starts
			// its fade-out.
			if (ef.playerID == pid && ef.duration != 0f)
			{
				string type = ef.GetType().ToString();

				int q;
				if (mPlayerEffects.TryGetValue(type, out q))
				{
					if (q != ef.quality)
					{
						ef.quality = (byte)q;
						ef.Sync(null);
					}
					mPlayerEffects.Remove(type);
				}
				else
				{
					ef.duration = 0f;
					ef.Sync(null);
				}
			}
		}

		int unitID = MyPlayer.myShip.id;

		// New effects
		foreach (KeyValuePair<string, int> kvp in mPlayerEffects)
		{
			// The entries left in the map are new types. Each one is created at the ship's
			// position and yaw, targets the ship's TNObject so that it follows the ship, and has
			// duration -1, so it has no countdown.
			Create(kvp.Key, pos, angle.y, unitID, factionID, pid, (int)MyPlayer.myShip.tno.uid, 0f, -1f, (byte)kvp.Value);
		}

		// Clearing the map leaves it empty for the next call.
		mPlayerEffects.Clear();
	}

	/// <summary>
	/// Create a new effect that can optionally cling to the closest hostile ship.
	/// </summary>
	static public void Create (string name, Vector3 pos, float strength, float duration, GameUnit unit, bool cling)
	{
		// Creation ID 38 is handled by OnCreateEffect2, and the arguments follow that callback's
		// parameter order.
		TNManager.CreateEx(38, true, "Effects/" + name,
			pos, strength, duration, unit.id, unit.factionID, cling);
	}

	[RCC(18)] static public GameObject OnCreateEffect0 (GameObject go, Vector3 pos, float strength, float duration, int unitID, int factionID)
	{
		GameObject ob = DynamicRoot.Create(go, pos, Quaternion.identity, false);
		Effect ef = ob.GetComponent<Effect>();

		if (ef != null)
		{
			// A unitID of -1 means there is no source unit.
			ef.source		= (unitID != -1) ? GameUnit.Find(unitID) : null;
			ef.factionID	= factionID;
			ef.strength		= strength;
			ef.duration		= duration;
		}
		return ob;
	}

	/// <summary>
	/// Unlike the other creation callbacks, this one applies the cling option.
	/// </summary>

	[RCC(38)] static public GameObject OnCreateEffect2 (GameObject go, Vector3 pos, float strength, float duration, int unitID, int factionID, bool cling)
	{
		GameObject ob = DynamicRoot.Create(go, pos, Quaternion.identity, false);
		Effect ef = ob.GetComponent<Effect>();

		if (ef != null)
		{
			ef.source		= (unitID != -1) ? GameUnit.Find(unitID) : null;
			ef.factionID	= factionID;
			ef.strength		= strength;
			ef.duration		= duration;

			// Only a GameShip source is searched: if its FindClosest returns a hostile ship, that
			// ship's ID becomes targetID, so Start attaches the effect to it.
			if (cling && ef.source != null)
			{
				GameShip ship = ef.source as GameShip;

				if (ship != null)
				{
					GameShip closest = ship.FindClosest(pos, 4f, GameConfig.Reaction.Hostile);
					if (closest != null) ef.targetID = closest.id;
				}
			}
		}
		return ob;
	}

	/// <summary>
	/// Create a new effect.
	/// </summary>

	static public void Create (string name, Vector3 pos, float angle, int unitID, int factionID, int playerID, int targetID, float strength, float duration, byte quality)
	{
		// Creation ID 13 is handled by OnCreateEffect1, and the arguments follow that callback's
		// parameter order.
		TNManager.CreateEx(13, true, "Effects/" + name,
			pos, angle, unitID, factionID, playerID, targetID, strength, duration, quality);
	}

	[RCC(13)]
	static GameObject OnCreateEffect1 (GameObject go, Vector3 pos, float angle, int unitID, int factionID, int playerID, int targetID, float strength, float duration, byte quality)
	{
		// Only yaw is applied: the angle becomes the rotation around the Y axis.
		GameObject ob = DynamicRoot.Create(go, pos, Quaternion.Euler(0f, angle, 0f), false);
		Effect ef = ob.GetComponent<Effect>();

		if (ef != null)
		{
			ef.source		= (unitID != -1) ? GameUnit.Find(unitID) : null;
			ef.factionID	= factionID;
			ef.playerID		= playerID;
			ef.targetID		= targetID;
			ef.strength		= strength;
			ef.duration		= duration;
			ef.quality		= quality;
		}
		return ob;
	}
}
