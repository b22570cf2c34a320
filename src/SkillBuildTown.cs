using UnityEngine;
using TNet;

/// <summary>
/// Skill used by players to discover new places to build towns.
/// </summary>

public class SkillBuildTown : GameSkill
{
	/// <summary>
	/// Spots are shown within 16 units but can only be used within 8 units.
	/// </summary>
	const float showTargetDistance = 16f;
	const float skillBecomesUsableDistance = 8f;

	/// <summary>
	/// Pairs a town spot with the marker object and clickable target spawned for it.
	/// </summary>
	class Entry
	{
		public ProceduralTowns.TownSpot spot;
		public GameObject go;
		public ClickableTarget target;
	}

	GameObject mPrefab;
	UIClickableTarget mCT;
	TNet.List<Entry> mTargets = new TNet.List<Entry>();

	static Color validColor = new Color(0.3f, 1f, 0f);
	static Color invalidColor = new Color(1f, 0.3f, 0f);

	public override float baseCooldown { get { return 30f; } }
	public override SkillType type { get { return SkillType.Peace; } }
	public override string skillIcon { get { return "Skill - House"; } }

	/// <summary>
	/// This skill is only usable if the ship is not flying.
	/// </summary>

	public override bool isUsable
	{
		get
		{
			if (!base.isUsable) return false;
			GameAirShip air = mUnit as GameAirShip;
			return air == null || !air.isFlying;
		}
	}

	/// <summary>
	/// Make sure that we got the data we need, just in case.
	/// </summary>

	protected override void OnActivate ()
	{
		// Spots are determined on activation so the list read in Update is filled.
		ProceduralTowns.instance.DetermineSpots();
		mPrefab = Resources.Load<GameObject>("Prefabs/Ground Target");
	}

	/// <summary>
	/// On mouse click on default clickable targets.
	/// </summary>

	protected override void OnGenericClick (GameObject go)
	{
		// Clicks on anything that is not a ClickableTarget give an error.
		if (go == null || go.GetComponent<ClickableTarget>() == null)
		{
			NGUITools.PlaySound(GameAudio.instance.error);
			if (mUnit.hudText != null)
				mUnit.hudText.AddLocalized("Invalid location", Color.yellow, 2f);
		}
	}

	/// <summary>
	/// Cancel the skill and sever all connections.
	/// </summary>

	override protected void OnDeactivate ()
	{
		for (int i = 0; i < mTargets.size; ++i)
			mTargets[i].target.DestroySelf();

		mTargets.Clear();

		if (mCT != null)
		{
			mCT.DestroySelf();
			mCT = null;
		}
	}

	/// <summary>
	/// Periodically remove or add relevant targets.
	/// </summary>

	protected override void Update ()
	{
		base.Update();

		// Markers are tracked only while this is the active skill.
		if (activeSkill != this) return;

		Vector3 pos = mUnit.position;

		// Hysteresis: markers are removed beyond 16.8 units (squared 282.24) and added inside 15.2
		// units (squared 231.04). Between those radii nothing changes, which stops markers from
		// flickering at the edge.
		float rs = showTargetDistance * 1.05f;
		float rs2 = showTargetDistance * 0.95f;
		rs *= rs;
		rs2 *= rs2;

		// The index only advances when nothing is removed, so no entry is skipped.
		for (int i = 0; i < mTargets.size; )
		{
			Entry e = mTargets[i];
			float sqrDist = (e.spot.pos - pos).sqrMagnitude;

			if (sqrDist > rs)
			{
				mTargets.RemoveAt(i);
				e.target.DestroySelf();
			}
			else ++i;
		}

		TNet.List<ProceduralTowns.TownSpot> spots = ProceduralTowns.instance.spots;

		for (int i = 0; i < spots.size; ++i)
		{
			ProceduralTowns.TownSpot spot = spots[i];
			float sqrDist = (spot.pos - pos).sqrMagnitude;
			// AddSpot ignores spots that already have an entry.
			if (sqrDist < rs2) AddSpot(spot);
		}

		Entry closest = null;

		// The controller scheme disables hover, so we need to automatically set the nearest location
		if (UICamera.currentScheme == UICamera.ControlScheme.Controller && MyPlayer.ship != null)
		{
			// The nearest marker is measured from the player's ship, not from mUnit.
			Vector3 shipPos = MyPlayer.ship.position;
			float dist = float.MaxValue;
			for (int i = 0; i < mTargets.size; ++i)
			{
				Entry e = mTargets[i];
				float d = (e.spot.pos - shipPos).sqrMagnitude;
				if (d < dist) { dist = d; closest = e; }
			}
		}

		if (closest == null)
		{
			if (mCT != null)
			{
				mCT.DestroySelf();
				mCT = null;
			}
		}
		else
		{
			if (mCT != null)
			{
				// If the icon already points at the closest marker, it is kept as is.
				if (mCT.target == closest.go.transform) return;
				mCT.DestroySelf();
			}

			mCT = UIClickableTarget.Create(closest.go.transform, skillIcon);
			mCT.onClick = closest.target.OnClickIcon;
		}
	}

	/// <summary>
	/// Add a new spot to the list.
	/// </summary>

	void AddSpot (ProceduralTowns.TownSpot spot)
	{
		for (int i = 0; i < mTargets.size; ++i)
		{
			if (mTargets[i].spot == spot)
				return;
		}

		Vector3 pos = spot.pos;
		// The marker sits at the sampled ground height instead of the spot's own y.
		pos.y = GameTools.SampleHeight(pos);

		Entry e = new Entry();
		e.spot = spot;
		e.go = GameRoot.AddChild(mPrefab);
		e.go.transform.position = pos;
		e.target = NGUITools.AddMissingComponent<ClickableTarget>(e.go);
		e.target.onUpdate = OnTargetUpdate;
		e.target.onClick = OnTargetClick;
		e.target.icon = skillIcon;
		// This runs once now so the colour and size are right before the first update.
		OnTargetUpdate(e.target);

		mTargets.Add(e);
	}

	/// <summary>
	/// We want to update the color of the target.
	/// </summary>

	void OnTargetUpdate (ClickableTarget target)
	{
		Vector3 pos = target.transform.position;
		pos.y = 0f;
		float dist = GameTools.GetFlatDistance(pos, mUnit.position);
		bool valid = (dist < skillBecomesUsableDistance);

		// Update the target's color
		target.color = valid ? validColor : invalidColor;

		// Don't allow the icon to become small if the player isn't close enough
		if (!valid)
		{
			// isClose turns on inside 8 units but only turns off beyond 8.4, so the icon does not
			// flicker at the edge.
			if (target.isClose && dist > skillBecomesUsableDistance + 0.4f)
				target.isClose = false;
		}
		else target.isClose = valid;
	}

	/// <summary>
	/// We want to create a town.
	/// </summary>

	void OnTargetClick (ClickableTarget target)
	{
		Vector3 pos = target.transform.position;
		pos.y = 0f;
		float dist = GameTools.GetFlatDistance(pos, mUnit.position);

		// Distance is checked again at click time, independent of the marker colour.
		if (dist > skillBecomesUsableDistance)
		{
			NGUITools.PlaySound(GameAudio.instance.error);
			mUnit.hudText.AddLocalized("Too far", Color.yellow, 2f);
		}
		else
		{
			// The skill is deactivated before the window opens, whether or not the position is
			// accepted. ResetCooldown is handed to the window.
			Deactivate();

			if (UIGameWindow.ShowCreateTown(pos, ResetCooldown))
			{
				// The ship brakes only when the town window actually opened.
				MyPlayer.myShip.ForceBrake();
			}
			else
			{
				NGUITools.PlaySound(GameAudio.instance.error);
				mUnit.hudText.AddLocalized("Invalid location", Color.yellow, 2f);
			}
		}
	}
}
