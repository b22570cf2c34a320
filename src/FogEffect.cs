/*
 * Fog area that registers each enabled instance in a static list for position queries and, each
 * tick, refreshes a fog buff on units inside it.
 */
using UnityEngine;
using TNet;

/// <summary>
/// Area of effect "fog" visual.
/// </summary>

public class FogEffect : AreaEffect
{
	static TNet.List<FogEffect> mList = new TNet.List<FogEffect>();

	static public float GetInfluence (Vector3 pos)
	{
		float value = 0f;

		// Overlapping fogs yield the strongest influence, not their sum; with no fog enabled the
		// result stays 0.
		for (int i = 0; i < mList.size; ++i)
			value = Mathf.Max(value, mList[i].GetInfluenceAmount(pos));
		
		return value;
	}

	protected override void OnEnable ()
	{
		base.OnEnable();
		mList.Add(this);
	}

	protected override void OnDisable ()
	{
		base.OnDisable();
		mList.Remove(this);
	}

	protected override void TickEffect(GameUnit target)
	{
		if (target is GameAirShip)
		{
			GameAirShip air = target as GameAirShip;
			// Air ships more than 2 units above the fog are not buffed.
			if (air.offset.position.y - transform.position.y > 2f) return;
		}
		Buff buff = NGUITools.AddMissingComponent<BuffFog>(target.gameObject);
		buff.Refresh(strength, 2f);
	}
}
