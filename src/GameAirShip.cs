/*
 * Airship variant of GameShip that blends between ship and hover behaviour through a 0–1 height
 * value. The owner toggles isFlying, which is broadcast to other clients, and height eases toward
 * the target in FixedUpdate. Height then scales clearance, sight range, top speed, braking, lift
 * and wind push. Below 0.15 height, a ship that is not flying falls back to the base ship physics.
 * Death is handled differently in the air: the ship spins, can be looted and is removed after
 * twelve seconds.
 */
using UnityEngine;
using TNet;
using Drararix;

/// <summary>
/// Script attached to the airship.
/// </summary>

public class GameAirShip : GameShip
{
	public Transform offset;
	public GameObject extraExplosion;

	/// <summary>
	/// mFlying is the target state; mHeight runs from 0 (on water) to 1 (fully airborne).
	/// </summary>
	bool mFlying = false;
	[System.NonSerialized] float mHeight = 0f;
	[System.NonSerialized] float mTurn = 0f;
	public float forwardForce = 3f;
	public float turnRate = 1f;
	public float turnRatePenalty = 0.75f;
	public float forwardTilt = 1f;
	public float sidewaysTilt = 1f;
	[System.NonSerialized] Vector2 mBodyTilt = Vector2.zero;
	float mWindFactor = 1f;
	[System.NonSerialized] bool mExtraExplosion = true;
	
	/// <summary>
	/// Whether the ship is currently flying.
	/// </summary>

	public bool isFlying
	{
		get
		{
			return mFlying;
		}
		set
		{
			// Only the owner changes the state; others receive it through the SetFlying RFC, saved
			// for later joiners.
			if (mFlying != value && isMine)
			{
				mFlying = value;
				if (!value) StartCoroutine(LandingCheck());
				tno.Send("SetFlying", Target.OthersSaved, value);
			}
		}
	}

	/// <summary>
	/// Whether the airship can land at its current location.
	/// </summary>

	public bool canLand { get { return GameTools.SampleHeight(position) < -0.5f && FindClosest(4f) == null; } }

	/// <summary>
	/// Periodically try to land the ship until it succeeds.
	/// </summary>

	System.Collections.IEnumerator LandingCheck ()
	{
		for (; ; )
		{
			yield return new WaitForSeconds(0.15f);

			// Landing is blocked, so the ship goes back up, which also ends the loop.
			if (!canLand)
			{
				isFlying = true;
				break;
			}

			// Height below 0.1 counts as landed and ends the checks.
			if (mHeight < 0.1f) break;
		}
	}

	/// <summary>
	/// Set the flying state.
	/// </summary>

	[RFC] protected void SetFlying (bool val)
	{
		mFlying = val;
		// During a channel join the height snaps to its end value instead of easing up from zero.
		if (TNManager.isJoiningChannel) mHeight = val ? 1f : 0f;
	}

	/// <summary>
	/// Custom clearance.
	/// </summary>

	public override float effectiveClearance
	{
		get
		{
			// At full height the clearance grows by 7 units.
			return clearance + mHeight * 7f;
		}
	}

	/// <summary>
	/// Height of the ship.
	/// </summary>

	public float hoveringHeight { get { return mHeight; } }

	/// <summary>
	/// Sight range grows with the ship's height.
	/// </summary>

	public override float sightRange { get { return Mathf.Max(base.sightRange, 18f + 4f * mHeight); } }

	/// <summary>
	/// Maximum speed depends on how high the ship is flying.
	/// </summary>

	public override float maximumSpeed
	{
		get
		{
			float max = base.maximumSpeed;
			// With a base speed of 10 and height 0.5, the maximum is Lerp(6.5, 10, 0.5) = 8.25.
			return Mathf.Lerp(max * 0.65f, max, mHeight);
		}
	}

	protected override float activeBrakeTorque
	{
		get
		{
			float brake = base.activeBrakeTorque;

			if (player != null)
			{
				if (position.y > 0.2f)
				{
					// Only a player's ship above y 0.2 loses braking, down to a quarter at full
					// height.
					brake *= Mathf.Lerp(1f, 0.25f, mHeight);
				}
			}
			return brake;
		}
	}

	/// <summary>
	/// Custom physics.
	/// </summary>

	override protected void FixedUpdate ()
	{
		float previousHeight = mHeight;
		// At 0.35 per second a full takeoff or landing takes about 2.9 seconds.
		mHeight = Mathf.MoveTowards(mHeight, mFlying ? 1f : 0f, Time.deltaTime * 0.35f);

		if (GameAudio.instance != null)
		{
			// Effects fire once, when height crosses 0.1 downward; the next block handles the
			// upward crossing.
			if (GameAudio.instance.landInWater != null && mHeight < 0.1f && previousHeight >= 0.1f)
			{
				GameTools.PlaySound(GameAudio.instance.landInWater, 1f, Random.Range(0.75f, 0.85f), mTrans.position, false, Cell.Flag.Hearable);

				Vector3 pos = position;
				pos.y = 0f;

				GameObject go = DynamicRoot.Create("Prefabs/Landing Effect", pos, Quaternion.LookRotation(flatForward));

				if (go != null)
				{
					FollowTarget f = go.GetComponent<FollowTarget>();
					f.target = offset;
					DynamicRoot.Destroy(go, 4f);
				}
			}

			if (GameAudio.instance.liftoffFromWater != null && mHeight > 0.1f && previousHeight <= 0.1f)
			{
				GameTools.PlaySound(GameAudio.instance.liftoffFromWater, 1f, Random.Range(0.75f, 0.85f), mTrans.position, false, Cell.Flag.Hearable);

				Vector3 pos = position;
				pos.y = 0f;

				GameObject go = DynamicRoot.Create("Prefabs/Takeoff Effect", pos, Quaternion.LookRotation(flatForward));

				if (go != null)
				{
					FollowTarget f = go.GetComponent<FollowTarget>();
					f.target = offset;
					DynamicRoot.Destroy(go, 4f);
				}
			}
		}

		if (offset != null)
		{
			Vector3 lp = offset.localPosition;
			// The offset child sinks to -2 local units at full height.
			lp.y = Mathf.Lerp(0f, -2f, mHeight);
			offset.localPosition = lp;
		}

		// Landed ships use the base physics, with their obstacle enabled.
		if (!mFlying && mHeight < 0.15f)
		{
			if (obstacle != null) obstacle.isActive = true;
			base.FixedUpdate();
			return;
		}

		if (obstacle != null) obstacle.isActive = !mFlying;

		{
			mIsGrounded = false;

			bool active = isActive;
			Vector3 pos = mTrans.position;
			Vector3 wind;
			float windPower;
			GameWind.GetAt(position, out wind, out windPower, true);

			if (!active)
			{
				if (obstacle != null) obstacle.isActive = true;

				// This ship should not be moved if it's dead -- the player died. It sits in the water.
				// this check isn't needed as this will be checked in OnCollisionEnter, but it's safe to have it anyway.
				if (mExtraExplosion)
				{
					// A dead ship that has dropped below y 0.15 gets the extra explosion once.
					if (mTrans.position.y < 0.15f)
					{
						ExtraExplosion();
					}
				}
				return;
			}

			mRb.drag = 1f;
			mRb.angularDrag = 3f;

			if (offset != null)
			{
				Vector3 p0 = centerOfMass.position;
				Vector3 p1 = p0;
				p1.y += Mathf.Lerp(0f, -2f, mHeight);
				// The net shift is -2·h², so at height 0.5 the centre of mass drops by 0.5 units.
				mRb.centerOfMass = mTrans.InverseTransformPoint(Vector3.Lerp(p0, p1, mHeight));
			}

			Vector3 cur = mRb.rotation.eulerAngles;
			float time = Time.deltaTime;
			float speed = relativeMovementSpeed;
			float absSpeed = Mathf.Abs(speed);
			float steer = effectiveSteerPower;

			// Body tilt
			mBodyTilt.x = Mathf.Lerp(mBodyTilt.x, Mathf.Clamp(steer, -1f, 1f) * 40f * sidewaysTilt * absSpeed, time);

			// Turn factor
			float turn = turnRate * Mathf.Lerp(steer * turnRatePenalty, steer, Mathf.Max(0f, absSpeed));
			mTurn = Mathf.Lerp(mTurn, turn, time * 4f);
			float angVelocity = mTurn * mRb.mass * 10f;
			float mobility = GameTools.GetMobilityFactor(GetStat(GameTools.statMobility, true));
			mRb.AddRelativeTorque(0f, angVelocity * mobility, 0f, ForceMode.Force);

			// Front/back ocean sampling
			Vector3 fwd = flatForward;
			// The sample named bow lies 2.25 units behind the position along flatForward, and the
			// one named aft lies 2.25 units ahead.
			float bow = SampleHeight(pos - fwd * 2.25f);
			float mid = SampleHeight(pos);
			float aft = SampleHeight(pos + fwd * 2.25f);
			float diff = aft - bow;
			// The slope is scaled, then clamped to [-1, 1] so that Asin stays defined.
			float tilt = -diff * 0.1f;

			if (Mathf.Abs(tilt) > 0.001f)
			{
				tilt = Mathf.Clamp(tilt, -1f, 1f);
				mBodyTilt.y = Mathf.Lerp(mBodyTilt.y, Mathf.Asin(tilt) * Mathf.Rad2Deg * absSpeed * 1.5f * forwardTilt, time);
			}
			else mBodyTilt.y = Mathf.Lerp(mBodyTilt.y, 0f, time);

			// Rotation with the body tilt applied
			Quaternion rot = Quaternion.Euler(mBodyTilt.y, cur.y, -mBodyTilt.x);
			// The tilt blends in with height, so a nearly landed ship barely tilts.
			rot = Quaternion.Slerp(mRb.rotation, rot, Time.deltaTime * mHeight * 4f);
			mRb.MoveRotation(rot);

			// Ideal hover height
			float height = (speed < 0f) ? Mathf.Lerp(mid, bow, -speed) : Mathf.Lerp(mid, aft, speed);
			height = pos.y - height;
			// Lift drops as the ship rises toward mHeight·8; at height 1, y 4 and flat water,
			// lift0 = 0.5, and lift1 = Lerp(10, 80, 0.25) = 27.5 times the mass.
			float lift0 = Mathf.Clamp01(Mathf.Lerp(pos.y, height, 0.5f) / (mHeight * 8f));
			float lift1 = 1f - lift0;

			if (lift1 > 0.001f)
			{
				lift1 *= lift1;
				lift1 = Mathf.Lerp(10f, 80f, lift1);
				lift1 *= mRb.mass;
				mRb.AddForce(Quaternion.LookRotation(fwd) * (Vector3.up * lift1));
			}

			// Water drag
			speed *= speed;
			speed *= speed;

			// Thrust needs the ship to be flying, is weighted by health, and reverse gets 65% of
			// it.
			float move = mFlying ? mMove.y * (0.65f + health * 0.35f) : 0f;

			if (mMove.y < 0) move *= 0.65f;

			// Wind power stops above 7 units, providing them a ceiling
			if (pos.y > 7f)
			{
				// Wind fades out between heights 7 and 8.
				windPower = Mathf.Lerp(windPower, 0f, Mathf.Clamp01(pos.y - 7f));
			}

			// Apply the forward force
			Vector3 force = fwd * move * forwardForce * mRb.mass * (1f - speed);

			// Apply the wind force
			mWindFactor = Mathf.MoveTowards(mWindFactor, brake ? 0f : 1f, Time.deltaTime * 2f);
			// Wind push scales with height squared, and fades to zero over half a second while
			// braking.
			force += wind * (mRb.mass * windPower * mHeight * mHeight * 1.5f * mWindFactor);

			// Apply the combined force
			mRb.AddForce(force);

			// Stop the ship if necessary
			if (isMine) TravelCheck();

			if (mNextSync < Time.time) Sync();
		}
	}

	/// <summary>
	/// Sample the ocean height wave at the specified position.
	/// </summary>

	static float SampleHeight (Vector3 pos)
	{
		float y = GameTools.SampleHeight(pos);
		// Negative samples count as 0.
		return (y < 0f) ? 0f : y;
	}

	protected override void OnUpdate()
	{
		// Above height 0.15 the base update is replaced by UpdateEmitters(false, 0).
		if (mHeight > 0.15f)
		{
			UpdateEmitters(false, 0f);
		}
		else base.OnUpdate();
	}

	protected override void OnCreateExplosion()
	{
		// Near the water the base explosion is used and the extra one is suppressed; in the air
		// the blast is centred on the offset.
		if (position.y < 0.2f)
		{
			mExtraExplosion = false;
			base.OnCreateExplosion();
		}
		else
		{
			DamageNearbyShips(offset.position);
			DisableObjectsOnExplosion();
			if (explosionPrefab != null)
			{
				GameObject go = DynamicRoot.Create(explosionPrefab, offset.position, Quaternion.LookRotation(mTrans.forward), false);
				Object.Destroy(go, 4f);
			}
		}
	}

	protected override void PlayDeathAnimation(bool eligibleForItems)
	{
		if (mTrans.position.y < 0.2f)
		{
			base.PlayDeathAnimation(eligibleForItems);
		}
		else
		{
			// A ship in the air spins randomly, loses its colliders, can drop loot and is removed
			// twelve seconds later.
			if (!mRb.isKinematic)
			{
				mRb.angularVelocity = new Vector3(Random.Range(-2f, 2f), Random.Range(-2f, 2f), Random.Range(-2f, 2f));
			}

			// Disable all colliders so that the ship can't be hit from now on
			for (int i = 0; i < collidersToDisable.Length; ++i)
				NGUITools.SetActive(collidersToDisable[i], false);

			if (discoveredByPlayer)
			{
				StartCoroutine(DelayedLoot(eligibleForItems));
			}

			StartCoroutine(DestroyAirShip());
		}
	}

	System.Collections.IEnumerator DestroyAirShip()
	{
		yield return new WaitForSeconds(12f);

		// Only the owner removes the ship.
		if (tno.isMine)
		{
			DestroySelf();
		}
	}

	protected override void OnCollisionEnter(Collision col)
	{
		if (isActive)
		{
			// While alive, the water collider is ignored.
			if (col.gameObject.name == "Water Collider") return;
			base.OnCollisionEnter(col);
		}
		else if (col.gameObject.GetComponent<Projectile>() == null)
		{
			// A dead ship hitting anything but a projectile explodes again.
			ExtraExplosion();
		}
	}

	protected void ExtraExplosion()
	{
		// mExtraExplosion makes this run at most once.
		if (mExtraExplosion)
		{
			mExtraExplosion = false;
			
			Renderer[] rens = GetComponentsInChildren<Renderer>();

			foreach (Renderer ren in rens)
			{
				ren.enabled = false;
			}

			Collider[] cols = GetComponentsInChildren<Collider>();

			foreach (Collider col in cols)
			{
				col.enabled = false;
			}

			if (extraExplosion != null)
			{
				DamageNearbyShips(offset.position);
				GameObject go = DynamicRoot.Create(extraExplosion, offset.position, Quaternion.LookRotation(mTrans.forward), false);
				Object.Destroy(go, 4f);
			}

			// Going kinematic freezes the hidden wreck.
			mRb.isKinematic = true;
		}
	}

	protected override void SyncNow ()
	{
		// RFC 26 carries position, yaw, velocity and brake, and is sent only while active.
		if (isActive) tno.Send(26, Target.OthersSaved, mTrans.position, mTrans.rotation.eulerAngles.y, mRb.velocity, brake);
	}

	/// <summary>
	/// Receive synchronization data.
	/// </summary>

	[RFC(26)] protected void OnSyncShip (Vector3 pos, float angle, Vector3 vel, bool br)
	{
		// Only yaw is taken from the remote; local pitch and roll are kept.
		Vector3 eu = mTrans.rotation.eulerAngles;
		eu.y = angle;
		brake = br;
		MoveLocal(pos, Quaternion.Euler(eu), vel);
	}

	public override bool CanBeRepairedBy(GameUnit unit)
	{
		// A flying ship can be repaired only where it could also land.
		return base.CanBeRepairedBy(unit) && (!isFlying || canLand);
	}
}
