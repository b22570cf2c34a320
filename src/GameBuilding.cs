using UnityEngine;
using TNet;

/// <summary>
/// Structure standing on the terrain, such as a guard tower or a lighthouse. Buildings are created through Create() on
/// every player. One put up by a player starts under construction (secondary health at 0) and is finished by repairing it;
/// a destroyed one (health at 0) explodes and stays as a ruin until it's cleared away.
/// </summary>

public class GameBuilding : GameUnit
{
	/// <summary>
	/// All active buildings.
	/// </summary>

	static public new List<GameBuilding> list = new List<GameBuilding>();

	/// <summary>
	/// Effect shown where the building is blown up.
	/// </summary>

	public GameObject explosion;

	/// <summary>
	/// Radius of the flattened ground under the building, and the width of the border blending it with the terrain around.
	/// </summary>

	public float radius = 1.5f;
	public float border = 1f;

	[System.NonSerialized] float mShownProgress = 1f;

	public override string mapIcon { get { return "Map Icon - Tower"; } }
	public override Visibility mapVisibility { get { return Visibility.OnceVisited; } }
	public override string unitType { get { return "Building"; } }

	/// <summary>
	/// Create a building on every player: its prefab's path, position, angle around Y, radius of its flattened ground and
	/// its border, faction, and how far its construction has come (1 = finished).
	/// </summary>

	static public void Create (string path, Vector3 pos, float angle, float radius, float border, int factionID, float progress)
	{
		TNManager.CreateEx(14, true, path, pos, angle, radius, border, factionID, progress);
	}

	[RCC(14)]
	static GameObject OnCreateBuilding (GameObject prefab, Vector3 pos, float angle, float radius, float border, int factionID, float progress)
	{
		GameObject go = GameRoot.AddChild(prefab, pos, Quaternion.Euler(0f, angle, 0f));
		go.name = prefab.name;
		GameBuilding b = go.GetComponent<GameBuilding>();

		if (b != null)
		{
			b.radius = radius;
			b.border = border;
			b.factionID = factionID;
			b.secondaryHealth = Mathf.Clamp01(progress);
		}
		return go;
	}

	protected override void OnEnable ()
	{
		base.OnEnable();
		list.Add(this);
	}

	protected override void OnDisable ()
	{
		base.OnDisable();
		list.Remove(this);
	}

	/// <summary>
	/// Set the stats, spread the sight updates of buildings over time so they don't all happen on the same frame,
	/// show the construction and flatten the ground if the zone is already in place.
	/// </summary>

	protected virtual void Start ()
	{
		mProximityUpdate = Time.time + Random.value;
		SetInitialStats();
		mShownProgress = 1f;
		ShowProgress(0f);
		if (GameZone.isReady) FlattenTerrain();
	}

	/// <summary>
	/// Set the building's base stats.
	/// </summary>

	protected virtual void SetInitialStats () { }

	protected override void Update ()
	{
		base.Update();
		if (mShownProgress != secondaryHealth) ShowProgress(0.5f);
	}

	/// <summary>
	/// Raise the building's visible height to match its construction progress.
	/// </summary>

	void ShowProgress (float duration)
	{
		if (mShownProgress == secondaryHealth) return;
		mShownProgress = secondaryHealth;
		Renderer[] rens = GetComponentsInChildren<Renderer>();

		for (int i = 0; i < rens.Length; ++i)
		{
			if (rens[i].sharedMaterial != null)
				TweenBuildingHeight.Begin(rens[i].gameObject, duration, 0f, secondaryHealth);
		}
	}

	/// <summary>
	/// Flatten the terrain under the building to its base height.
	/// </summary>

	public void FlattenTerrain ()
	{
		if (Terrain.activeTerrain == null) return;
		Vector3 pos = position;
		ZoneCreator.FlattenTerrain(pos, radius, border, pos.y, false, true, false);
		if (PlaceTrees.instance != null) PlaceTrees.Invalidate(pos, radius + border);
	}

	/// <summary>
	/// Buildings under construction or damaged can be worked on by non-hostile units, out of combat.
	/// </summary>

	public override bool CanBeRepairedBy (GameUnit unit)
	{
		if (!this || !unit || unit == this) return false;
		if (health == 0f || (health == 1f && secondaryHealth == 1f)) return false;
		if (enemiesNearby || isInCombat) return false;
		return GameConfig.GetReaction(this, unit) != GameConfig.Reaction.Hostile;
	}

	/// <summary>
	/// Construction goes first: each tick adds a twentieth. A finished building gets its health back instead.
	/// </summary>

	public override void RepairTick (GameUnit source)
	{
		if (secondaryHealth < 1f)
		{
			AdjustHP(0f, 0.05f, source);
		}
		else
		{
			float max = maxHealth;
			if (max > 0f) AdjustHP(Mathf.Lerp(16f, 0.08f * max, 0.5f) / max, 0f, source);
		}
	}

	/// <summary>
	/// Apply the health change on the owner and share it; a building that falls to 0 awards experience and explodes.
	/// </summary>

	protected override void OnAdjustHP (float primary, float secondary)
	{
		if (health == 0f) return;

		float hp = Mathf.Clamp01(health + primary);
		float progress = Mathf.Clamp01(secondaryHealth + secondary);
		if (hp == health && progress == secondaryHealth) return;

		OnSetHP(hp, progress);
		tno.Send(17, Target.OthersSaved, hp, progress);

		if (hp == 0f)
		{
			AwardXP();
			if (onKill != null) onKill(this);
			tno.Send("OnBuildingDestroyed", Target.All);
		}
	}

	/// <summary>
	/// Show the explosion where the building stood.
	/// </summary>

	[RFC]
	protected void OnBuildingDestroyed ()
	{
		if (explosion == null) return;
		GameObject go = Drararix.DynamicRoot.Create(explosion, position, Quaternion.identity, false);
		Drararix.DynamicRoot.Destroy(go, 5f);
	}
}
