/*
 * Base for skills aimed at a point or a unit. On activation it spawns a highlight whose
 * UpdateTarget callback checks height, fog, snapping, air targets, subclass rules, blocking layers
 * and range. The first failing check sets mError and the highlight colour. When every check
 * passes, a non-interactive icon follows the aimed transform. Use with a position refuses and
 * shows the stored error otherwise. Layer names are turned into bit masks once in Awake.
 */
using UnityEngine;

/// <summary>
/// Targetable skill adds number of restrictions that the targeting must adhere to before the skill can be used.
/// </summary>

public abstract class TargetableSkill : GameSkill
{
	virtual public float minRange { get { return 0f; } }
	virtual public float maxRange { get { return 8f; } }
	virtual public float targetRadius { get { return 3f; } }
	virtual public float minHeight { get { return float.MinValue; } }
	virtual public float maxHeight { get { return float.MaxValue; } }
	virtual public bool useTerrainHeight { get { return false; } }
	virtual public string[] raycastLayers { get { return new string[] { "Terrain", "Water" }; } }
	virtual public string[] eliminationLayers { get { return null; } }
	virtual public string highlightPrefabPath { get { return "Prefabs/Ground Target"; } }
	virtual public bool isAffectedByFog { get { return true; } }
	virtual public GameTarget.Snapping snapping { get { return GameTarget.Snapping.None; } }

	/// <summary>
	/// Both bounds are inclusive: with range 3 to 8, squared distances from 9 to 64 pass.
	/// </summary>
	public override bool IsCloseEnoughSqr (float sqrDistance)
	{
		float _min = minRange;
		float _max = maxRange;
		_min *= _min;
		_max *= _max;

		if (sqrDistance < _min) return false;
		if (sqrDistance > _max) return false;
		return true;
	}

	protected GameObject mPrefab;
	protected GameTarget mTarget;
	protected UIClickableTarget mCT;
	protected int mRaycastMask = 0;
	protected int mEliminationMask = 0;
	protected string mError;
	protected Transform mDesiredTransform;

	protected override void Awake ()
	{
		base.Awake();

		// If the prefab fails to load, OnActivate spawns no highlight.
		mPrefab = Resources.Load<GameObject>(highlightPrefabPath);

		string[] layers = raycastLayers;

		if (layers != null)
		{
			// Each named layer adds its bit to the mask.
			for (int i = 0, imax = layers.Length; i < imax; ++i)
				mRaycastMask |= 1 << LayerMask.NameToLayer(layers[i]);
		}

		layers = eliminationLayers;

		if (layers != null)
		{
			for (int i = 0, imax = layers.Length; i < imax; ++i)
				mEliminationMask |= 1 << LayerMask.NameToLayer(layers[i]);
		}
	}

	protected override void OnActivate ()
	{
		if (mPrefab != null)
		{
			var go = Drararix.DynamicRoot.Create(mPrefab);
			mTarget = NGUITools.AddMissingComponent<GameTarget>(go);
			mTarget.snapping = snapping;
			mTarget.onUpdate = UpdateTarget;
			mTarget.layerMask = mRaycastMask;
			mTarget.color = Color.red;
			mTarget.size = targetRadius;
			mTarget.owner = this;

			if (MyPlayer.ship == mUnit && UICamera.currentScheme == UICamera.ControlScheme.Controller)
			{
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
	/// Update the target's destination.
	/// </summary>

	private void UpdateTarget (GameTarget target)
	{
		mError = null;
		Vector3 pos = target.position;
		mDesiredTransform = null;

		// Terrain height must be taken into account
		if (useTerrainHeight)
		{
			Terrain ter = Terrain.activeTerrain;

			if (ter != null)
			{
				// Moves the point onto the terrain surface, offset by the terrain's own height.
				pos.y = ter.SampleHeight(pos) + ter.transform.position.y;
			}
		}
		target.transform.position = pos;
		target.size = targetRadius;

		// For a unit, the height check uses its aim point, including any lead from GetAimTarget.
		if (target.unit != null) pos = GetAimTarget(target.unit);

		if (pos.y < minHeight || pos.y > maxHeight)
		{
			mError = "Invalid location";
			target.color = Color.red;
		}
		else if (isAffectedByFog && !mUnit.hasTrueSight && FogEffect.GetInfluence(mTarget.position) > 0.25f)
		{
			mError = "Target not in view";
			target.color = Color.red;
		}
		else if ((snapping != GameTarget.Snapping.None) && (target.unit == null) && ((snapping & GameTarget.Snapping.CanBeTerrain) == 0))
		{
			mError = "Target required";
			target.color = Color.yellow;
		}
		else if (groundTargetOnly && target.unit != null && target.unit is GameAirShip)
		{
			mError = "Ground target";
			target.color = Color.yellow;
		}
		else
		{
			// The subclass hook runs only after the built-in checks pass, and the blocking sphere
			// is tested only if the hook also passes.
			mError = OnUpdateTarget(target);

			if (mEliminationMask != 0 && targetRadius > 0f && mError == null && mEliminationMask != 0 && Physics.CheckSphere(target.position, targetRadius, mEliminationMask))
			{
				mError = "Target blocked";
				target.color = Color.red;
			}
		}

		if (mError == null)
		{
			// Range is checked last, on flat distance, and marks the highlight yellow rather than
			// red.
			float flatDist = GameTools.GetFlatDistance(mTarget.position, mUnit.position);

			if (flatDist > maxRange)
			{
				mError = "Too far";
				target.color = Color.yellow;
			}
			else if (flatDist < minRange)
			{
				mError = "Too close";
				target.color = Color.yellow;
			}
		}

		if (mError == null)
		{
			target.color = Color.green;

			if (target.unit != null)
			{
				// The unit's aimTarget is preferred over its root transform.
				mDesiredTransform = (target.unit.aimTarget != null) ? target.unit.aimTarget : target.unit.transform;
			}
			else
			{
				mDesiredTransform = target.transform;
			}

			// If the transforms don't match, clear the UICT
			if (mCT != null && mCT.target != mDesiredTransform)
			{
				mCT.DestroySelf();
				mCT = null;
			}

			if (mCT == null)
			{
				mCT = UIClickableTarget.Create(mDesiredTransform, skillIcon);
				mCT.MakeNotInteractable();
			}
		}
		else if (mCT != null)
		{
			mCT.DestroySelf();
			mCT = null;
		}
	}

	/// <summary>
	/// This function can be overwritten by affixes to add new restrictions to target usability.
	/// Return a non-empty string to interrupt skill usage and display a warning message.
	/// </summary>

	virtual protected string OnUpdateTarget(GameTarget target)
	{
		return null;
	}

	protected override void OnUse (Vector3 pos)
	{
		if (MyPlayer.ship == mUnit)
		{
			Drararix.InputManager.Vibrate(0.65f);
		}
	}

	protected override void OnDeactivate ()
	{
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
	/// Generic click handler used by the UIClickableTarget.
	/// </summary>

	protected override void OnGenericClick (GameObject go)
	{
		// A snapped unit is used as a unit; otherwise the raw ground position is used.
		if (mTarget.unit)
		{
			Use(mTarget.unit);
		}
		else
		{
			Use(mTarget.position);
		}
	}

	/// <summary>
	/// Custom Use function because TargetableSkills are unique in caring about position.
	/// </summary>

	public override bool Use (Vector3 pos)
	{
		// A stored error blocks the use with a sound and a message before the base Use runs.
		if (!string.IsNullOrEmpty(mError))
		{
			NGUITools.PlaySound(GameAudio.instance.error);
			if (mUnit.hudText != null) mUnit.hudText.AddLocalized(mError, Color.yellow, 2f);
			return false;
		}
		return base.Use(pos);
	}
}
