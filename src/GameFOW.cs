/*
 * Keeps one static instance that, according to GameConfig.useFogOfWar, enables or disables the fog
 * image effect together with itself, and each frame tints the attached FOWSystem's explored and
 * unexplored colors from the sun's color.
 */
using UnityEngine;

/// <summary>
/// Configures the fog of war, adjusting its color based on the game settings.
/// </summary>

[RequireComponent(typeof(FOWSystem))]
public class GameFOW : MonoBehaviour
{
	static GameFOW mInst;

	public FOWImageEffect effect;

	[System.NonSerialized]
	FOWSystem mFOW;

	[System.NonSerialized]
	bool mActive = false;

	[Range(0f, 1f)] public float unexploredAlpha = 0.2f;
	[Range(0f, 1f)] public float exploredAlpha = 0.2f;

	public static bool isActive { get { return mInst != null && mInst.mActive; } }

	public static void Refresh ()
	{
		if (mInst != null)
		{
			// Disabling this component also stops Update, so the fog colors freeze until Refresh
			// enables it again.
			if (GameConfig.useFogOfWar)
			{
				mInst.mActive = true;
				mInst.effect.enabled = true;
				mInst.enabled = true;
			}
			else
			{
				mInst.mActive = false;
				mInst.effect.enabled = false;
				mInst.enabled = false;
			}
		}
	}

	void Awake ()
	{
		mInst = this;
		mFOW = GetComponent<FOWSystem>();
	}

	void OnDestroy ()
	{
		if (mInst == this) mInst = null;
	}

	void Start() { Refresh(); }

	void Update ()
	{
		Color ambient = GameSun.color;
		int level = GameZone.challengeLevel;

		// In harder challenges, unexplored areas are fully dark.
		if (level > 12)
		{
			mFOW.unexploredColor = Color.black;
			mFOW.exploredColor = ambient;
		}
		else
		{
			// Only the alpha differs from the sun color, so at level 12 or below both areas keep
			// the ambient hue.
			mFOW.unexploredColor = ambient;
			mFOW.unexploredColor.a = unexploredAlpha;
			mFOW.exploredColor = ambient;
			mFOW.exploredColor.a = exploredAlpha;
		}
	}
}
