using UnityEngine;

/// <summary>
/// Attaching this script to an object will allow the user to change graphics settings.
/// </summary>

public class GraphicsQuality : MonoBehaviour
{
	static bool mLoaded = false;
	static float mLevel = 0;

	/// <summary>
	/// Graphics quality level (saved to PlayerPrefs when changed)
	/// </summary>

	static public float level
	{
		get
		{
			if (!mLoaded)
			{
				mLoaded = true;
				mLevel = PlayerPrefs.GetFloat("Graphics", 0.75f);
			}
			return mLevel;
		}
		set
		{
			value = Mathf.Clamp01(value);

			if (value != level)
			{
				mLevel = value;
				PlayerPrefs.SetFloat("Graphics", value);
				UpdateAll();
			}
		}
	}

	// Delegate type
	public delegate void OnGraphicsChanged (float level);

	// List of delegates
	static public OnGraphicsChanged onChange = null;

	static GraphicsQuality mInst;

	void Awake () { mInst = this; }

	void Start () { UpdateAll(); }

	void OnDestroy ()
	{
		onChange = null;
		mInst = null;
	}

	static void UpdateAll ()
	{
		if (DrararixWater.instance != null) DrararixWater.instance.quality = (DrararixWater.Quality)Mathf.RoundToInt(level * 4f);

		int height = Screen.height;

		// Less antialiasing is used on high resolution screens
		if (level > 0.5f && height < 1201)
		{
			QualitySettings.antiAliasing = 4;
		}
		else if (level > 0.25f && height < 1441)
		{
			QualitySettings.antiAliasing = 2;
		}
		else
		{
			QualitySettings.antiAliasing = 0;
		}

		if (mInst != null) mInst.StartCoroutine("RebuildTextures");
		else UIMinimap.RebuildTextures();

		if (onChange != null) onChange(level);
	}

	System.Collections.IEnumerator RebuildTextures ()
	{
		yield return null;
		UIMinimap.RebuildTextures();
	}
}
