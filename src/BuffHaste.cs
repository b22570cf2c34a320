/*
 * Plays a looping repair sound while enabled and, about once a second, heals the unit by a
 * fraction of strength on the client that owns it.
 */
using UnityEngine;
using Drararix;

/// <summary>
/// Buff that gradually repairs the unit while it lasts.
/// </summary>

public class BuffHaste : Buff
{
	[System.NonSerialized] float mNextTick = 0f;

	protected override void OnEnable ()
	{
		base.OnEnable();
		Drararix.LoopingSound.Play(gameObject, GameAudio.instance.repair, 0.35f, 10f);
	}

	protected override void OnDisable ()
	{
		Drararix.LoopingSound.Stop(gameObject, GameAudio.instance.repair);
		base.OnDisable();
	}

	protected override void OnUpdate ()
	{
		if (mNextTick < Time.time)
		{
			mNextTick = Time.time + 1f;

			if (mUnit.isActive && mUnit.tno.isMine)
			{
				// A strength of 50 gives 0.05 per tick, and the second argument is twice that.
				float amount = 0.001f * strength;
				mUnit.AdjustHP(amount, amount * 2f);
			}
		}
	}
}
