using UnityEngine;

/// <summary>
/// A capturable object -- inherit from this script to implement something capturable.
/// </summary>

[RequireComponent(typeof(GameUnit))]
public abstract class Capturable : TNBehaviour
{
	public int expOnCapture = 20;

	protected GameUnit mUnit;
	[System.NonSerialized] float mExpire = 0f;
	protected UIClickableTarget mTarget;
	/// <summary>
	/// Both arrays are indexed by faction ID and sized to the configured faction count.
	/// </summary>
	protected float[] mPresence;
	protected float[] mControl;

	protected AudioSource mAudio;

	/// <summary>
	/// Amount of time it takes for the ship to become captured.
	/// </summary>

	public virtual int secondsToCapture { get { return 20; } }

	/// <summary>
	/// Time it takes for the faction to recover control that lost to another. In seconds.
	/// </summary>

	public virtual int secondsToRecover { get { return 100; } }

	/// <summary>
	/// Capture target, of course.
	/// </summary>

	protected UIClickableTarget target { get { return mTarget; } }

	/// <summary>
	/// Current control of the owning faction.
	/// </summary>

	public float control { get { return (mUnit != null && mControl != null) ? mControl[mUnit.factionID] : 1f; } }

	/// <summary>
	/// Some objects may not be capturable anymore.
	/// </summary>

	public virtual bool canBeCaptured { get { return true; } }

	/// <summary>
	/// Whether the target is close enough to be captured.
	/// </summary>

	public abstract bool IsClose (GameUnit unit);

	/// <summary>
	/// Determine whether the specified faction can possibly capture the unit.
	/// </summary>

	public bool CanBeCapturedBy (int attackerFaction) { return GetCaptureFaction(attackerFaction) != -1; }

	/// <summary>
	/// What faction will be capturing the unit, instead. -1 is none.
	/// </summary>

	public int GetCaptureFaction (int attackerFaction)
	{
		if (!canBeCaptured) return -1;

		if (mUnit.factionID == attackerFaction)
		{
			// Unit is still not fully captured
			return (control < 1f) ? attackerFaction : -1;
		}

		// If this happens to be that "challenge duel" zone where players don't have factions, the attacker always conquers
		if (GameZone.regionType == GameZone.RegionType.Duel) return attackerFaction;

		// Units can only be captured if the owner has "discovered" the unit
		if (!mUnit.discoveredByPlayer) return -1;

		if (GameZone.challengeLevel == 0)
		{
			// Object can't be captured as we're not close?
			if (!mUnit.isPlayerClose) return -1;

			// Only own or neutral units can be captured
			return (mUnit.factionID == attackerFaction || mUnit.factionID == 0) ? attackerFaction : -1;
		}

		// Who else controls this base?
		int newFaction = GameZone.GetCaptureFaction(attackerFaction, mUnit.factionID, control);

		// Prevent the capture if the wrong kind of units are nearby
		if (newFaction != -1)
		{
			GameConfig.Reaction reaction = GameConfig.GetReaction(attackerFaction, mUnit.factionID);

			if (reaction == GameConfig.Reaction.Hostile)
			{
				if (mUnit.friendsNearby) return -1;
			}
			else if (mUnit.enemiesNearby)
			{
				// Can't really capture a non-hostile faction if there are enemies nearby
				return -1;
			}
		}

		// Prevent capturing a unit from ourselves
		if (newFaction == mUnit.factionID)
		{
			// Unit is still not fully captured by the attacker
			return (control < 1f) ? newFaction : -1;
		}

		// Another faction will be able to capture the structure
		return newFaction;
	}

	/// <summary>
	/// Contested leader reveals which faction, other than the owner's, is currently the leader at capturing this object.
	/// If result is faction 0, then no other faction has started the capture process yet.
	/// </summary>

	public void GetContestedLeader (out int faction, out float amount)
	{
		faction = 0;
		amount = 0f;

		if (mUnit == null || mControl == null) return;

		int owner = mUnit.factionID;
		float best = 0f;
		int newFaction = 0;

		// A strict comparison means ties favour the lower faction index. With no progress by
		// others, the result is faction 0 with amount 0.
		for (int i = 0, imax = mControl.Length; i < imax; ++i)
		{
			if (i == owner) continue;
			float val = mControl[i];

			if (val > best)
			{
				best = val;
				newFaction = i;
			}
		}

		faction = newFaction;
		amount = best;
	}

	/// <summary>
	/// Cache off the target component.
	/// </summary>

	protected virtual void Start ()
	{
		mUnit = GetComponent<GameUnit>();
		// Arrays are created only when absent, so control already received through OnCaptureTick
		// before Start is kept.
		int factions = GameConfig.factions.children.size;

		if (mPresence == null) mPresence = new float[factions];

		if (mControl == null)
		{
			mControl = new float[factions];
			mControl[mUnit.factionID] = 1f;
		}

		// A random first delay spreads the one-second ticks of many objects apart.
		InvokeRepeating("CaptureCoroutine", Random.Range(0f, 1f), 1f);
	}

	/// <summary>
	/// Reset capture progress to zero.
	/// </summary>

	public void ResetCapture ()
	{
		if (mControl != null && mUnit)
		{
			for (int i = 0; i < mControl.Length; ++i)
			{
				// Reset control to zero
				if (!mUnit.HasBuff<BuffWhiteFlag>()) mControl[i] = (i == mUnit.factionID) ? 1f : 0f;
			}
		}
	}

	/// <summary>
	/// Update the target, showing or hiding the contest progress.
	/// </summary>

	protected void UpdateTarget ()
	{
		if (mTarget != null)
		{
			int faction;
			float amount;
			GetContestedLeader(out faction, out amount);

			if (amount == 0f)
			{
				if (mTarget.progressIsVisible) mTarget.HideProgress(GameConfig.GetFactionColor(mUnit.factionID));
			}
			else
			{
				mTarget.ShowProgress(amount, GameConfig.GetFactionColor(mUnit.factionID), GameConfig.GetFactionColor(faction));
			}
		}
	}

	/// <summary>
	/// Used to start the capture sound effect if it's not already started.
	/// </summary>

	protected void StartAudio ()
	{
		// Each call extends playback by 2 s. The once-per-second tick stops the sound once that
		// lapses.
		mExpire = Time.time + 2f;

		if (mAudio == null)
		{
			Transform t = transform;
			mAudio = GameTools.PlaySound(GameAudio.instance.riotLoop, 0f, 1f, t.position, true, 50);
			if (mAudio == null) return;

			mAudio.gameObject.AddComponent<FollowTarget>().target = t;
			mAudio.maxDistance = 25f;
			TweenVolume.Begin(mAudio.gameObject, 1f, 0.25f * NGUITools.soundVolume);
		}
	}

	/// <summary>
	/// Stop the sound playback.
	/// </summary>

	protected void StopAudio ()
	{
		if (mAudio != null)
		{
			TweenVolume.Begin(mAudio.gameObject, 1f, 0f);
			Destroy(mAudio.gameObject, 1f);
			mAudio = null;
		}
	}

	/// <summary>
	/// Update the specified faction's control amount.
	/// </summary>

	bool Advance (int factionID, float amount)
	{
		// Presence scales the step. At 20 s to capture, presence 1 gives 0.05 per tick and
		// presence 2 gives 0.1.
		if (mPresence != null && factionID < mPresence.Length) amount *= mPresence[factionID];

		bool changed = false;
		float local = mControl[factionID];
		float value = Mathf.Clamp01(local + amount);

		if (value != local)
		{
			changed = true;
			mControl[factionID] = value;
		}

		// Take control from other factions, if any
		for (int i = 0, imax = mControl.Length; i < imax; ++i)
		{
			if (factionID == i) continue;

			// Only hostile factions lose control, so progress by non-hostile factions can coexist.
			if (GameConfig.GetReaction(factionID, i) == GameConfig.Reaction.Hostile)
			{
				local = mControl[i];
				value = Mathf.Clamp01(local - amount);

				if (value != local)
				{
					changed = true;
					mControl[i] = value;
				}
			}
		}

		return changed;
	}

	/// <summary>
	/// Search for the ship that controls us.
	/// </summary>

	GameUnit controllingShip
	{
		get
		{
			var units = mUnit.sightRangeList;
			uint min = uint.MaxValue;
			GameUnit oldest = null;

			// The ship with the lowest uid is picked, so each machine selects the same ship and
			// only its owner runs the capture logic.
			for (int i = 0; i < units.size; ++i)
			{
				var unit = units[i];

				if (unit && unit is GameShip && unit.isActive && unit.tno.uid < min)
				{
					min = unit.tno.uid;
					oldest = unit;
				}
			}
			return oldest;
		}
	}

	/// <summary>
	/// Capture coroutine function that gets called once per second.
	/// </summary>

	void CaptureCoroutine ()
	{
		if (!mUnit) return;

		// With the defaults, capture gains 0.05 per second and recovery gains 0.01 per second.
		float deltaChange = 1f / secondsToCapture;
		float deltaDecay = 1f / secondsToRecover;
		UpdateTarget();

		if (mExpire < Time.time) StopAudio();

		// Multiple players being close together leads to conflicts, so only host's ship can do this
		GameUnit ship = controllingShip;
		// A capture time under 1 second disables capturing entirely.
		if (ship == null || !ship.isMine || !canBeCaptured || secondsToCapture < 1) return;
		if (FogEffect.GetInfluence(mUnit.position) > 0.25f) return;
		UpdateFactionList();

		// Whether something actually changed
		bool changed = false;
		int baseFaction = mUnit.factionID;

		// Advance unit capture progress
		for (int i = 0, imax = mPresence.Length; i < imax; ++i)
		{
			// This faction has no presense -- no need to check it
			if (mPresence[i] == 0f) continue;

			// Factions neutral to the owner make no progress
			GameConfig.Reaction reaction = GameConfig.GetReaction(i, baseFaction);
			if (reaction == GameConfig.Reaction.Neutral) continue;

			// Advance capture progress
			if (Advance(i, deltaChange))
			{
				changed = true;
				StartAudio();

				// Credit the nearby players of this faction
				for (int b = 0; b < GamePlayer.list.size; ++b)
				{
					GamePlayer player = GamePlayer.list[b];

					if (player != null && player.ship != null && player.ship.factionID == i && IsClose(player.ship))
					{
						GameConfig.Reaction newReaction = GameConfig.GetReaction(mUnit, player.ship);

						if (newReaction == GameConfig.Reaction.Friendly)
						{
							player.RecordDefend();
						}
						else if (newReaction == GameConfig.Reaction.Hostile)
						{
							player.RecordCapture();
						}
					}
				}
			}
		}

		if (changed)
		{
			// See if one faction has achieved full capture
			bool exit = false;

			for (int i = 0, imax = mControl.Length; i < imax; ++i)
			{
				// An exact comparison works because Clamp01 yields exactly 1 at the top.
				if (mControl[i] == 1f)
				{
					// The base already belongs to this faction
					if (i == mUnit.factionID) break;

					int previous = mUnit.factionID;
					mUnit.AwardXPToEnemies(GameZone.rewardMultiplier * expOnCapture, 0);
					// The new faction may be redirected by OnAboutToCapture, but the message still
					// reports i as the capturer.
					mUnit.ChangeFaction(OnAboutToCapture(i));
					tno.Send("CaptureMsg2", TNet.Target.All, previous, i);
					exit = true;
					break;
				}
			}

			// If neither faction managed to fully capture it yet, continue updating the others
			if (!exit)
			{
				// Others only, because this machine has already applied the change locally.
				tno.Send("OnCaptureTick", TNet.Target.Others, mControl, true);
				PlaySoundAndUpdateTarget();
			}
		}
		else if (Advance(mUnit.factionID, deltaDecay))
		{
			tno.Send("OnCaptureTick", TNet.Target.Others, mControl, false);
			UpdateTarget();
		}
	}

	/// <summary>
	/// Unit is about to be captured by a specific faction. This is the faction's chance to adjust the new faction.
	/// </summary>

	protected virtual int OnAboutToCapture (int factionID) { return factionID; }

	/// <summary>
	/// Unit has been captured -- called on all machines.
	/// </summary>

	public virtual void MarkAsCaptured (int fid, bool notifyOthers)
	{
		if (mControl != null)
		{
			for (int i = 0, imax = mControl.Length; i < imax; ++i) mControl[i] = (fid == i) ? 1f : 0f;

			if (notifyOthers)
			{
				tno.Send("OnCaptureTick", TNet.Target.Others, mControl, false);
			}
			UpdateTarget();
		}
	}

	/// <summary>
	/// We need to keep track of who is near us in order to properly determine who can and who can't capture us.
	/// </summary>

	void UpdateFactionList ()
	{
		for (int i = 0, imax = mPresence.Length; i < imax; ++i) mPresence[i] = 0f;

		var units = mUnit.sightRangeList;

		for (int i = 0; i < units.size; ++i)
		{
			var unit = units[i];

			if (unit == null) continue;
			if (!unit.isActive) continue;
			if (!unit.canBeAttacked) continue;
			if (unit.enemiesNearby) continue;
			if (!IsClose(unit)) continue;

			// Don't allow capturing one's own bases while they have a white flag
			if (mUnit.factionID != 0 && unit.HasBuff<BuffWhiteFlag>()) continue;

			// Don't record presence to ships performing a combat action
			if (unit.isInCombat) continue;
			if (unit.HasBuff<BuffFog>()) continue;

			// Don't record presence to sky ships performing an attack
			if (unit is GameAirShip)
			{
				GameAirShip sky = unit as GameAirShip;
				if (sky.isFlying) continue;
			}

			int faction = GetCaptureFaction(unit.factionID);

			if (faction != -1)
			{
				// The first qualifying unit gives 1, and each extra one adds 0.25. Three ships
				// give 1.5, and presence is capped at 2 below.
				if (mPresence[faction] == 0f) mPresence[faction] = 1f;
				else mPresence[faction] += 0.25f;

				// Talent bonus
				if (unit.player != null && unit.player.specialization == (int)Specialization.Support)
				{
					mPresence[faction] += unit.GetTalentStrength("Sup2");
				}
			}
		}

		// Limit presence
		for (int i = 0, imax = mPresence.Length; i < imax; ++i)
		{
			if (mPresence[i] > 2f) mPresence[i] = 2f;
		}
	}

	[TNet.RFC]
	protected void CaptureMsg (int before)
	{
		if (mUnit == null || GameAudio.instance == null) return;
		GameTools.PlaySound(GameAudio.instance.capture, 1f, 1f, mUnit.proximityCenter, false, 128);

		if (IsClose(MyPlayer.ship))
		{
			mUnit.hudText.AddLocalized("Captured Objective", Color.yellow, 1f);
			OnCapture(before, mUnit.factionID, true);
		}
		else
		{
			OnCapture(before, mUnit.factionID, false);
		}
	}

	[TNet.RFC]
	protected void CaptureMsg2 (int before, int capturer)
	{
		if (mUnit == null || GameAudio.instance == null) return;
		GameTools.PlaySound(GameAudio.instance.capture, 1f, 1f, mUnit.proximityCenter, false, 128);

		if (IsClose(MyPlayer.ship))
		{
			if (mUnit.hudText)
				mUnit.hudText.AddLocalized("Captured Objective", Color.yellow, 1f);

			OnCapture(before, capturer, true);
		}
		else
		{
			OnCapture(before, capturer, false);
		}
	}

	[TNet.RFC]
	protected void OnCaptureTick (float[] control, bool audio)
	{
		// Arrays of the wrong length are ignored so that faction indexing stays in range.
		if (control == null || control.Length != GameConfig.factions.children.size) return;
		mControl = control;
		if (mUnit == null) return;

		if (audio)
		{
			PlaySoundAndUpdateTarget();
		}
		else
		{
			UpdateTarget();
		}
	}

	void PlaySoundAndUpdateTarget ()
	{
		if (IsClose(MyPlayer.ship))
		{
			StartAudio();
			OnTick(true);
		}
		else
		{
			OnTick(false);
		}
		UpdateTarget();
	}

	/// <summary>
	/// Unit is being captured.
	/// </summary>

	protected virtual void OnTick (bool isPlayerClose) { }

	/// <summary>
	/// Unit has achieved full capture state at the hands of the specified faction.
	/// </summary>

	protected virtual void OnCapture (int previousFaction, int capturer, bool isPlayerClose)
	{
		// Only the host extends the war timer, so it is applied once rather than once per machine.
		if (TNManager.isHosting)
		{
			// Extend the game timer
			GameZone.IncreaseWarTimer(secondsToCapture);
			GameZone.EndWarIfPossible();
		}

		if (MyPlayer.myShip == null) return;

		if (mUnit.InProximityTo(MyPlayer.myShip))
		{
			Steamworks.IncrementStat("caps");
		}

		GameConfig.Reaction reaction = GameConfig.GetReaction(MyPlayer.activeFaction, mUnit.factionID);
		if (MyPlayer.CompleteQuest<QuestCapture>(mUnit.name, isPlayerClose && reaction != GameConfig.Reaction.Hostile))
		{
			if (!isPlayerClose)
			{
				var b = mUnit as GameBuilding;
				UIStatusBar.Show(Localization.Format("Captured by another", (b != null) ? b.name : mUnit.name));
			}
		}
	}
}
