/*
 * Drives a shared day-night cycle: the owning client stamps a start time from server time and
 * sends it to the others. Every client then derives the fraction of the day from elapsed server
 * time. That fraction poses the sun by sampling its animation, and the resulting direction, light
 * colour and intensity are published through static fields. Shadow quality follows the graphics
 * level.
 */
using UnityEngine;
using TNet;

[RequireComponent(typeof(Animation))]
public class GameSun : TNBehaviour
{
	static public Vector3 direction = Vector3.down;
	static public float time = 0.25f;
	static public Color color = Color.white;
	static public float intensity = 0.65f;
	/// <summary>
	/// Night wraps past midnight: fractions below 0.23 or above 0.93.
	/// </summary>
	static public bool isNightTime { get { return time < 0.23f || time > 0.93f; } }

	Animation mAnim;
	Transform mTrans;
	AnimationState mState;
	Light mLight;
	long mStart = 0;
	public float dayTime = 0.25f;
	public float dayLength = 120f;

	float mLastTime = -1f, mLastQuality = -1f;

	void Awake ()
	{
		mTrans = transform;
		mLight = light;
	}

	void Update ()
	{
		if (TNManager.isJoiningChannel) return;

		if (mStart == 0)
		{
			if (!tno.isMine) return;
			mStart = TNManager.serverTime;
			tno.Send("SetStartTime", Target.OthersSaved, mStart);
		}

		// Update the day's time
		if (dayLength > 0f)
		{
			// Example: 60 s elapsed with dayLength 120 gives 0.25 + 0.5 = 0.75.
			double days = 0.25 + (TNManager.serverTime - mStart) * 0.001 / dayLength;
			// Dropping the whole days keeps dayTime in [0, 1).
			dayTime = (float)(days - (long)days);
			time = dayTime;
		}

		// Update the sun's animation and direction
		if (mLastTime != dayTime)
		{
			mLastTime = dayTime;

			if (mAnim == null)
			{
				mAnim = GetComponent<Animation>();
				mAnim.Play();
				// Only the first animation state is used.
				foreach (AnimationState st in mAnim) { mState = st; break; }
				mAnim.enabled = false;
			}

			mState.normalizedTime = dayTime;
			// Enabling the animation only around Sample poses the sun at dayTime without letting
			// playback advance it.
			mAnim.enabled = true;
			mAnim.Sample();
			mAnim.enabled = false;

			direction = mTrans.rotation * Vector3.forward;
			color = mLight.color;
			intensity = mLight.intensity;
		}

		// Update shadows
		if (mLastQuality != GraphicsQuality.level)
		{
			mLastQuality = GraphicsQuality.level;
			if (mLastQuality > 0.501f) mLight.shadows = LightShadows.Soft;
			else if (mLastQuality > 0.19f) mLight.shadows = LightShadows.Hard;
			else mLight.shadows = LightShadows.None;
		}
	}

	/// <summary>
	/// Non-owners receive the owner's start here; until then mStart stays zero and Update returns
	/// early.
	/// </summary>
	[RFC]
	protected void SetStartTime (long val) { mStart = val; }
}
