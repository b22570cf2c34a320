using UnityEngine;

/// <summary>
/// Lighthouse building. Lighthouses are minor structures that can be attacked by NPCs.
/// </summary>

public class Lighthouse : GameBuilding
{
	// Lights associated with the lighthouse
	GameLightSource[] mLights;

	/// <summary>
	/// Map icon for lighthouses is pretty basic.
	/// </summary>

	public override string mapIcon { get { return "Map Icon - Lighthouse"; } }

	/// <summary>
	/// For now not allow players to attack lighthouses due to potential negative XP penalty for NPCs.
	/// </summary>

	public override bool canBeAttacked { get { return false; } }

	/// <summary>
	/// Don't award XP for killing a lighthouse.
	/// </summary>

	public override float experienceValue { get { return 0f; } }

	/// <summary>
	/// Set the lighthouse's hull stat.
	/// </summary>

	void Awake () { SetStat(GameTools.statHull, 100); }

	/// <summary>
	/// On start we need to figure out which lights are part of it.
	/// </summary>

	protected override void Start ()
	{
		base.Start();
		mLights = GetComponentsInChildren<GameLightSource>();
		UpdateLights();
	}

	/// <summary>
	/// Update lights after health is reduced.
	/// </summary>

	protected override void OnAdjustHP (float a, float b)
	{
		base.OnAdjustHP(a, b);
		UpdateLights();
	}

	/// <summary>
	/// Adjust light sources.
	/// </summary>

	void UpdateLights ()
	{
		if (mLights != null)
		{
			for (int i = 0; i < mLights.Length; ++i)
			{
				mLights[i].alpha = (secondaryHealth == 1f) ? 1f : 0f;
			}
		}
	}

	/// <summary>
	/// Never award XP for a lighthouse.
	/// </summary>

	protected override void AwardXP () {}
}
