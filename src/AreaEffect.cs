using UnityEngine;
using TNet;

/// <summary>
/// Base class for area-of-effect based visuals. Handles the logic of checking which objects are within an area stores them.
/// </summary>

public abstract class AreaEffect : Effect
{
	class Entry
	{
		public GameUnit unit;
		public int counter;
	}

	List<Entry> mProximity = new List<Entry>();
	float mNextTick = 0f;
	ParticleSystem[] mParticles;
	SphereCollider mSphere;
	float[] mAlphas;

	/// <summary>
	/// How often the effect is applied to objects.
	/// </summary>

	protected virtual float tickInterval { get { return 0.5f; } }

	/// <summary>
	/// Detect proximity objects using TriggerEnter/Exit.
	/// It's a lot faster than running a Physics.OverlapSphere.
	/// </summary>

	void OnTriggerEnter (Collider col)
	{
		GameUnit unit = NGUITools.FindInParents<GameUnit>(col.gameObject);
		if (unit == null) return;

		for (int i = 0; i < mProximity.size; ++i)
		{
			Entry ent = mProximity[i];

			if (ent.unit == unit)
			{
				++ent.counter;
				return;
			}
		}

		Entry e = new Entry();
		e.unit = unit;
		e.counter = 1;
		mProximity.Add(e);
		AddUnit(unit);
		if (mProximity.size > 2 && source != null && source == MyPlayer.myShip)
		{
			int count = 0;
			for (int i = 0; i < mProximity.size; ++i)
				if (mProximity[i].unit && MyPlayer.GetReaction(mProximity[i].unit) == GameConfig.Reaction.Hostile)
					++count;
			if (count > 2) Steamworks.UnlockAchievement("AoE", true);
		}
	}

	void OnTriggerExit (Collider col)
	{
		GameUnit unit = NGUITools.FindInParents<GameUnit>(col.gameObject);
		if (unit == null) return;

		for (int i = 0; i < mProximity.size; ++i)
		{
			Entry ent = mProximity[i];
			
			if (ent.unit == unit)
			{
				if (--ent.counter == 0)
				{
					mProximity.RemoveAt(i);
					RemoveUnit(unit);
				}
				return;
			}
		}
	}

	/// <summary>
	/// Get the influence of the effect on a game unit.
	/// </summary>

	protected float GetInfluenceAmount (GameUnit unit)
	{
		for (int i = 0; i < mProximity.size; ++i)
		{
			Entry ent = mProximity[i];

			if (ent.unit == unit)
				return mAlpha;
		}
		return 0f;
	}

	/// <summary>
	/// Like %GetInfluenceAmount, but instead of using a unit it takes a position.
	/// This is a more expensive operation, but it doesn't depend on the unit table.
	/// </summary>

	protected float GetInfluenceAmount (Vector3 pos)
	{
		if (mSphere != null)
		{
			float r = mSphere.radius;
			float dist = GameTools.GetFlatDistance(pos, mTrans.position);

			if (dist < r)
			{
				float x = dist / r;
				x *= x * x;
				return mAlpha * (1f - x);
			}
		}
		return 0f;
	}

	/// <summary>
	/// Remove all references to units.
	/// </summary>

	protected override void OnDisable ()
	{
		for (int i = 0; i < mProximity.size; ++i)
		{
			Entry ent = mProximity[i];
			if (ent.unit) RemoveUnit(ent.unit);
		}
		mProximity.Clear();
		base.OnDisable();
	}

	/// <summary>
	/// Find proximity objects and acquire all necessary resources.
	/// </summary>

	protected override void OnStart ()
	{
		mSphere = GetComponentInChildren<SphereCollider>();
		mNextTick = 0f;
		mParticles = GetComponentsInChildren<ParticleSystem>();
		mAlphas = new float[mParticles.Length];

		Collider[] cols = Physics.OverlapSphere(mTrans.position, mSphere.radius, 1);
		for (int i = 0; i < cols.Length; ++i)
		{
			OnTriggerEnter(cols[i]);
		}

		for (int i = 0, imax = mParticles.Length; i < imax; ++i)
			mAlphas[i] = mParticles[i].startColor.a;
	}

	protected override void OnUpdate (bool alphaChanged)
	{
		// Cache the deltaTime and decrease next tick count
		mNextTick -= Time.deltaTime;

		if (alphaChanged)
		{
			for (int i = 0, imax = mParticles.Length; i < imax; ++i)
			{
				ParticleSystem ps = mParticles[i];

				if (ps)
				{
					Color c = ps.startColor;
					c.a = mAlphas[i] * mAlpha;
					ps.startColor = c;
				}
			}
		}

		if (mNextTick < 0f)
		{
			mNextTick += tickInterval;

			for (int i = 0; i < mProximity.size; )
			{
				GameUnit unit = mProximity[i].unit;

				if (unit == null)
				{
					mProximity.RemoveAt(i);
				}
				else
				{
					if (unit.isActive) TickEffect(unit);
					++i;
				}
			}
		}
		base.OnUpdate(alphaChanged);
	}

	protected override void OnDisarm ()
	{
		if (mParticles != null)
		{
			for (int i = 0, imax = mParticles.Length; i < imax; ++i)
			{
				ParticleSystem ps = mParticles[i];

				if (ps)
				{
					mParticles[i].enableEmission =  false;
				}
			}
		}
	}

	/// <summary>
	/// Prepare the specified unit.
	/// </summary>

	protected virtual void AddUnit (GameUnit target) { }

	/// <summary>
	/// Effect ticking should occur here.
	/// </summary>

	protected virtual void TickEffect (GameUnit target) { }

	/// <summary>
	/// One more cleanup opportunity.
	/// </summary>

	protected virtual void RemoveUnit (GameUnit target) { }
}
