/*
 * A coroutine started in Start loops until it finds nothing to play. Each pass waits a random time
 * between minDelay and maxDelay, then plays a random entry once on the required AudioSource. It
 * then waits out the clip's length before the next delay.
 */
using UnityEngine;
using System.Collections;

namespace Drararix
{
	/// <summary>
	/// Randomly plays idle sounds after random delays.
	/// </summary>

	[RequireComponent(typeof(AudioSource))]
	public class PlayIdleSounds : MonoBehaviour
	{
		[System.Serializable]
		public class Entry
		{
			public AudioClip clip;
			public float volume = 1f;
			public float pitch = 1f;
		}

		public Entry[] sounds;

		AudioSource mAudio;

		public float minDelay = 3f;
		public float maxDelay = 7f;

		void Start ()
		{
			mAudio = GetComponent<AudioSource>();
			StartCoroutine(CoroutineFunc());
		}

		IEnumerator CoroutineFunc ()
		{
			for (;;)
			{
				minDelay = Mathf.Max(0f, minDelay);
				maxDelay = Mathf.Max(minDelay, maxDelay);

				yield return new WaitForSeconds(minDelay + Random.value * (maxDelay - minDelay));

				Entry ent = (sounds == null || sounds.Length == 0) ? null : sounds[Random.Range(0, sounds.Length)];

				if (ent == null || ent.clip == null)
				{
					Debug.LogError("Nothing to play", this);
					break;
				}

				// Pitch ends up between 0.8 and 1.2 times the entry's pitch, and volume between
				// 0.8 and 1.0 times its volume, scaled by NGUITools.soundVolume.
				mAudio.pitch = ent.pitch * 0.8f + ent.pitch * Random.value * 0.4f;
				mAudio.volume = (ent.volume * 0.8f + ent.volume * Random.value * 0.2f) * NGUITools.soundVolume;
				mAudio.PlayOneShot(ent.clip);
				yield return new WaitForSeconds(ent.clip.length);
			}
		}
	}
}
