using UnityEngine;
using Drararix;
using TNet;

/// <summary>
/// Buffs can be placed on the player, NPC units, or even the towns.
/// They apply a thing for a part of overall stats, and tick down their own duration.
/// </summary>

public abstract class Buff : Attachable
{
	public float duration = -1f;
	public float strength;
	protected GameShip mShip;
	[System.NonSerialized] public GameUnit source;

	protected bool mActive = false;
	protected bool mStarted = false;

	public bool isActive { get { return mActive; } }
	protected virtual string notificationText { get { return Localization.Get(GetType().ToString()); } }

	protected override void Awake()
	{
		base.Awake();
		mShip = mUnit as GameShip;
	}

	void Update()
	{
		if (TNManager.isJoiningChannel) return;

		if (duration != -1f)
		{
			duration -= Time.deltaTime;

			if (duration < 0f)
			{
				duration = 0f;
			}
		}

		OnUpdate();
		if (duration == 0f) Destroy(this);
	}

	protected override void OnEnable ()
	{
		base.OnEnable();
		mUnit.RegisterBuff(GetType());
		if (mStarted) Activate();
	}

	protected virtual void OnDisable ()
	{
		mUnit.UnregisterBuff(GetType());
		Deactivate();
	}

	protected virtual void Start ()
	{
		mStarted = true;
		Activate();

		if (mUnit && mUnit.hudText)
		{
			OnNotify(mUnit.hudText, true);
		}
	}

	void OnDestroy () { if (mUnit && mUnit.gameObject && mUnit.isActive && mUnit.hudText && mUnit.hudText.gameObject) OnNotify(mUnit.hudText, false); }

	protected virtual void OnNotify (HUDText hud, bool isActive)
	{
		string line = notificationText;
		if (string.IsNullOrEmpty(line)) return;
		if (isActive) hud.Add("+" + line, Color.yellow);
		else hud.Add("-" + line, Color.yellow);
	}

	/// <summary>
	/// Re-activate the buff.
	/// </summary>

	public void Refresh (float str, float dur)
	{
		if (mActive)
		{
			if (strength < str)
			{
				Deactivate();
				strength = str;
				duration = dur;
				Activate();
			}
			else if (duration < dur) duration = dur;
		}
		else
		{
			strength = str;
			duration = dur;
		}
	}

	/// <summary>
	/// Deactivate the buff, clearing all bonuses and resetting animations.
	/// </summary>

	public void Deactivate ()
	{
		if (mActive)
		{
			mActive = false;

			if (mUnit)
			{
				OnDeactivate();

				// If the buff was deactivated, recalculate stats
				if (mShip != null && mShip == MyPlayer.myShip && MyPlayer.onStatsChanged != null)
					MyPlayer.onStatsChanged();
			}
		}
	}

	/// <summary>
	/// Activate the buff. Stat bonsues, effects, etc will be applied here.
	/// </summary>

	public void Activate ()
	{
		if (mStarted && !mActive)
		{
			mActive = true;
			OnActivate();

			// If the stat was activated, recalculate stats
			if (mShip != null && mShip == MyPlayer.myShip && MyPlayer.onStatsChanged != null)
				MyPlayer.onStatsChanged();
		}
	}

	public virtual void OnActivate () {}
	public virtual void OnDeactivate () {}
	protected virtual void OnUpdate () {}
}
