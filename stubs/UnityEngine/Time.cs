// Stand-in for UnityEngine's Time (the engine can't be had here): written from the game's calls.
// Time is simulated: every frame advances it by Engine.frameTime (times timeScale), so runs repeat exactly.

namespace UnityEngine
{
/// <summary>
/// The simulated clock.
/// </summary>

static public class Time
{
	static internal float mTime = 0f;
	static internal float mUnscaledTime = 0f;
	static internal float mLevelLoadTime = 0f;
	static internal int mFrameCount = 0;
	static internal bool mInFixedUpdate = false;
	static float mTimeScale = 1f;

	/// <summary>
	/// Scaled seconds since the start.
	/// </summary>

	static public float time { get { return mTime; } }

	/// <summary>
	/// Scaled seconds of this frame (the fixed step inside FixedUpdate).
	/// </summary>

	static public float deltaTime { get { return mInFixedUpdate ? fixedDeltaTime : Engine.frameTime * mTimeScale; } }

	/// <summary>
	/// Seconds of this frame, not scaled.
	/// </summary>

	static public float unscaledDeltaTime { get { return Engine.frameTime; } }

	/// <summary>
	/// Unscaled seconds since the start.
	/// </summary>

	static public float unscaledTime { get { return mUnscaledTime; } }

	/// <summary>
	/// Same as deltaTime (every frame is as long as the others).
	/// </summary>

	static public float smoothDeltaTime { get { return deltaTime; } }

	/// <summary>
	/// Scaled seconds of the fixed step: one fixed step runs per frame.
	/// </summary>

	static public float fixedDeltaTime { get { return Engine.frameTime * mTimeScale; } set { } }

	/// <summary>
	/// Time at the start of the current fixed step.
	/// </summary>

	static public float fixedTime { get { return mTime; } }

	/// <summary>
	/// Simulated real seconds since the start (unscaled).
	/// </summary>

	static public float realtimeSinceStartup { get { return mUnscaledTime; } }

	/// <summary>
	/// Seconds since the last level was loaded.
	/// </summary>

	static public float timeSinceLevelLoad { get { return mTime - mLevelLoadTime; } }

	/// <summary>
	/// Frames run so far.
	/// </summary>

	static public int frameCount { get { return mFrameCount; } }

	/// <summary>
	/// Kept only.
	/// </summary>

	static public float maximumDeltaTime = 0.3333333f;

	/// <summary>
	/// Speed of the scaled clock (0 pauses it, and FixedUpdate with it).
	/// </summary>

	static public float timeScale { get { return mTimeScale; } set { mTimeScale = value < 0f ? 0f : value; } }

	/// <summary>
	/// Back to the start.
	/// </summary>

	static internal void Reset ()
	{
		mTime = 0f;
		mUnscaledTime = 0f;
		mLevelLoadTime = 0f;
		mFrameCount = 0;
		mInFixedUpdate = false;
		mTimeScale = 1f;
	}

	/// <summary>
	/// Start of a frame: advance the clock.
	/// </summary>

	static internal void Advance ()
	{
		++mFrameCount;
		mTime += Engine.frameTime * mTimeScale;
		mUnscaledTime += Engine.frameTime;
	}
}
}
