using UnityEngine;
using TNet;

/// <summary>
/// Attached to a pirate ship -- this is the pirate's A.I.
/// </summary>

public class AIShip : TNBehaviour
{
	[System.Serializable]
	public class Target
	{
		public GameUnit unit;
		public Vector3 pos;
		public float sqrDist;
	}

	public enum State
	{
		Combat,
		Forced,
		Escort,
		Capture,
		Recover,
		Repair,
		Assault,
		Follow,
		Idle,
	}

	public State state = State.Idle;
	public GameUnit currentTarget;
	public System.Collections.Generic.List<Target> knownTowns = new System.Collections.Generic.List<Target>();
	public System.Collections.Generic.List<Target> knownBuildings = new System.Collections.Generic.List<Target>();
	public System.Collections.Generic.List<Target> knownHostiles = new System.Collections.Generic.List<Target>();
	public bool thinking = false;
	public bool hasPath = false;
	public bool hostilesNearby = false;
	public bool hostileShipNearby = false;
	[System.NonSerialized] public bool useWater = true;

	[System.NonSerialized] List<Target> mUnused = new List<Target>();
	[System.NonSerialized] GameShip mShip;
	[System.NonSerialized] GameAirShip mAirShip;
	[System.NonSerialized] GameUnit mFollowTarget;
	[System.NonSerialized] SkillRepair mRepair;
	[System.NonSerialized] SkillAirShip mAirSkill;
	[System.NonSerialized] GameSkill[] mSkills;
	[System.NonSerialized] PFQuery mQuery;
	[System.NonSerialized] float mQueryTime = 0f;
	[System.NonSerialized] PlayerItem mCargo;
	[System.NonSerialized] float mExplodeTime = float.MaxValue;
	[System.NonSerialized] bool mIsReefed = false;
	[System.NonSerialized] float mNextCombatPath = 0f;
	[System.NonSerialized] bool mCanRepair = true;
	[System.NonSerialized] Vector3 mNavigationTarget = Vector3.zero;
	[System.NonSerialized] bool mForcedNavigation = false;
	[System.NonSerialized] int mForcedPriority = 0;
	[System.NonSerialized] float mNextSay = 0f;
	[System.NonSerialized] float mNextGreeting = 0f;
	[System.NonSerialized] GamePlayer mControl;

	static Color grey = new Color(0.7f, 0.7f, 0.7f);

	/// <summary>
	/// Whether this ship is owned by the local player. The player keeps control over their ship until they quest anywhere.
	/// </summary>

	public bool isMine
	{
		get
		{
			// Without temporary control, ownership falls back to the network object owner.
			if (mControl == null) return tno.isMine;
			return TNManager.playerID == mControl.netPlayer.id;
		}
	}

	/// <summary>
	/// ID of the player that controls this ship.
	/// </summary>

	public int ownerID
	{
		get
		{
			if (mControl == null) return tno.ownerID;
			return mControl.netPlayer.id;
		}
	}

	/// <summary>
	/// Get or set the player controlling this ship. Null if not set.
	/// </summary>

	public GamePlayer control
	{
		get
		{
			if (mShip == null) return null;
			// The ship's own player takes precedence over temporary control.
			return mShip.player ?? mControl;
		}
		set
		{
			if (mControl != value)
			{
				// AllSaved makes the change reach players who join later.
				tno.Send("Control", TNet.Target.AllSaved, (value != null) ? value.netPlayer.id : -1);
			}
		}
	}

	List<Collider> mHullCols;

	/// <summary>
	/// Sets the control.
	/// </summary>

	[RFC] void Control (int id)
	{
		GamePlayer gp = (id == -1) ? null : GamePlayer.Find(id);

		if (mControl != gp)
		{
			if (gp != null)
			{
				if (gp == GamePlayer.me)
				{
					if (MyPlayer.controlledShip)
					{
						// Only one ship per local player can be controlled. The previous ship is
						// released through its own setter, which also goes over the network.
						MyPlayer.controlledShip.ai.control = null;
						MyPlayer.controlledShip = null;
					}

					mControl = gp;
					MyPlayer.controlledShip = mShip;
				}
				else mControl = gp;
			}
			else
			{
				mControl = null;

				if (MyPlayer.controlledShip == mShip)
					MyPlayer.controlledShip = null;
			}
			// Any player-commanded destination is dropped whenever control changes hands.
			mForcedNavigation = false;
		}
	}

	/// <summary>
	/// Final destination the ship is trying to reach, if any.
	/// </summary>

	public Vector3 pathTarget
	{
		get
		{
			if (mQuery != null) return mQuery.end;
			return (mShip != null) ? mShip.position : transform.position;
		}
	}

	/// <summary>
	/// Target unit that the ship is following, if any.
	/// </summary>

	public GameUnit followTarget
	{
		get
		{
			return mFollowTarget;
		}
		set
		{
			FollowTarget(value, true);
		}
	}

	/// <summary>
	/// Cache the ship references.
	/// </summary>

	void Awake()
	{
		mShip = GetComponent<GameShip>();
		mAirShip = mShip as GameAirShip;
	}

	/// <summary>
	/// Initialize references.
	/// </summary>

	System.Collections.IEnumerator Start()
	{
		state = State.Idle;
		mRepair = GetComponent<SkillRepair>();
		mAirSkill = (mAirShip != null) ? GetComponent<SkillAirShip>() : null;
		mSkills = GetComponents<GameSkill>();

		while (TNManager.isJoiningChannel) yield return null;

		// Random start offsets spread the many ships' updates across different frames. Sight and
		// objectives run every second, movement every 0.2 seconds.
		InvokeRepeating("UpdateSight", Random.Range(0f, 1f), 1f);
		InvokeRepeating("UpdateObjective", Random.Range(0f, 1f), 1f);
		InvokeRepeating("UpdateMovement", Random.Range(0f, 0.2f), 0.2f);
	}

	public void OnKill ()
	{
		if (isMine && mShip != null && mShip.isBoss && mShip.isPlayerClose)
		{
			mShip.AddHudText("Taunt won" + Random.Range(0, 4), Color.white, 3f, true);
		}
	}

	public void OnDeath ()
	{
		if (isMine && mShip != null && mShip.isPlayerClose)
		{
			for (int i = 0, imax = knownHostiles.Count; i < imax; ++i)
			{
				Target t = knownHostiles[i];

				if (t.unit != null && t.unit.isActive && !(t.unit is GameBuilding))
				{
					SaySomethingOnDeath(t.unit, 3f);
					break;
				}
			}
		}
	}

	static System.Comparison<Target> mComp = null;

	/// <summary>
	/// Create or reuse a target.
	/// </summary>

	Target CreateTarget (GameUnit unit)
	{
		// Reuses a pooled target, or allocates one when the pool is empty.
		Target t = mUnused.Pop() ?? new Target();
		t.unit = unit;
		return t;
	}

	/// <summary>
	/// Recycle the specified target reference.
	/// </summary>

	void RecycleTarget (Target t)
	{
		t.unit = null;
		mUnused.Add(t);
	}

	/// <summary>
	/// Clear the targets in the specified list, recycling all their references.
	/// </summary>

	void ClearList (System.Collections.Generic.List<Target> list)
	{
		for (int i = 0, imax = list.Count; i < imax; ++i)
		{
			RecycleTarget(list[i]);
		}
		list.Clear();
	}

	/// <summary>
	/// Add a new target to the list if it's not already there.
	/// </summary>

	void AddTarget (System.Collections.Generic.List<Target> list, GameUnit unit)
	{
		for (int i = 0, imax = list.Count; i < imax; ++i)
		{
			Target t = list[i];
			if (t.unit == unit) return;
		}
		list.Add(CreateTarget(unit));
	}

	/// <summary>
	/// Update the specified list of targets.
	/// </summary>

	void UpdateTargets (System.Collections.Generic.List<Target> list, ref Vector3 myPos)
	{
		// The index advances only when nothing was removed, so no entry is skipped.
		for (int i = 0; i < list.Count; )
		{
			Target t = list[i];

			// && binds tighter than ||. Entries are removed only when the unit is gone, or when it
			// is an inactive ship. Inactive towns and buildings stay listed.
			if (t.unit == null || (t.unit as GameShip) != null && !t.unit.isActive)
			{
				list.RemoveAt(i);
				RecycleTarget(t);
			}
			else
			{
				GameTown town = t.unit as GameTown;
				// Towns are measured by their respawn position rather than their unit position.
				t.pos = (town != null) ? town.respawnPos : t.unit.position;
				t.sqrDist = GameTools.GetFlatSqrDistance(t.pos, myPos);
				++i;
			}
		}
		// The comparison delegate is created once and shared by all instances, so each sort avoids
		// a new allocation.
		if (mComp == null) mComp = new System.Comparison<Target>(SortByDistance);
		list.Sort(mComp);
	}

	/// <summary>
	/// Sort by distance to target.
	/// </summary>

	static int SortByDistance (Target a, Target b)
	{
		if (a.sqrDist < b.sqrDist) return -1;
		if (a.sqrDist > b.sqrDist) return 1;
		return 0;
	}

	/// <summary>
	/// Update AI sight. Updates are spread out to balance CPU usage, so check GameBuilding's Start() for more info.
	/// List of known towns has to be complete list all the time to avoid flying into town portals.
	/// </summary>

	void UpdateKnownLists (GameUnit updateTarget, ref Vector3 myPos)
	{
		float time = Time.time;
		List<GameUnit> visibles = updateTarget.sightRangeList;
		List<GameUnit> enemies = updateTarget.weaponsRangeList;

		for (int i = 0; i < visibles.size; ++i)
		{
			GameUnit gu = visibles[i];

			GameTown gt = gu as GameTown;

			if (gt != null)
			{
				AddTarget(knownTowns, gt);
			}
			else
			{
				GameBuilding gb = gu as GameBuilding;

				if (gb != null)
				{
					AddTarget(knownBuildings, gb);

					if (gb.canBeAttacked && gb.isActive && GameConfig.GetReaction(mShip, gb) == GameConfig.Reaction.Hostile)
					{
						AddTarget(knownHostiles, gb);
						// The nearby flags are set only from this ship's own sight, not from
						// allies'.
						if (mShip == updateTarget) hostilesNearby = true;
					}
				}
				else
				{
					GameShip gs = gu as GameShip;
					if (gs == null || !gs.isActive || !gs.canBeAttacked) continue;

					if (enemies.Contains(gs))
					{
						if (state == State.Idle && mShip == updateTarget && GameConfig.GetReaction(updateTarget, gs) != GameConfig.Reaction.Hostile)
						{
							// Adversary ships always count as tier 3, whatever their boss tier.
							int myTier = (mShip.adversary == 0) ? mShip.bossTier : 3;
							int otherTier = (gs.adversary == 0) ? gs.bossTier : 3;

							if (GameZone.challengeLevel > 3 && mFollowTarget == null && gs.player == null && gs.followerCount < 2 && gs.isMine)
							{
								if (otherTier > myTier)
								{
									// This is so that higher-tier ships don't turn off followers, if any
									if (gs.GetComponent<AIShip>().followTarget == null)
										FollowTarget(gs, true);
								}
								else
								{
									float f = GameConfig.challengeScale;

									// The kill lead needed shrinks as challenge scale rises. At f
									// = 0.75 the other ship needs more than 3 kills above ours.
									if (f > 0.5f && gs.killCount > mShip.killCount + Mathf.Lerp(6f, 2f, f) && gs.GetComponent<AIShip>().followTarget == null)
										FollowTarget(gs, true);
								}
							}
						}

						if (GameConfig.GetReaction(updateTarget, gs) == GameConfig.Reaction.Hostile)
						{
							AddTarget(knownHostiles, gs);

							if (mShip == updateTarget)
							{
								hostilesNearby = true;
								hostileShipNearby = true;

								if (mNextGreeting < time && mShip.isPlayerClose)
								{
									if (mShip.adversary == 0)
									{
										// Unprompted insults are aimed only at player ships other
										// than the one being followed.
										if (isMine && gs != null && mFollowTarget != gs && (gs.player != null || mFollowTarget == gs))
										{
											if (PrepareToSpeak())
												SayRandomInsult(gs, 3f);
										}
									}
									else if (mShip.adversary == MyPlayer.id && MyPlayer.myShip == gs)
									{
										// Meeting the adversary sets both speech timers itself
										// instead of going through PrepareToSpeak.
										mNextSay = time + Random.Range(10f, 30f);
										mNextGreeting = time + Random.Range(50f, 70f);

										if (MyPlayer.Get<bool>("adversaryMet"))
										{
											mShip.AddHudText(Localization.Format("Adversary" + Random.Range(0, 3), TNManager.playerName), Color.white, 4f, false);
										}
										else
										{
											// The first meeting is stored in the player's saved
											// data, so later meetings use the other lines.
											TNManager.playerDataNode.SetChild("adversaryMet", true);
											MyPlayer.saveNeeded = true;
											mShip.AddHudText(Localization.Format("Adversary", TNManager.playerName), Color.white, 4f, false);
										}
									}
								}
							}
						}
						else if (mShip == updateTarget && isMine && mShip.isPlayerClose && !mShip.enemiesNearby && mNextGreeting < time && mFollowTarget != gs)
						{
							if ((gs.player != null || mFollowTarget == gs))
								SaySomeGreeting(gs);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Say some random greeting to the target.
	/// </summary>

	void SaySomeGreeting (GameShip target)
	{
		PrepareToSpeak();

		string msg = null;

		// When greeting the player, offer a piece of intel that's relevant to them
		if (target.player != null && target.player == GamePlayer.me)
		{
			// The higher the reputation with a faction, the more likely it is to give out useful information
			int rank = MyPlayer.GetReputationRank(mShip.factionID);

			if (rank > 0)
			{
				// The chance grows with reputation rank. Rank 10 gives 0.1 + 0.15 = 0.25.
				float val = 0.1f + (rank * 0.015f);

				if (val > 0f && Random.value < val)
				{
					if (Random.value < 0.5f)
					{
						msg = GameConfig.GetRandomProductionInfo();
						if (string.IsNullOrEmpty(msg)) msg = GameConfig.GetRandomDemandInfo();
					}
					else
					{
						msg = GameConfig.GetRandomDemandInfo();
						if (string.IsNullOrEmpty(msg)) msg = GameConfig.GetRandomProductionInfo();
					}

					if (!string.IsNullOrEmpty(msg))
					{
						UIChat.Add(name + ": " + msg, grey);
					}
				}
			}
		}

		if (string.IsNullOrEmpty(msg)) msg = GameConfig.GetRandomGreeting(target.name);

		if (!string.IsNullOrEmpty(msg))
		{
			mShip.AddHudText(msg, Color.white, 4f, false);
		}
	}

	/// <summary>
	/// Utility function that returns 'true' if it's a good time to say something to the target, also if prepares the speech counter.
	/// </summary>

	public bool PrepareToSpeak ()
	{
		float time = Time.time;

		if (mNextSay < time + 5f)
		{
			mNextSay = time + Random.Range(10f, 30f);
			mNextGreeting = time + Random.Range(50f, 70f);
			return true;
		}
		return false;
	}

	/// <summary>
	/// For inter-pirate interaction.
	/// </summary>

	public void SayRandomInsult (GameShip target, float duration)
	{
		string msg = GameConfig.GetRandomInsult(target.name);
		if (!string.IsNullOrEmpty(msg)) mShip.AddHudText(msg, Color.white, duration, false);
	}

	/// <summary>
	/// For inter-pirate interaction.
	/// </summary>

	public void SayRandomFear (GameShip target, float duration)
	{
		string msg = GameConfig.GetRandomFearExclamation(target.name);
		if (!string.IsNullOrEmpty(msg)) mShip.AddHudText(msg, Color.white, duration, false);
	}

	/// <summary>
	/// For inter-pirate interaction.
	/// </summary>

	public void SayRandomEncouragement (GameShip target, float duration)
	{
		string msg = GameConfig.GetRandomEncouragement(target.name);
		if (!string.IsNullOrEmpty(msg)) mShip.AddHudText(msg, Color.white, duration, false);
	}

	/// <summary>
	/// For inter-pirate interaction.
	/// </summary>

	public void SayRandomHealThanks (GameShip source, float duration)
	{
		string msg = GameConfig.GetRandomHealThanks(source.name);
		if (!string.IsNullOrEmpty(msg)) mShip.AddHudText(msg, Color.white, duration, false);
	}

	/// <summary>
	/// For narrating basic death scenes.
	/// </summary>

	public void SaySomethingOnDeath (GameUnit target, float duration)
	{
		string msg = GameConfig.GetRandomDeathCry(target.name);
		if (!string.IsNullOrEmpty(msg)) mShip.AddHudText(msg, Color.white, duration, false);
	}

	/// <summary>
	/// Update our list of known hostiles.
	/// </summary>

	void UpdateSight ()
	{
		if (!mShip || !mShip.isActive) return;

		Vector3 myPos = mShip.position;

		// Hostiles are rebuilt on every sight tick. Towns and buildings accumulate across ticks
		// and are only pruned.
		ClearList(knownHostiles);
		hostilesNearby = false;
		hostileShipNearby = false;

		// A ship that cannot be attacked gathers no new sightings, but its existing lists are
		// still refreshed and sorted below.
		if (mShip.canBeAttacked)
		{
			for (int i = 0; i < GameBuilding.list.size; ++i)
			{
				GameBuilding gb = GameBuilding.list[i];
				// Sight is shared across the faction. Every active same-faction building and
				// attackable ship contributes what it sees.
				if (gb && gb.factionID == mShip.factionID && gb.isActive) UpdateKnownLists(gb, ref myPos);
			}

			for (int i = 0; i < GameShip.list.size; ++i)
			{
				GameShip gs = GameShip.list[i];
				if (gs && gs.factionID == mShip.factionID && gs.isActive && gs.canBeAttacked) UpdateKnownLists(gs, ref myPos);
			}
		}

		UpdateTargets(knownTowns, ref myPos);
		UpdateTargets(knownBuildings, ref myPos);
		UpdateTargets(knownHostiles, ref myPos);
	}

	/// <summary>
	/// We're in combat. Move towards the hostile target, or stop the ship if it's already in range.
	/// </summary>

	void UpdateMovement ()
	{
		// Players control ships they own; ships can be also autonomous
		if (mControl && mControl.ship == null) return;

		// When repair is in place and it's active, the skill will handle altering ship's position
		if (mRepair != null && mCanRepair && GameSkill.activeSkill == mRepair)
			return;

		// This is updated before the ownership check, so every client sees hasPath.
		hasPath = (mQuery != null);

		// Only allow processing on the machine that creates this aiShip... usually the host
		if (!isMine || !mShip || !mShip.isActive) return;

		Vector3 myPos = mShip.position;
		int targetCount = knownHostiles.Count;
		List<GameUnit> weaponsRange = mShip.weaponsRangeList;

		if (hostilesNearby && targetCount > 0 && mShip.canBeAttacked)
		{
			float speedMul = 1f;
			bool engageTarget = false;

			for (int i = 0, imax = weaponsRange.size; i < imax; ++i)
			{
				GameUnit gu = weaponsRange[i];

				// If the target has been lost or is not an enemy, don't engage
				if (gu == null || !gu.isActive || !gu.canBeAttacked)
					continue;

				if (GameConfig.GetReaction(gu, mShip) != GameConfig.Reaction.Hostile)
					continue;

				// If a non-ship target is near, don't engage ships
				bool gsTarget = (gu as GameShip) != null;
				if (hostileShipNearby && !gsTarget)
					continue;

				if (state != State.Combat)
				{
					// Resetting the timer lets the first combat path request go out immediately.
					mNextCombatPath = 0f;
					state = State.Combat;
					ClearPath();
				}

				// Make the target our priority
				Vector3 targetPos = gu.position;
				Vector3 delta = targetPos - myPos;
				delta.y = 0f;

				// We're standing right on top of the target, for some reason -- do nothing
				float dist = delta.magnitude;
				// This also prevents dividing by a near-zero distance in the normalisation below.
				if (dist < 0.01f) continue;

				delta *= (1f / dist);
				currentTarget = gu;

				if (dist > 10f)
				{
					// If the target is too far, the ship is allowed to go towards it
					if (mNextCombatPath < Time.time)
					{
						mNextCombatPath = Time.time + Random.Range(0.8f, 1.2f);
						// If the target is marked unreachable, the next unit in weapons range is
						// tried.
						if (!MoveIfPossible(targetPos)) continue;
					}
					else break;
				}
				else
				{
					// Avoid obstacles when performing the attack
					ClearPath();
				}

				if (mQuery == null)
				{
					Vector3 myForward = mShip.forward;
					Vector3 left = Vector3.Cross(delta, Vector3.up);
					// The perpendicular is flipped to the side the ship already faces, so circling
					// starts without a U-turn.
					if (Vector3.Dot(myForward, left) < 0f) left = -left;

					// Higher targets give a smaller radius. A target at y = 4 gives 8 - 2 = 6.
					// Ships always use 6 as the minimum distance, while other targets use this
					// radius.
					float speed = 8f - targetPos.y * 0.5f;
					float minDist = gsTarget ? 6f : speed;

					// Don't slow down if we're poisoned or inflamed, or if weapons are not a factor
					bool dontBrake = mShip.HasBuff<BuffPoison>() || mShip.HasBuff<BuffInferno>();

					// Don't move forward if we're going at the target backwards, for some reason
					bool moveBackwards = (mShip.isReefed || mShip.lastReefedTime + 3f > Time.time) &&
						Vector3.Dot(mShip.flatForward, mShip.collisionDirection) > 0f;

					if (!dontBrake)
						speedMul = Mathf.Lerp(speedMul * (gsTarget ? 0.35f : 0f), speedMul, Mathf.Clamp01((dist - speed) * 0.25f));

					if (dist < minDist)
					{
						// Inside the minimum distance, heading blends from circling (left) towards
						// backing away. It is fully away at 6.67 m inside, or less if the throttle
						// is reduced.
						delta = Vector3.Slerp(left, -delta, speedMul * Mathf.Clamp01((minDist - dist) * 0.15f));
					}
					else
					{
						// Outside the minimum distance, heading blends from circling towards the
						// target. It is fully towards the target 4 m beyond, scaled by the
						// throttle.
						delta = Vector3.Slerp(left, delta, speedMul * Mathf.Clamp01((dist - minDist) * 0.25f));
					}

					// Only non-ship targets can bring the ship to a full brake, and only once the
					// throttle is essentially zero.
					mShip.brake = (!gsTarget && speedMul < 0.01f);

					float worldAngle = Vector3.Angle(myForward, delta);
					Vector3 cross = Vector3.Cross(myForward, Vector3.up);

					// The angle is made signed. Vector3.Angle alone gives only 0..180 and cannot
					// tell left from right.
					if (Vector3.Dot(cross, delta) > 0f)
						worldAngle = -worldAngle;

					// Steering saturates at ±1 once the heading error reaches 45 degrees.
					mShip.baseSteerPower = Mathf.Clamp(worldAngle / 45f, -1f, 1f);
					mShip.baseEnginePower = moveBackwards ? -1f : speedMul;
					engageTarget = true;
				}
				break;
			}

			if (engageTarget) return;
		}

		// We have no path left -- we're done
		if (mQuery == null)
		{
			mShip.baseEnginePower = 0f;
			mShip.baseSteerPower = 0f;
			// While hostiles are around, the ship is left free to drift instead of braking.
			if (!hostilesNearby) mShip.brake = true;
			return;
		}

		if (state == State.Follow || state == State.Escort)
		{
			// Stops within 5 m (25 = 5²) of the followed or escorted unit.
			if (currentTarget != null && GameTools.GetFlatSqrDistance(myPos, currentTarget.position) < 25f)
			{
				mShip.baseEnginePower = 0f;
				mShip.brake = true;
				return;
			}
		}

		// Try to find the closest node to the current position
		int currentNode = mQuery.GetClosestIndex(myPos);

		// Offset the node by one plus speed in meters-per-second to add some foresight
		currentNode += 1 + Mathf.RoundToInt(Mathf.Max(0f, mShip.currentSpeed) * 0.5f);

		// Set the target position to the current node's position
		PFNode node = mQuery.GetNode(currentNode);

		if (node != null)
		{
			float dist = mShip.SteerAndMoveTowards(node.pos, false);

			if (state == State.Idle && mShip.isUndiscoveredQuestUnit)
			{
				// When idle, a quest ship that has not been discovered yet moves at half engine
				// power.
				mShip.baseEnginePower *= 0.5f;
			}

			// dist is measured to the look-ahead node, not the final destination.
			if (mForcedNavigation && dist < 2f)
			{
				CancelNavigation();
			}
		}
		else ClearPath();
	}

	// Whether this ship is allowed to capture towns and buildings
	public bool canCapture { get { return mShip != null && mShip.canBeAttacked && mShip.adversary == 0 && (mShip.factionID != 0 || GameZone.challengeLevel > 0) && !mShip.isUndiscoveredQuestUnit; } }

	/// <summary>
	/// Delayed swapping of physics materials on errant vehicles.
	/// </summary>

	void DelayedSwap ()
	{
		// Skipped if the ship stopped being reefed during the 5-second delay.
		if (mIsReefed && isMine)
		{
			SwapMaterial(true);
			// Others only, because the local call above has already applied the swap.
			tno.Send("SwapMaterial", TNet.Target.Others, true);
		}
	}

	/// <summary>
	/// Swap physics materials on errant vehicles.
	/// </summary>

	[RFC] protected void SwapMaterial (bool swap)
	{
		if (mHullCols == null)
		{
			// Before the first swap, there are no cached colliders and nothing to restore.
			if (!swap) return;

			mHullCols = new List<Collider>();
			Collider[] cols = GetComponentsInChildren<Collider>();

			foreach (Collider c in cols)
			{
				if (c.isTrigger) continue;
				if (c.sharedMaterial == null) continue;

				// Only solid colliders using the hull material are cached. The list is built once
				// and reused for both directions.
				if (c.sharedMaterial == Drararix.GamePrefabs.instance.hullMat)
					mHullCols.Add(c);
			}
		}

		for (int i = 0; i < mHullCols.size; ++i)
		{
			Collider col = mHullCols[i];
			col.material = swap ? Drararix.GamePrefabs.instance.noFrictionMat : Drararix.GamePrefabs.instance.hullMat;
		}
	}

	/// <summary>
	/// Update the current objective.
	/// </summary>

	void UpdateObjective ()
	{
		// Players control ships they own; ships can be also autonomous
		if (thinking || !isMine || !mShip || !mShip.isActive) return;
		CleanupUnreachableList();

		// Players control their own ships. Non-player-owned ships can still be under some AI activity.
		if (mControl && mControl.ship == null) return;

		bool combat = (hostilesNearby || mShip.enemiesNearby);

		if (combat)
		{
			Fly();
			state = State.Combat;

			if (mNextSay < Time.time && mShip.isPlayerClose)
			{
				for (int i = 0, imax = knownHostiles.Count; i < imax; ++i)
				{
					Target t = knownHostiles[i];

					if (t.unit && t.unit.isActive)
					{
						GameShip gs = t.unit as GameShip;

						if (gs != null && mFollowTarget != gs && (gs.player != null || mFollowTarget == gs))
						{
							if (PrepareToSpeak())
							{
								if (mShip.health < 0.5f) SayRandomFear(gs, 3f);
								else SayRandomInsult(gs, 3f);
							}
							break;
						}
					}
				}
			}
		}
		else state = State.Idle;

		// Remove ourselves from a target's follower list if we're no longer following it
		if (mFollowTarget && mFollowTarget.player == null)
		{
			AIShip follower = mFollowTarget.GetComponent<AIShip>();
			if (follower && follower.followTarget == mShip)
				FollowTarget(null, true);
		}

		// This local shadows the field. The field opts in, but the ship must also own a water
		// skill.
		bool useWater = false;

		if (this.useWater)
		{
			// Check whether the ship has a water skill
			for (int i = 0; i < mSkills.Length; ++i)
			{
				if (mSkills[i] is SkillWater)
				{
					useWater = true;
					break;
				}
			}
		}

		for (int i = 0; i < mSkills.Length; ++i)
		{
			GameSkill sk = mSkills[i];
			if (sk.isOnCooldown || !sk.isUsable) continue;

			if (sk is SkillWater)
			{
				if (!useWater) continue;

				// Use a water skill on an ally with low health
				float minHealth = 1f;
				GameUnit minUnit = null;

				// Out of this ship's visible units, find the most suited target to use this skill on
				float minPlayerHealth = 1f;
				GameUnit minPlayerUnit = null;

				List<GameUnit> visible = mShip.sightRangeList;

				for (int v = 0, vmax = visible.size; v < vmax; ++v)
				{
					GameUnit u = visible[v];

					// We don't care about non-ships
					if (u == null || !(u is GameShip)) continue;

					// If it's an enemy, we don't care either
					if (GameConfig.GetReaction(u, mShip) == GameConfig.Reaction.Hostile)
						continue;

					float hp = u.health;

					// Only help units under a certain HP
					if (hp > 0.6f || !sk.CanUse(u.position))
						continue;

					// Always prioritize player ships
					if (u.player != null)
					{
						if (hp < minPlayerHealth)
						{
							minPlayerHealth = hp;
							minPlayerUnit = u;
						}
					}
					else if (hp > 0.2f && hp < minHealth)
					{
						minHealth = hp;
						minUnit = u;
					}
				}

				float myHealth = mShip.health;

				// The ship heals itself only if it is lower than the best NPC candidate. A player
				// candidate still wins below.
				if (myHealth < 0.6f && myHealth < minHealth)
				{
					minUnit = mShip;
					minHealth = myHealth;
				}

				GameUnit gu = (minPlayerUnit != null) ? minPlayerUnit : minUnit;

				// The skill is used first. A line is spoken only when the target was another ship,
				// and then only half the time.
				if (gu != null && sk.Use(gu) && gu != mShip && Random.value < 0.5f && PrepareToSpeak())
					SayRandomEncouragement(gu as GameShip, 3f);
			}
			else if (sk.type == GameSkill.SkillType.Combat && hostilesNearby)
			{
				int targetCount = knownHostiles.Count;

				for (int b = 0; b < targetCount; ++b)
				{
					Target t = knownHostiles[b];

					if (t.unit == null || !t.unit.isActive || !t.unit.canBeAttacked) continue;

					if (useWater && mFollowTarget != null && mFollowTarget.player != null &&
						GameConfig.GetReaction(mShip, mFollowTarget) != GameConfig.Reaction.Hostile)
					{
						// While escorting a non-hostile player with water available, these three
						// skills are not used on hostiles.
						if (sk is SkillMortar || sk is SkillInferno || sk is SkillPoison)
							continue;
					}
					
					// Hostiles are sorted by distance, so the closest in-range one that accepts
					// the skill is hit.
					if (!sk.IsCloseEnoughSqr(t.sqrDist)) continue;
					if (!sk.Use(t.unit)) continue;
					break;
				}
			}
		}
		// If we're no longer reefed and no part of the ship is broken, swap the hull materials back to normal
		if (mIsReefed && !mShip.isReefed)
		{
			// The restore runs locally and is then sent to the others, cancelling any swap still
			// pending.
			mIsReefed = false;
			CancelInvoke("DelayedSwap");
			SwapMaterial(false);
			tno.Send("SwapMaterial", TNet.Target.Others, false);
		}
		else if (mShip.isReefed != mIsReefed && !hostilesNearby)
		{
			mIsReefed = mShip.isReefed;

			if (mIsReefed)
			{
				mExplodeTime = Time.time + 20f;
				Invoke("DelayedSwap", 5f);
			}
			else CancelInvoke("DelayedSwap");
		}

		// Combat skips every later objective. Movement handles combat itself.
		if (state == State.Combat) return;

		// If this ship is reefed and has a path, self-destruct if it's been reefed for too long
		if (mIsReefed && hasPath && mExplodeTime < Time.time)
		{
			// The timer is re-armed so the damage repeats every 20 seconds while the ship stays
			// reefed with a path.
			currentTarget = null;
			mExplodeTime = Time.time + 20f;
			ClearPath();
			mShip.AdjustHP(-1f, 0f, null, 1f);
			return;
		}
		
		// Repair is more important than following -- this way pirates can repair their ship
		if (mRepair != null && mCanRepair)
		{
			if (mRepair.skillTarget != null)
			{
				// An active repair keeps pushing the self-destruct timer back.
				if (mIsReefed) mExplodeTime = Time.time + 20f;
				return;
			}

			if (mShip.canRepairSelf)
			{
				if (isFlying)
				{
					// If we're flying, first thing we need to do is land
					if (Land())
					{
						ClearPath();
						mShip.brake = true;
						return;
					}
				}
				else
				{
					ClearPath();
					mShip.brake = true;
					currentTarget = mShip;
					state = State.Repair;
					mRepair.StartRepairs(mShip.id);
					if (mIsReefed) mExplodeTime = Time.time + 20f;
					return;
				}
			}
		}

		// If we have an adversary, we should be chasing them
		if (mShip.adversary != 0 && !mShip.isPlayerClose)
		{
			// This does not return. Escort below still overrides it, and forced navigation then
			// uses the adversary's position.
			GamePlayer adversary = GamePlayer.Find(mShip.adversary);

			if (adversary != null && adversary.ship != null && adversary.ship.isActive)
			{
				currentTarget = adversary.ship;
				mNavigationTarget = adversary.ship.position;
				mForcedNavigation = true;
			}
		}

		// If we have a target to escort, proceed to escort it
		if (mFollowTarget)
		{
			Vector3 escortPos = mFollowTarget.position;

			if (IsReachable(escortPos))
			{
				state = State.Escort;
				currentTarget = mFollowTarget;

				if (GameTools.GetFlatDistance(mShip.position, escortPos) > 10f)
					MoveTo(escortPos);

				return;
			}
		}

		// Player commands the ship to go somewhere
		if (mForcedNavigation)
		{
			// Forced navigation ends within 4 m (16 = 4²).
			if (Vector3.SqrMagnitude(mNavigationTarget - mShip.position) < 16f)
			{
				mForcedNavigation = false;
			}
			else if (MoveIfPossible(mNavigationTarget))
			{
				state = State.Forced;
				return;
			}
		}

		// If no hostiles are nearby let's see if we have any repairs to do
		if (mCanRepair && mRepair != null)
		{
			if (ProximityRepair())
				return;
		}

		// From here on, any state other than Idle means an objective was chosen.
		state = State.Idle;

		// Attempt to capture idle/available known towns
		if (canCapture)
		{
			List<GameUnit> visibles = mShip.sightRangeList;

			for (int i = 0; i < visibles.size; ++i)
			{
				GameUnit gu = visibles[i];
				if (gu == null || gu as GameShip != null) continue;

				Capturable c = gu.GetComponent<Capturable>();
				if (c == null || !c.CanBeCapturedBy(mShip.factionID)) continue;
				
				GameConfig.Reaction reaction = GameConfig.GetReaction(mShip, gu);

				if (reaction == GameConfig.Reaction.Hostile)
				{
					// Try to capture immediately if the capturable is close enough
					if (c.IsClose(mShip))
					{
						currentTarget = gu;
						state = State.Capture;
						ClearPath();
						Land();
						break;
					}
					// Otherwise move towards it
					else
					{
						GameTown gt = gu as GameTown;
						Vector3 dest = (gt != null) ? gt.respawnPos : gu.position;

						if (MoveIfPossible(dest))
						{
							currentTarget = gu;
							state = State.Capture;
							break;
						}
					}
				}
				else if (reaction == GameConfig.Reaction.Friendly && c.control < 1f)
				{
					bool allyNearby = false;
					List<GameUnit> nearby = gu.sightRangeList;

					for (int n = 0; n < nearby.size; ++n)
					{
						GameUnit bu = nearby[n];

						if (bu != null && bu.isActive && bu.factionID == mShip.factionID)
						{
							allyNearby = true;
							break;
						}
					}

					if (allyNearby)
					{
						if (c.IsClose(mShip))
						{
							currentTarget = gu;
							state = State.Recover;
							ClearPath();
							Land();
							break;
						}
						// Otherwise move towards it
						else
						{
							GameTown gt = gu as GameTown;
							Vector3 dest = (gt != null) ? gt.respawnPos : gu.position;

							if (MoveIfPossible(dest))
							{
								currentTarget = gu;
								state = State.Recover;
								break;
							}
						}
					}
				}
			}
			if (state != State.Idle) return;
		}
		
		currentTarget = null;

		float balance = 0f;
		float dist = 0f;

		{
			balance = mShip.soloBalanceOfPower;
			// The search radius grows with challenge level and caps at level 13. Level 0 gives 25
			// m, and level 13 or above gives 25 + 45.5 = 70.5 m. The value is squared below for
			// comparison with squared distances.
			dist = 25f + Mathf.Min(13, GameZone.challengeLevel) * 3.5f;
			dist *= dist;
		}

		Vector3 myPos = mShip.position;

		// If idle, see if we have any targets to go capture
		if (state == State.Idle && knownTowns.Count != 0)
		{
			for (int i = 0; i < knownTowns.Count; ++i)
			{
				Target t = knownTowns[i];

				if (t.unit == null) continue;
				CapturableTown town = t.unit.GetComponent<CapturableTown>();
				if (town == null || !town.CanBeCapturedBy(mShip.factionID)) continue;

				// Don't go after the distant targets
				if (Vector3.SqrMagnitude(myPos - t.pos) > dist) continue;

				GameConfig.Reaction reaction = GameConfig.GetReaction(mShip, t.unit);

				if (reaction == GameConfig.Reaction.Hostile)
				{
					// Don't try to attack if we can't attack
					if (!canCapture) continue;

					// If the ally's balance of power is high enough, try to help the ally first
					if (GameZone.challengeLevel > 8 || t.unit.alliedBalanceOfPower - balance < 5f)
					{
						// Check if there are any defenders of the town nearby
						if (t.unit.friendsNearby)
						{
							List<GameUnit> nearby = t.unit.sightRangeList;

							for (int u = 0; u < nearby.size; ++u)
							{
								GameUnit nu = nearby[u];
								if (nu == null || !nu.isActive || nu as GameShip != null) continue;

								if (nu.factionID == t.unit.factionID && nu.canBeAttacked)
								{
									Vector3 dest = nu.position;

									if (MoveIfPossible(dest))
									{
										state = State.Assault;
										currentTarget = nu;
										break;
									}
								}
							}
							// A defender path was found, so the town loop stops. Otherwise the
							// town itself is targeted next.
							if (state != State.Idle) break;
						}

						if (MoveIfPossible(t.pos))
						{
							currentTarget = t.unit;
							state = State.Capture;
							break;
						}
					}
				}
				else if (reaction == GameConfig.Reaction.Friendly && town.control < 1f && !t.unit.friendsNearby)
				{
					bool allyNearby = false;
					List<GameUnit> nearby = t.unit.sightRangeList;

					for (int n = 0; n < nearby.size; ++n)
					{
						GameUnit bu = nearby[n];

						if (bu != null && bu.isActive && bu.factionID == mShip.factionID)
						{
							allyNearby = true;
							break;
						}
					}

					if (allyNearby && MoveIfPossible(t.pos))
					{
						currentTarget = t.unit;
						state = State.Recover;
						break;
					}
				}
			}
		}

		if (mCanRepair && state == State.Idle && knownBuildings.Count != 0)
		{
			for (int i = 0; i < knownBuildings.Count; ++i)
			{
				Target t = knownBuildings[i];

				if (t.unit == null) continue;

				if (Vector3.SqrMagnitude(myPos - t.pos) > dist) continue;
				if (!IsReachable(t.pos)) continue;

				GameConfig.Reaction reaction = GameConfig.GetReaction(mShip, t.unit);
				CapturableBuilding capturable = t.unit.GetComponent<CapturableBuilding>();

				if (reaction == GameConfig.Reaction.Hostile)
				{
					if (!canCapture || capturable == null || !capturable.CanBeCapturedBy(mShip.factionID)) continue;

					if (t.unit.alliedBalanceOfPower - balance < 5f && MoveIfPossible(t.pos))
					{
						state = State.Capture;
						currentTarget = t.unit;
						break;
					}
				}
				else if (reaction == GameConfig.Reaction.Friendly)
				{
					// If an ally building has capturable status and it's not owned by us, target it
					if (capturable != null && capturable.control < 1f && capturable.CanBeCapturedBy(mShip.factionID))
					{
						if (MoveIfPossible(t.pos))
						{
							state = State.Recover;
							currentTarget = t.unit;
							break;
						}
					}
					else if (!t.unit.enemiesNearby && !t.unit.isInCombat && t.unit.CanBeRepairedBy(mShip) && MoveIfPossible(t.pos))
					{
						state = State.Repair;
						currentTarget = t.unit;
						break;
					}
				}
			}
		}

		// Nothing to do -- fly to a random location
		if (state == State.Idle)
		{
			Fly();

			// Attempt to attack enemies nearby as long as they're reasonably close
			if (mShip.factionID != 0 || GameZone.challengeLevel > 4)
			{
				if (knownHostiles.Count > 0)
				{
					Target t = knownHostiles[0];

					// Only the closest hostile is considered, because the list is sorted.
					if (t.unit && t.unit.isActive && GameTools.GetFlatSqrDistance(t.unit.position, mShip.position) < dist &&
						t.unit.alliedBalanceOfPower - balance < 5f)
					{
						Vector3 dest = t.unit.position;

						if (MoveIfPossible(dest))
						{
							state = State.Assault;
							currentTarget = t.unit;
							return;
						}
					}
				}
			}

			if (mQuery == null)
			{
				currentTarget = null;
				// Picks a random point within ±120 on x and z, snapped below to the closest valid
				// node.
				Vector3 dest = new Vector3(Random.Range(-120f, 120f), 0f, Random.Range(-120f, 120f));
				PFNode node = Pathfinding.instance.FindClosestValidNode(dest, float.MinValue, -3f, true, true, false);
				if (node == null) return;
				MoveIfPossible(node.pos);
			}
			else MoveIfPossible(mQuery.end);
		}
		else if (mQuery != null) MoveIfPossible(mQuery.end);
	}

	/// <summary>
	/// Take off, if possible.
	/// </summary>

	bool Fly ()
	{
		// Players control ships they own; ships can be also autonomous
		if (mControl && mControl.ship == null) return false;

		// Take-off requires the air skill to be usable, not only present.
		if (mAirSkill != null && !mAirShip.isFlying && mAirSkill.isUsable)
		{
			mAirShip.isFlying = true;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Whether the ship is flying.
	/// </summary>

	bool isFlying { get { return mAirSkill != null && mAirShip.isFlying; } }

	/// <summary>
	/// Whether the ship can land.
	/// </summary>

	bool canLand { get { return mAirSkill != null && mAirShip.isFlying && mAirSkill.isUsable; } }

	/// <summary>
	/// Attempt to land as soon as possible.
	/// </summary>

	bool Land ()
	{
		// Players control ships they own; ships can be also autonomous
		if (mControl && mControl.ship == null) return false;

		if (canLand)
		{
			mAirShip.isFlying = false;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Attempt to repair units in close proximity.
	/// </summary>

	bool ProximityRepair ()
	{
		List<GameUnit> visibles = mShip.sightRangeList;

		for (int i = 0; i < visibles.size; ++i)
		{
			GameUnit gu = visibles[i];
			if (!gu) continue;

			if (!gu.enemiesNearby && !gu.isInCombat && gu.CanBeRepairedBy(mShip))
			{
				currentTarget = gu;
				Vector3 pos = gu.position;

				if (mRepair.IsCloseEnough(pos))
				{
					if (canLand)
					{
						if (Land())
						{
							ClearPath();
							mShip.brake = true;
							state = State.Repair;
							return true;
						}
						return false;
					}
					else
					{
						ClearPath();
						mShip.brake = true;
						state = State.Repair;
						mRepair.StartRepairs(gu.id);
						return true;
					}
				}
				else if (MoveIfPossible(pos))
				{
					state = State.Repair;
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Move the ship to the target position, if it's reachable.
	/// </summary>

	bool MoveIfPossible (Vector3 target)
	{
		if (IsReachable(target))
		{
			MoveTo(target);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Destination that could not be reached, remembered until it expires.
	/// </summary>

	class Unreachable
	{
		public Vector3 target;
		public float expiration;
	}

	/// <summary>
	/// Move the ship to the target position.
	/// </summary>

	bool MoveTo (Vector3 target)
	{
		if (!thinking && mShip && mShip.isActive)
		{
			// If we're within 3 meters of the target, do nothing
			if (GameTools.GetFlatSqrDistance(target, mShip.position) < 9f)
			{
				// Within 3 m (9 = 3²) the move counts as done. The path is dropped and the ship
				// tries to land.
				ClearPath();
				Land();
				return true;
			}

			// Only recalculate the path to that position if needed
			if (mQuery != null)
			{
				// An existing path is kept instead of re-queried for 1 second when another ship is
				// near, and 5 seconds otherwise.
				if (mQueryTime + (mShip.shipNearby ? 1f : 5f) > Time.time)
				{
					return true;
				}
			}

			// While true, UpdateObjective and MoveTo both do nothing. This stops a second query
			// from starting until the callback below clears it.
			thinking = true;

			PFObstacle obs = mShip.obstacle;

			// Our own obstacle is disabled while the path is being calculated
			Pathfinding.instance.CreateQuery(mShip.position, target, float.MinValue, mShip.effectiveClearance, delegate(bool active)
			{
				// The ship's own obstacle is switched off only while the query runs, so the search
				// does not treat the ship as blocking its own start.
				if (active) obs.Deactivate();
				else obs.Reactivate();
			}, delegate(PFQuery q)
			{
				mQueryTime = Time.time;
				thinking = false;
				ClearPath();

				// The path search ends at the nearest point it can reach. If that point is more
				// than 8 m (64 = 8²) from the request, the target is remembered as unreachable for
				// 20 seconds and the query is dropped.
				if (GameTools.GetFlatSqrDistance(target, q.end) > 64f)
				{
					Unreachable un = mUnusedUnreachable.Pop() ?? new Unreachable();
					un.target = target;
					un.expiration = Time.time + 20f;
					mUnreachable.Add(un);
				}
				else mQuery = q;

				hasPath = (mQuery != null);
				// thinking is already false here, so this re-run of the objective acts on the new
				// path at once instead of waiting up to a second for the next scheduled tick.
				UpdateObjective();

			}, false);
		}
		// A newly queued query also returns false. MoveIfPossible reports true regardless of this
		// result.
		return false;
	}

	[System.NonSerialized] List<Unreachable> mUnreachable = new List<Unreachable>();
	/// <summary>
	/// The recycled-entry pool is static and shared by every AIShip.
	/// </summary>
	static List<Unreachable> mUnusedUnreachable = new List<Unreachable>();

	/// <summary>
	/// Remove outdated unreachable objectives.
	/// </summary>

	void CleanupUnreachableList ()
	{
		float time = Time.time;
		int count = mUnreachable.size;

		// Walks backwards so RemoveAt never shifts an entry that has not been checked yet.
		while (count > 0)
		{
			Unreachable un = mUnreachable[--count];

			if (un.expiration < time)
			{
				mUnreachable.RemoveAt(count);
				mUnusedUnreachable.Add(un);
			}
		}
	}

	/// <summary>
	/// Check to see if the target position is reachable or not.
	/// </summary>

	bool IsReachable (Vector3 pos)
	{
		for (int i = 0; i < mUnreachable.size; ++i)
		{
			Unreachable un = mUnreachable[i];
			// Positions within 1 m of a remembered failure count as unreachable.
			if (GameTools.GetFlatSqrDistance(un.target, pos) < 1f) return false;
		}
		return true;
	}

	/// <summary>
	/// Cancel any queries.
	/// </summary>

	void OnDestroy ()
	{
		if (mQuery != null)
		{
			if (Pathfinding.instance != null)
			{
				// While a query is in flight, the thread-safe recycle is used instead.
				if (thinking)
				{
					Pathfinding.instance.RecycleQueryThreadSafe(mQuery);
				}
				else
				{
					Pathfinding.instance.RecycleQuery(mQuery);
				}
			}
			mQuery = null;
		}
	}

	/// <summary>
	/// Clear the currently running query, if any.
	/// </summary>

	void ClearPath ()
	{
		if (mQuery != null)
		{
			Pathfinding.instance.RecycleQuery(mQuery);
			mQuery = null;
		}
	}

	/// <summary>
	/// Cancel player-commanded navigation.
	/// </summary>

	public void CancelNavigation ()
	{
		tno.Send("OnNavigate", TNet.Target.AllSaved, Vector3.zero, false, 0);
	}

	/// <summary>
	/// Navigate to the specified position.
	/// </summary>

	public void NavigateTo (Vector3 pos, int priority = 0)
	{
		tno.Send("OnNavigate", TNet.Target.AllSaved, pos, true, priority);
	}

	/// <summary>
	/// Player-commanded navigation.
	/// </summary>

	[RFC] protected void OnNavigate (Vector3 pos, bool active, int priority)
	{
		if (active)
		{
			// Lower-priority commands are ignored. An equal or higher priority replaces the
			// destination and stops following.
			if (priority >= mForcedPriority)
			{
				mForcedPriority = priority;
				mForcedNavigation = active;
				mNavigationTarget = pos;
				mFollowTarget = null;
			}
		}
		else
		{
			mForcedNavigation = false;
			mForcedPriority = 0;
			mFollowTarget = null;
		}
	}

	/// <summary>
	/// Player has hired this pirate, or cancelled the hire order.
	/// </summary>

	public void FollowTarget (GameUnit unit, bool canRepair = true)
	{
		// Nothing is sent when the target is unchanged. -1 encodes no target.
		if (mFollowTarget != unit) tno.Send("OnFollow", TNet.Target.AllSaved, unit ? unit.id : -1, canRepair);
	}

	[RFC] protected void OnFollow (int id, bool canRepair)
	{
		mFollowTarget = (id != -1) ? GameUnit.Find(id) : null;
		// No sound plays while saved calls are replayed on join.
		if (!TNManager.isJoiningChannel) GameTools.PlaySound(mFollowTarget ? GameAudio.instance.hire : GameAudio.instance.dismiss, 1f, 1f, mShip.position, false, 128);

		mForcedNavigation = false;
		mForcedPriority = 0;

		if (mFollowTarget != null)
		{
			// The repair restriction applies only while following. Dismissal always re-enables
			// repair.
			mCanRepair = canRepair;
		}
		else
		{
			mCanRepair = true;
		}
	}

	/// <summary>
	/// Player can set an individual cargo on each pirate.
	/// </summary>

	public PlayerItem cargo
	{
		get
		{
			return mCargo;
		}
		set
		{
			if (mCargo != value)
			{
				// The owner applies cargo directly. Anyone else asks the owner, and nothing
				// happens if the owner is not found.
				if (isMine)
				{
					SetCargo(value);
				}
				else
				{
					TNet.Player p = TNManager.GetPlayer(ownerID);
					if (p != null) tno.Send("SetCargo", p, value);
				}
			}
		}
	}

	/// <summary>
	/// Request setting cargo that the pirate has.
	/// </summary>

	[RFC] protected void SetCargo (PlayerItem item)
	{
		OnSetCargo(item);
		// OthersSaved because it was applied locally above, and saved so late joiners receive it.
		tno.Send("OnSetCargo", TNet.Target.OthersSaved, item);
	}

	[RFC] protected void OnSetCargo (PlayerItem item) { mCargo = item; }
}
