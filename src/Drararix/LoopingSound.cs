/*
 * Reference-counted looping sound attached to a game object. The static Play reuses any
 * LoopingSound in the object's hierarchy that accepts the same clip, raising its count. If none
 * accepts it, it adds a new one, which starts the clip through GameTools.PlaySound and fades it in
 * over half a second. Each Play should be matched by a Stop. When the count drops to zero, the
 * volume fades out and the source and component are destroyed after 0.5 s. LateUpdate keeps the
 * spawned source at this object's position and runs the optional expiration timer.
 */
using UnityEngine;

namespace Drararix
{
	/// <summary>
	/// Attach to some child game object to play a looping sound there.
	/// </summary>

	[AddComponentMenu("Common/Looping Sound")]
	public class LoopingSound : MonoBehaviour
	{
		public AudioSource source;

		Transform mTrans;
		Transform mTarget;
		/// <summary>
		/// Number of outstanding Play calls for this clip; zero means the sound has not been
		/// started yet.
		/// </summary>
		int mCounter = 0;

		/// <summary>
		/// Seconds left before a forced stop; zero or less disables the timer.
		/// </summary>
		[System.NonSerialized] public float expiration = -1f;
		/// <summary>
		/// Cleared once stopping begins, so this component rejects new Play calls during its
		/// fade-out.
		/// </summary>
		bool mIsValid = true;

		public bool Play (AudioClip clip, float volume)
		{
			if (!mIsValid) return false;

			if (mCounter == 0)
			{
				mCounter = 1;
				mTrans = transform;
				source = GameTools.PlaySound(clip, 1f, 1f, mTrans.position, true);

				if (source != null)
				{
					source.volume = 0f;
					TweenVolume.Begin(source.gameObject, 0.5f, volume * NGUITools.soundVolume);
					return true;
				}
			}
			else if (source != null)
			{
				if (source == null || source.clip == clip)
				{
					mCounter += 1;
					return true;
				}
			}
			return false;
		}

		public bool Stop ()
		{
			// Sound is no longer needed
			if (mCounter > 0)
			{
				if ((mCounter -= 1) == 0)
				{
					if (source != null)
					{
						TweenVolume.Begin(source.gameObject, 0.5f, 0f);
						Destroy(source.gameObject, 0.5f);
					}
					Destroy(this, 0.5f);
					mIsValid = false;
					return true;
				}
			}
			return false;
		}

		void LateUpdate ()
		{
			if (mIsValid)
			{
				if (expiration > 0f)
				{
					expiration -= Time.deltaTime;

					if (expiration < 0f)
					{
						// Forcing the count to 1 lets this single Stop reach zero, however many
						// Play calls are still outstanding.
						mCounter = 1;
						Stop();
						return;
					}
				}

				if (source != null)
				{
					if (mTarget == null) mTarget = source.transform;
					mTarget.position = mTrans.position;
				}
				else Destroy(this);
			}
		}

		public static AudioSource Play (GameObject go, AudioClip clip, float volume, float expiration = -1f)
		{
			if (NGUITools.soundVolume > 0.01f)
			{
				LoopingSound[] sounds = go.GetComponentsInChildren<LoopingSound>();

				foreach (LoopingSound ls in sounds)
				{
					if (ls.Play(clip, volume)) return ls.source;
				}

				LoopingSound ms = go.AddComponent<LoopingSound>();
				ms.expiration = expiration;

				if (!ms.Play(clip, volume))
				{
					Destroy(ms);
					return null;
				}
				return ms.source;
			}
			return null;
		}

		public static void Stop (GameObject go, AudioClip clip)
		{
			LoopingSound[] sounds = go.GetComponentsInChildren<LoopingSound>();

			foreach (LoopingSound ls in sounds)
			{
				if (ls.source != null && ls.source.clip == clip)
				{
					ls.Stop();
					break;
				}
			}
		}
	}
}
