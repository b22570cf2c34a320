/*
 * Flickers a Light around its starting intensity, fading it toward a new random target every 0.2
 * to 0.3 seconds, and fades it to zero by day when onlyNightTime is set.
 */
using UnityEngine;

/// <summary>
/// Flickering light source that can be limited to night time.
/// </summary>

[RequireComponent(typeof(Light))]
public class GameLightSource : MonoBehaviour
{
	Light mLight;
	float mIntensity = 1f;
	float mTargetIntensity = 1f;
	float mNextUpdate;
	public bool onlyNightTime = true;
	[Range(0f, 1f)] public float alpha = 1f;

	void Awake () { mLight = light; }

	void Start ()
	{
		mIntensity = mLight.intensity;
		mTargetIntensity = mIntensity;
		mLight.intensity = 0f;
	}

	void Update ()
	{
		if (mNextUpdate < Time.time)
		{
			mNextUpdate = Time.time + Random.Range(0.2f, 0.3f);
			// Targets stay within 30% of the base, so a base of 2 gives a target between 1.4 and
			// 2.6.
			mTargetIntensity = mIntensity + Random.Range(-mIntensity * 0.3f, mIntensity * 0.3f);
		}

		float target = (GameSun.isNightTime || !onlyNightTime ? mTargetIntensity : 0f);
		mLight.intensity = Mathf.Lerp(mLight.intensity, alpha * target, Time.deltaTime * 5f);
		light.enabled = mLight.intensity > 0.01f;
	}
}
