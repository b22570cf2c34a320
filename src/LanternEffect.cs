/*
 * Light that follows the ship's rotation and flickers around its starting intensity, shining only
 * at night and scaled by the effect's alpha.
 */
using UnityEngine;
using TNet;

/// <summary>
/// Lantern effect handles flickering.
/// </summary>

public class LanternEffect : Effect
{
	public Light lightSource;

	float mIntensity = 1f;
	float mNextUpdate = 0f;
	float mTargetIntensity = 1f;

	protected override void OnStart ()
	{
		mIntensity = lightSource.intensity;
		mTargetIntensity = mIntensity;
		// The light starts dark and is eased toward its target in OnUpdate.
		lightSource.intensity = 0f;
	}

	protected override void OnUpdate (bool alphaChanged)
	{
		// Without a ship to follow, the owner destroys the effect over the network.
		if (mShip == null && tno.isMine)
		{
			tno.DestroySelf();
		}
		else
		{
			if (mShip != null)
			{
				// Follow the target's orientation
				transform.rotation = mShip.transform.rotation;
			}

			if (mNextUpdate < Time.time)
			{
				mNextUpdate = Time.time + Random.Range(0.2f, 0.3f);
				// A new target is picked every 0.2 to 0.3 seconds, within ±30% of the base; for a
				// base of 2 that is 1.4 to 2.6.
				mTargetIntensity = mIntensity + Random.Range(-mIntensity * 0.3f, mIntensity * 0.3f);
			}

			// Towards night time, fade the light in
			float target = GameSun.isNightTime ? mTargetIntensity : 0f;

			lightSource.intensity = Mathf.Lerp(lightSource.intensity, alpha * target, Time.deltaTime * 5f);
			// The light is disabled once the eased intensity falls to 0.01 or below.
			lightSource.enabled = (lightSource.intensity > 0.01f);
		}
	}
}
