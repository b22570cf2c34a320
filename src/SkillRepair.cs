/*
 * Lets a unit repair itself or a unit in its sight range, applying a repair tick every half second
 * while both stay still and the target still passes CanBeRepairedBy. On activation a ground
 * highlight is spawned whose UpdateTarget callback snaps to a unit, colours itself and records an
 * error string. Use then either interrupts a running repair, reports that error, or starts
 * repairs. StartRepairs and CancelRepairs apply the change locally through OnSetRepair and send it
 * to other clients, so every copy tracks mSkillTarget and the looping sound, but only the owning
 * copy calls RepairTick. A once-a-second timer also starts self-repair when the ship is docked at
 * a town that is not hostile to it.
 */
using UnityEngine;
using TNet;

/// <summary>
/// Skill that tells the crew to repair their own ship.
/// </summary>

public class SkillRepair : GameSkill
{
	/// <summary>
	/// Compared squared in IsCloseEnoughSqr, so the limit there is a squared distance of 72.25.
	/// </summary>
	public const float maxRange = 8.5f;
	
	/// <summary>
	/// Not serialized, so each instance builds the cost on first read and keeps it even if
	/// GameZone.costMultiplier changes later.
	/// </summary>
	[System.NonSerialized] NamedInt[] reqRes;

	public override NamedInt[] baseResources
	{
		get
		{
			// Worked example: a multiplier of 2 gives Lerp(2, 4, 0.15) = 2.3, then 1 + 2.3 * 2.5 =
			// 6.75, rounded to 7 wood.
			if (reqRes == null)
			{
				float val = GameZone.costMultiplier;
				val = Mathf.Lerp(val, val * val, 0.15f);
				val = 1f + (val * 2.5f);
				reqRes = new NamedInt[] { new NamedInt("wood", Mathf.RoundToInt(val)) };
			}
			return reqRes;
		}
	}

	public override SkillType type { get { return SkillType.Peace; } }
	public override string skillIcon { get { return "Skill - Repair"; } }
	public GameUnit skillTarget { get { return mSkillTarget; } }
	public override float baseCooldown { get { return 1f; } }

	public override bool isUsable
	{
		get
		{
			// Usable only while no repair is running; the `this` and mUnit checks catch destroyed
			// Unity objects.
			if (base.isUsable && this && mUnit && mSkillTarget == null)
			{
				GameAirShip air = mUnit as GameAirShip;
				if (air != null && air.isFlying) return false;
				// A unit that can repair itself is usable without scanning its sight list.
				if (mUnit.canRepairSelf) return true;

				List<GameUnit> list = mUnit.sightRangeList;

				// Otherwise any single unit in sight that this unit may repair is enough.
				for (int i = 0; i < list.size; ++i)
				{
					GameUnit u = list[i];
					if (u.CanBeRepairedBy(mUnit)) return true;
				}
			}
			return false;
		}
	}

	/// <summary>
	/// Strict comparison, so a target exactly 8.5 away is out of range.
	/// </summary>
	public override bool IsCloseEnoughSqr (float sqrDist)
	{
		return sqrDist < (maxRange * maxRange);
	}

	protected GameShip mShip;
	protected GameAirShip mAir;
	protected GameObject mPrefab;
	protected GameTarget mTarget;
	protected UIClickableTarget mCT;
	protected GameUnit mDesiredTarget;
	protected GameUnit mSkillTarget;
	protected int mRaycastMask;
	protected string mError;

	protected override void Start ()
	{
		base.Start();
		mShip = mUnit as GameShip;
		mAir = mUnit as GameAirShip;
		mPrefab = Resources.Load<GameObject>("Prefabs/Ground Highlight");
		// Bit mask of the Terrain and Water layers, handed to the highlight for its raycasts.
		mRaycastMask = (1 << LayerMask.NameToLayer("Terrain")) | (1 << LayerMask.NameToLayer("Water"));
		// The random first delay of 0 to 1 seconds staggers the checks of different units; after
		// that it runs every second.
		InvokeRepeating("PeriodicAutoRepair", Random.Range(0f, 1f), 1f);
	}

	/// <summary>
	/// Get the closest unit to the specified position, if any. The unit itself and the units in its sight range are checked.
	/// </summary>

	protected GameUnit GetClosestUnit (Vector3 pos, float radius)
	{
		if (this == null) return null;
		// The unit itself is the first candidate and only strictly closer units replace it, so it
		// wins ties.
		GameUnit closest = mUnit;
		if (closest == null) return null;
		float closestDist = Vector3.SqrMagnitude(pos - mUnit.position);
		List<GameUnit> list = mUnit.sightRangeList;

		for (int i = 0; i < list.size; ++i)
		{
			GameUnit unit = list[i];

			if (unit)
			{
				float dist = Vector3.SqrMagnitude(pos - unit.position);

				if (dist < closestDist)
				{
					closestDist = dist;
					closest = unit;
				}
			}
		}
		// Radius is squared to match: with radius 2 the closest unit must have a squared distance
		// under 4, otherwise null is returned.
		return (closestDist < radius * radius) ? closest : null;
	}

	/// <summary>
	/// Update the target's destination.
	/// </summary>

	protected void UpdateTarget (GameTarget target)
	{
		// A unit the highlight already snapped to takes priority; otherwise the closest unit
		// within 2 of the cursor is used.
		mDesiredTarget = target.unit ?? GetClosestUnit(target.position, 2f);
		
		// Snaps the highlight onto the chosen unit's position.
		if (mDesiredTarget != null) target.position = mDesiredTarget.position;
		target.transform.position = target.position;
		
		if (mDesiredTarget != null)
		{
			if (mDesiredTarget != mUnit && !mDesiredTarget.CanBeRepairedBy(mUnit))
			{
				// If the target passes CanBeRepairedBy with itself as repairer, the message is
				// "Can't repair"; otherwise "Nothing to repair".
				mError = mDesiredTarget.CanBeRepairedBy(mDesiredTarget) ? "Can't repair" : "Nothing to repair";
				target.color = Color.red;
			}
			else if (mDesiredTarget == mUnit && !mDesiredTarget.CanBeRepairedBy(mUnit))
			{
				mError = "Nothing to repair";
				target.color = Color.red;
			}
			else if (mDesiredTarget.isInCombat)
			{
				mError = "Not combat skill";
				target.color = Color.red;
			}
			else if (!IsCloseEnough(target.position))
			{
				mError = "Too far";
				target.color = Color.yellow;
			}
			else
			{
				mError = null;
				target.color = Color.green;
			}
		}
		else
		{
			mError = "Invalid target";
			target.color = Color.red;
		}

		// The clickable icon exists only while this skill is active and the target has no error;
		// clicking it runs Use through OnGenericClick.
		if (activeSkill == this && string.IsNullOrEmpty(mError))
		{
			if (mCT == null)
			{
				mCT = UIClickableTarget.Create(target.transform, skillIcon);
				mCT.onClick = delegate () { OnGenericClick(null); };
			}
		}
		else if (mCT != null)
		{
			mCT.DestroySelf();
			mCT = null;
		}
	}

	protected override void OnActivate ()
	{
		if (mPrefab != null)
		{
			// Any existing highlight is destroyed before a new one is created.
			if (GameTarget.instance != null) GameTarget.instance.DestroySelf();

			var go = Drararix.DynamicRoot.Create(mPrefab);
			mTarget = NGUITools.AddMissingComponent<GameTarget>(go);
			mTarget.snapping = GameTarget.Snapping.Unit;
			mTarget.onUpdate = UpdateTarget;
			mTarget.layerMask = mRaycastMask;
			mTarget.color = Color.red;
			mTarget.owner = this;

			if (MyPlayer.ship == mUnit && UICamera.currentScheme == UICamera.ControlScheme.Controller)
			{
				// The controller aiming hint is shown at most 30 times, counted in PlayerPrefs.
				int hint = PlayerPrefs.GetInt("Fire Hint", 0);

				if (hint < 30)
				{
					PlayerPrefs.SetInt("Fire Hint", ++hint);
					UIStatusBar.ShowLocalized("Ctrl Aim", 3f);
				}
			}
		}
	}

	/// <summary>
	/// Automatic skill use -- start repairing whichever target was selected.
	/// Target starts off being the desired target just in case the repair doesn't actually get to start.
	/// </summary>

	public override bool Use (GameUnit target)
	{
		// Stored first so the parameterless Use, reached through OnUse, has a target even without
		// the highlight.
		mDesiredTarget = target;
		return base.Use(target);
	}

	/// <summary>
	/// Use the skill with the specified direction.
	/// </summary>

	protected override void OnUse (Vector3 pos)
	{
		if (mDesiredTarget != null) Use();
	}

	public override bool Use ()
	{
		// A running repair is cancelled and reported as interrupted, so a second use stops the
		// first.
		if (mSkillTarget != null)
		{
			NGUITools.PlaySound(GameAudio.instance.error);
			mSkillTarget.hudText.AddLocalized("Interrupted", Color.yellow, 0f);
			CancelRepairs();
		}
		else if (!string.IsNullOrEmpty(mError))
		{
			// mError still holds the result of the last UpdateTarget, so a red or yellow target
			// refuses the use.
			CancelRepairs();

			NGUITools.PlaySound(GameAudio.instance.error);
			if (mUnit.hudText != null) mUnit.hudText.AddLocalized(mError, Color.yellow, 2f);
		}
		else if (mDesiredTarget != null)
		{
			// The highlight is removed before repairs start.
			if (activeSkill == this) Deactivate();

			if (CanUse(mDesiredTarget.position))
			{
				mShip.ForceBrake();

				if (mDesiredTarget == MyPlayer.ship)
				{
					UIProTip.Hide((int)GameProtips.AllTips.Repair, true); // Repair repairs
				}

				StartRepairs(mDesiredTarget.id);
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Generic click handler used by the UIClickableTarget.
	/// </summary>

	protected override void OnGenericClick (GameObject go)
	{
		Use();
	}

	public void StartRepairs (int id)
	{
		OnSetRepair(id);
		// OthersSaved sends the call to the other clients and has the server keep it for players
		// who join later.
		tno.Send("OnSetRepair", Target.OthersSaved, id);
	}

	public void CancelRepairs ()
	{
		// Nothing is sent when no repair is running.
		if (mSkillTarget != null)
		{
			OnSetRepair(-1);
			tno.Send("OnSetRepair", Target.OthersSaved, -1);
		}
	}

	[RFC]
	protected void OnSetRepair (int targetID)
	{
		if (this == null)
		{
			Debug.LogError("Trying to repair " + targetID);
			return;
		}

		// Any previous repair is torn down first, timer, sound and cooldown included, so switching
		// targets never leaves two repairs running; an ID of -1 only does this teardown.
		if (mSkillTarget != null)
		{
			CancelInvoke("RepairTarget");
			Drararix.LoopingSound.Stop(mSkillTarget.gameObject, GameAudio.instance.repair);
			mSkillTarget = null;
			ResetCooldown();
		}

		if (targetID != -1)
		{
			// An ID that no longer resolves to a unit leaves the skill idle.
			mSkillTarget = GameUnit.Find(targetID);

			if (mSkillTarget != null)
			{
				Drararix.LoopingSound.Play(mSkillTarget.gameObject, GameAudio.instance.repair, 0.35f, 30f);

				// Notify the unit that repairs have started
				if (mSkillTarget != null)
				{
					GameShip player = MyPlayer.ship;

					if (mSkillTarget.hudText != null)
					{
						// The start message appears only when the local player's ship is the
						// repairer or the target.
						if (mSkillTarget == player || mUnit == player)
						{
							mSkillTarget.hudText.AddLocalized("Repair start", Color.white, 0f);
						}
					}
				}

				// Runs on every client, but RepairTarget only acts on the owner.
				InvokeRepeating("RepairTarget", 0.5f, 0.5f);
			}
		}
	}

	protected override void OnDisable ()
	{
		base.OnDisable();

		// This clears the target locally only; no message is sent to other clients.
		if (mSkillTarget != null)
		{
			Drararix.LoopingSound.Stop(mSkillTarget.gameObject, GameAudio.instance.repair);
			mSkillTarget = null;
		}
	}

	protected void RepairTarget ()
	{
		GameShip ship = mUnit as GameShip;
		
		if (mSkillTarget == null)
		{
			Stop();
		}
		else if (tno.isMine)
		{
			// Only ship targets are checked for being active; other targets just need to still
			// exist.
			if (!mUnit.isActive || (mSkillTarget is GameShip && !mSkillTarget.isActive))
			{
				Stop();
			}
			else
			{
				GameShip player = MyPlayer.ship;

				// A target that no longer qualifies counts as finished and ends with "Repair end".
				if (!mSkillTarget.CanBeRepairedBy(mUnit))
				{
					if (mSkillTarget.hudText != null)
					{
						if (mSkillTarget == player || mUnit == player)
						{
							mSkillTarget.hudText.AddLocalized("Repair end", Color.white, 0f);
						}
					}
					Stop();
					return;
				}

				// Being in combat shows a warning, but repairs continue
				if (mUnit.isInCombat || mSkillTarget.isInCombat)
				{
					if (mUnit.hudText != null)
					{
						if (mSkillTarget == player || mUnit == player)
						{
							mUnit.hudText.AddLocalized("Interrupted Combat", Color.yellow, 0f);
						}
					}
				}

				// Moving also interrupts
				GameShip targetShip = mSkillTarget as GameShip;
				bool flying = (mSkillTarget is GameAirShip) && (mSkillTarget as GameAirShip).isFlying;

				// A forward or backward input above 0.2 on either ship, or a flying target, stops
				// the repair.
				if (flying || (targetShip != null && Mathf.Abs(targetShip.moveAxis.y) > 0.2f) || (ship != null && Mathf.Abs(ship.moveAxis.y) > 0.2f))
				{
					if (mSkillTarget.hudText != null)
					{
						if (mSkillTarget == player || mUnit == player)
						{
							mSkillTarget.hudText.AddLocalized("Interrupted Move", Color.yellow, 0f);
						}
					}
					Stop();
					return;
				}

				mSkillTarget.RepairTick(mUnit);
			}
		}
	}

	private void Stop ()
	{
		if (mSkillTarget != null)
		{
			Drararix.LoopingSound.Stop(mSkillTarget.gameObject, GameAudio.instance.repair);
		}
		
		// The timer is cancelled before deactivating; OnDeactivate then cancels the target over
		// the network.
		CancelInvoke("RepairTarget");

		if (activeSkill == this)
		{
			Deactivate();
		}
		else
		{
			OnDeactivate();
		}
	}

	protected override void OnDeactivate ()
	{
		if (mSkillTarget != null) CancelRepairs();
		
		if (mCT != null)
		{
			mCT.DestroySelf();
			mCT = null;
		}

		if (mTarget != null)
		{
			mTarget.DestroySelf();
			mTarget = null;
		}
	}

	/// <summary>
	/// Periodically re-check self for repairability.
	/// </summary>

	void PeriodicAutoRepair ()
	{
		// Only the owner of a player-controlled unit auto-repairs, and only when idle, active, out
		// of combat and damaged.
		if (!tno.isMine || mUnit.player == null) return;
		if (mSkillTarget != null) return;
		if (!mUnit.isActive) return;
		if (mUnit.isInCombat) return;
		if (!mUnit.CanBeRepairedBy(mUnit)) return;

		// In a town -- always try to auto-repair. That's what we're in for.
		if (mShip == null || !mShip.isActive || mShip.dockedTown == null || GameConfig.GetReaction(mShip.dockedTown, mShip) == GameConfig.Reaction.Hostile) return;

		// The 0.1 threshold is stricter than the 0.2 that interrupts repairs, so auto-repair
		// starts only when nearly still.
		if (Mathf.Abs(mShip.moveAxis.y) < 0.1f)
		{
			if (mAir == null || !mAir.isFlying)
			{
				StartRepairs(mUnit.id);
			}
		}
	}
}
