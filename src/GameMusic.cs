using UnityEngine;

/// <summary>
/// Attaching this script to an object will play the specified music clips.
/// </summary>

public class GameMusic : MonoBehaviour
{
	static bool mLoaded = false;
	static float mGlobalVolume = 1f;

	/// <summary>
	/// Music volume (saved to PlayerPrefs when changed)
	/// </summary>

	static public float globalVolume
	{
		get
		{
			if (!mLoaded)
			{
				mLoaded = true;
				// Defaults to 0.35 when nothing has been saved.
				mGlobalVolume = PlayerPrefs.GetFloat("Music", 0.35f);
			}
			return mGlobalVolume;
		}
		set
		{
			// Reading through the getter loads the saved value first, and an unchanged value is
			// not written again.
			if (globalVolume != value)
			{
				mLoaded = true;
				mGlobalVolume = value;
				PlayerPrefs.SetFloat("Music", value);
			}
		}
	}

	enum Playlist
	{
		None,
		Normal,
		Combat,
		Special,
	}
	
	public static AudioClip special;
	public AudioClip[] normal;
	public AudioClip[] combat;
	
	Playlist mPlaylist;
	AudioSource mPrev;
	AudioSource mCurrent;
	AudioClip mClip;
	float mMaxDuration = 0f;
	float mCombatEnd = 0f;

	public float volume = 1f;
	float mVolume = 1f;
	float mSpeed = 0.5f;

	/// <summary>
	/// Create two audio sources that will be played in sequence.
	/// </summary>

	void Start ()
	{
		// Two sources allow a crossfade, with one fading in while the other fades out.
		mCurrent = gameObject.AddComponent<AudioSource>();
		mPrev = gameObject.AddComponent<AudioSource>();

		mCurrent.bypassEffects = true;
		mPrev.bypassEffects = true;
		
		mCurrent.loop = true;
		mPrev.loop = true;
		
		mCurrent.rolloffMode = AudioRolloffMode.Linear;
		mPrev.rolloffMode = AudioRolloffMode.Linear;

		mCurrent.priority = 0;
		mPrev.priority = 0;
	}

	void Update ()
	{
		UpdateQueue();
		UpdateFading();
	}

	/// <summary>
	/// Choose the playlist that fits the current situation and pick the clip to play.
	/// </summary>

	void UpdateQueue ()
	{
		Playlist selected = Playlist.None;

		if (special != null)
		{
			selected = Playlist.Special;
		}
		else
		{
			const float delay = 2f;

			// If any of the enemies know about us, keep playing combat music for the next 2 seconds
			GameShip ship = MyPlayer.ship;

			if (ship != null && ship.isActive && ship.enemiesNearby)
			{
				mCombatEnd = Time.time + delay;
			}

			selected = (mCombatEnd > Time.time) ? Playlist.Combat : Playlist.Normal;
		}

		// If the playlist has changed, change the playing clip
		if (mPlaylist != selected || (mMaxDuration != 0f && mMaxDuration < Time.time))
		{
			mClip = null;
			mPlaylist = selected;
			mMaxDuration = 0f;
			mSpeed = 1f;

			if (mPlaylist == Playlist.Special)
			{
				mClip = special;
			}
			else if (mPlaylist == Playlist.Normal)
			{
				GameShip ship = MyPlayer.ship;
				if (ship != null && ship.health < 0.8f) UIProTip.Show((int)GameProtips.AllTips.Repair, "Skill - Repair");

				if (normal.Length == 0)
				{
					// With no clip and speed 0.25, the music fades out over 4 s.
					mSpeed = 0.25f;
				}
				else
				{
					// Select a random track that's not the current
					int index = Random.Range(0, normal.Length);
					mClip = normal[index];

					// Step to the next track, wrapping, so the same clip is not picked twice in a
					// row.
					if (mClip == mCurrent.clip)
					{
						index = index + 1;
						index = NGUIMath.RepeatIndex(index, normal.Length);
						mClip = normal[index];
					}

					// If there is more than one track, then play it for a duration of 1-2 minutes, then switch to the next one
					if (normal.Length > 1) mMaxDuration = Time.time + Random.Range(60f, 120f);
					mSpeed = 0.5f;
				}
			}
			else if (mPlaylist == Playlist.Combat)
			{
				// Show the combat mode tutorials
				if (MyPlayer.ship.enemiesNearby)
				{
					UIProTip.Show((int)GameProtips.AllTips.CombatIntro);
					UIProTip.Show((int)GameProtips.AllTips.FFAIntro);
				}

				if (combat.Length == 0)
				{
					mSpeed = 0.25f;
				}
				else
				{
					mClip = combat[Random.Range(0, combat.Length)];
				}
			}
			else
			{
				mClip = null;
				mSpeed = 0.25f;
			}
		}
	}

	/// <summary>
	/// Fade sources in a crossfade, then swap the sources when the fade is complete.
	/// </summary>

	void UpdateFading ()
	{
		// mVolume rises from 0 to 1 at mSpeed per second, so speed 0.5 gives a 2 s crossfade.
		mVolume += Time.deltaTime * mSpeed;
		mVolume = Mathf.Clamp01(mVolume);

		if (mCurrent.clip != null)
		{
			mCurrent.volume = mVolume * volume * globalVolume;
		}

		if (mPrev.clip != null)
		{
			mPrev.volume = (1f - mVolume) * volume * globalVolume;

			// Stopping and clearing the silent source leaves it ready for the next swap.
			if (mPrev.volume == 0f)
			{
				mPrev.Stop();
				mPrev.clip = null;
			}
		}

		// Sources swap only after the running fade completes, so a newly picked clip waits for it.
		if (mVolume == 1f && mCurrent.clip != mClip)
		{
			AudioSource source = mCurrent;
			mCurrent = mPrev;
			mPrev = source;

			mVolume = 0f;
			mCurrent.clip = mClip;
			mCurrent.volume = 0f;

			if (mClip != null)
			{
				// A random start offset keeps looping tracks from always starting at the
				// beginning.
				mCurrent.time = Random.Range(0, mClip.length);
				mCurrent.Play();
			}
		}
	}
}
