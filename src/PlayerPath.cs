/*
 * Picks a source ship and a target point on a timer, asks pathfinding for a route between them,
 * and draws the result with two alternating spline objects that cross-fade. UpdatePath runs every
 * half second while there is no source and every two seconds once one exists, and OnPath receives
 * each finished query. LateUpdate fades a shared spline alpha in while the source is far enough
 * from the target and out otherwise.
 */
using UnityEngine;

/// <summary>
/// Draws a spline path from the followed ship towards its current destination, if any.
/// </summary>

public class PlayerPath : MonoBehaviour
{
	/// <summary>
	/// Compared as a squared flat distance, so a source within 12 units of its target (144 squared)
	/// hides the path.
	/// </summary>
	const float minDistance = 12f;

	static PlayerPath mInst;

	public Texture2D texture;
	public Shader shader;

	[System.NonSerialized] Vector3 mTargetPos = Vector3.zero;
	[System.NonSerialized] float mAlpha = 0f;

	[System.NonSerialized] GameObject mGo0;
	[System.NonSerialized] GameObject mGo1;

	[System.NonSerialized] GameShip mSource;
	[System.NonSerialized] SplinePath mPath0;
	[System.NonSerialized] SplinePath mPath1;
	[System.NonSerialized] bool mOdd = true;

	[System.NonSerialized] bool mNeedsPath = false;

	void Awake ()
	{
		if (mInst == null)
		{
			mInst = this;
			// Starting at zero makes the first path fade in instead of appearing at once.
			SplinePath.globalAlpha = 0f;
		}
	}

	void OnDisable ()
	{
		if (mGo0 != null)
		{
			Destroy(mGo0);
			mGo0 = null;
		}

		if (mGo1 != null)
		{
			Destroy(mGo1);
			mGo1 = null;
		}
	}

	void OnDestroy () { if (mInst == this) mInst = null; }

	void Start ()
	{
		InvokeRepeating("Periodic50", 0.5f, 0.5f);
		InvokeRepeating("Periodic200", 0.5f, 2f);
	}

	void LateUpdate ()
	{
		if (mSource && mSource != null)
		{
			float minSqr = minDistance;
			minSqr *= minSqr;
			mNeedsPath = GameTools.GetFlatSqrDistance(mSource.position, mTargetPos) > minSqr;
		}
		else mNeedsPath = false;

		if (mSource && mNeedsPath)
		{
			if (mAlpha == 1f) return;
			mAlpha = NGUIMath.SpringLerp(mAlpha, 1f, 4f, Time.deltaTime);
			// Snapping to 1 lets the early return above skip further work, since the spring lerp
			// only approaches its goal.
			if (mAlpha > 0.99f) mAlpha = 1f;
		}
		else
		{
			if (mAlpha == 0f) return;
			mAlpha = NGUIMath.SpringLerp(mAlpha, 0f, 4f, Time.deltaTime);
			if (mAlpha < 0.01f) mAlpha = 0f;
		}

		SplinePath.globalAlpha = mAlpha;
	}

	void Periodic50 ()
	{
		if (!mSource) UpdatePath();
	}

	void Periodic200 ()
	{
		if (mSource) UpdatePath();
	}

	/// <summary>
	/// Determine the source and target of the calculated path.
	/// </summary>

	void UpdatePath ()
	{
		// Cleared first so the source stays null when no branch below finds a target, which both
		// fades the path out and switches to the half-second retry.
		mSource = null;

		if (MyPlayer.ship)
		{
			if (GameSkill.activeSkill != null)
			{
				if (GameSkill.activeSkill is SkillBuildTown)
				{
					var ts = ProceduralTowns.instance.FindClosest(MyPlayer.ship.position);

					if (ts == null)
					{
						NGUITools.PlaySound(GameAudio.instance.error);
						GameSkill.activeSkill.Deactivate();
						UIStatusBar.ShowLocalized("No town spots");
					}
					else
					{
						mSource = MyPlayer.ship;
						mTargetPos = ts.pos;
					}
				}
			}
			else
			{
				var q = MyPlayer.GetQuest<QuestWreck>();

				if (q != null)
				{
					var sw = Shipwreck.GetClosest(1000f);

					if (sw != null)
					{
						mSource = MyPlayer.myShip;
						mTargetPos = sw.position;
					}
				}
			}

			// Any case above that left the source unset, including a non-town skill, falls back to
			// the selected target, using a town's dock position when it is a town.
			if (mSource == null && MyPlayer.target)
			{
				mSource = MyPlayer.myShip;

				var t = MyPlayer.target as GameTown;

				if (t != null)
				{
					mTargetPos = t.dockPos;
				}
				else
				{
					mTargetPos = MyPlayer.target.position;
				}
			}
		}
		else if (ShipCameraTarget.target && !ShipCameraTarget.target.playerControlled && ShipCameraTarget.target.ai != null)
		{
			mTargetPos = ShipCameraTarget.target.ai.pathTarget;
			mSource = ShipCameraTarget.target;
		}

		if (mSource)
		{
			Pathfinding.instance.CreateQuery(mSource.position, mTargetPos, float.MinValue, mSource.effectiveClearance, null, OnPath, true);
		}
	}

	/// <summary>
	/// Completed path.
	/// </summary>

	void OnPath (PFQuery query)
	{
		// Each spline object is created only when a result first needs it.
		if (mOdd && mPath0 == null)
		{
			mGo0 = new GameObject("Spline Path 0");
			mGo0.layer = LayerMask.NameToLayer("Ignore Raycast");
			mPath0 = mGo0.AddComponent<SplinePath>();
			mPath0.texture = texture;
			mPath0.shader = shader;
		}

		if (!mOdd && mPath1 == null)
		{
			mGo1 = new GameObject("Spline Path 1");
			mGo1.layer = LayerMask.NameToLayer("Ignore Raycast");
			mPath1 = mGo1.AddComponent<SplinePath>();
			mPath1.texture = texture;
			mPath1.shader = shader;
		}

		SplinePath path;

		// The spline being filled fades in while the other fades out, and mOdd flips below so the
		// next result uses the other one.
		if (mOdd)
		{
			path = mPath0;
			if (mPath1 != null) mPath1.targetAlpha = 0f;
		}
		else
		{
			path = mPath1;
			if (mPath0 != null) mPath0.targetAlpha = 0f;
		}

		path.Clear();
		path.targetAlpha = 1f;

		mOdd = !mOdd;

		int max = query.nodeCount;
		if (max > 12) max = 12;

		// Only every second node from index 2 below 12 is drawn; a 20-node path adds nodes 2, 4,
		// 6, 8 and 10.
		for (int i = 2; i < max; i += 2)
		{
			var node = query.GetNode(i);
			path.Add(node.pos);
		}

		// The query goes back to the pool only after its nodes have been read.
		Pathfinding.instance.RecycleQuery(query);
	}
}
