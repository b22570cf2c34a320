// Stand-in for UnityEngine's AudioSource, AudioClip and AudioListener (the engine can't be had here): written from the game's calls; silent, but playing lasts the clip's length in simulated time.
using System;

namespace UnityEngine
{
	public enum AudioRolloffMode { Logarithmic = 0, Linear = 1, Custom = 2 }
	public enum AudioVelocityUpdateMode { Auto = 0, Fixed = 1, Dynamic = 2 }

	/// <summary>
	/// A sound, known by its name and length in seconds.
	/// </summary>

	public class AudioClip : Object
	{
		public float length = 1f;
		public int frequency = 44100;
		public int channels = 2;

		public AudioClip () { }

		public int samples { get { return Mathf.RoundToInt(length * frequency); } }
		public bool isReadyToPlay { get { return true; } }

		/// <summary>
		/// A clip of the given number of samples at the frequency (the host makes its clips this way).
		/// </summary>

		static public AudioClip Create (string name, int lengthSamples, int channels, int frequency, bool _3D, bool stream)
		{
			AudioClip c = new AudioClip();
			c.name = name;
			c.length = (float)lengthSamples / Math.Max(1, frequency);
			c.channels = channels;
			c.frequency = frequency;
			return c;
		}
	}

	/// <summary>
	/// Plays clips silently: isPlaying is true from Play until the clip's length (over the pitch) has passed in
	/// simulated time, or until Stop; a looping source plays until stopped.
	/// </summary>

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public float pitch = 1f;
		public bool loop = false;
		public bool mute = false;
		public bool playOnAwake = true;
		public bool bypassEffects = false;
		public bool ignoreListenerVolume = false;
		public bool ignoreListenerPause = false;
		public int priority = 128;
		public float minDistance = 1f;
		public float maxDistance = 500f;
		public float panLevel = 1f;
		public float pan = 0f;
		public float spread = 0f;
		public float dopplerLevel = 1f;
		public AudioRolloffMode rolloffMode = AudioRolloffMode.Logarithmic;
		public AudioVelocityUpdateMode velocityUpdateMode = AudioVelocityUpdateMode.Auto;

		bool mPlaying = false;
		bool mPaused = false;
		float mStart = 0f;
		float mEnd = 0f;
		float mPausedAt = 0f;
		float mOneShotEnd = 0f;

		float Duration (AudioClip c)
		{
			if (c == null) return 0f;
			return c.length / Math.Max(0.01f, Math.Abs(pitch));
		}

		public bool isPlaying
		{
			get
			{
				if (mPaused) return false;
				if (mPlaying && (loop || Time.time < mEnd)) return true;
				return Time.time < mOneShotEnd;
			}
		}

		/// <summary>
		/// Seconds into the clip.
		/// </summary>

		public float time
		{
			get
			{
				if (!mPlaying || clip == null) return 0f;
				float t = ((mPaused ? mPausedAt : Time.time) - mStart) * Math.Abs(pitch);
				return loop && clip.length > 0f ? t % clip.length : Math.Min(t, clip.length);
			}
			set
			{
				mStart = Time.time - value / Math.Max(0.01f, Math.Abs(pitch));
				mEnd = mStart + Duration(clip);
			}
		}

		public void Play ()
		{
			if (mPaused && mPlaying)
			{
				// Resume where it was paused
				float shift = Time.time - mPausedAt;
				mStart += shift;
				mEnd += shift;
				mPaused = false;
				return;
			}
			mPaused = false;
			mPlaying = clip != null;
			mStart = Time.time;
			mEnd = mStart + Duration(clip);
		}

		/// <summary>
		/// The delay is ignored and play starts at once, unlike Unity, which waits that many
		/// samples at 44100 Hz.
		/// </summary>
		public void Play (ulong delay) { Play(); }
		public void PlayDelayed (float delay) { Play(); mStart += delay; mEnd += delay; }

		public void Stop ()
		{
			mPlaying = false;
			mPaused = false;
			mOneShotEnd = 0f;
		}

		public void Pause ()
		{
			if (!mPlaying || mPaused) return;
			mPaused = true;
			mPausedAt = Time.time;
		}

		public void PlayOneShot (AudioClip c) { PlayOneShot(c, 1f); }

		public void PlayOneShot (AudioClip c, float volumeScale)
		{
			if (c == null) return;
			mOneShotEnd = Math.Max(mOneShotEnd, Time.time + Duration(c));
		}

		/// <summary>
		/// Plays the clip at a point: a temporary object that is destroyed after the clip's length.
		/// </summary>

		static public void PlayClipAtPoint (AudioClip c, Vector3 position) { PlayClipAtPoint(c, position, 1f); }

		static public void PlayClipAtPoint (AudioClip c, Vector3 position, float volume)
		{
			if (c == null) return;
			GameObject go = new GameObject("One shot audio");
			go.transform.position = position;
			AudioSource src = go.AddComponent<AudioSource>();
			src.clip = c;
			src.volume = volume;
			src.Play();
			Object.Destroy(go, c.length);
		}
	}

	/// <summary>
	/// The listener: the global volume and pause.
	/// </summary>

	public class AudioListener : Behaviour
	{
		static public float volume = 1f;
		static public bool pause = false;
	}
}
