using UnityEngine;

/// <summary>
/// Attach this script to an audio source and it will have its volume automatically adjusted.
/// </summary>

[RequireComponent(typeof(AudioSource))]
public class ApplySoundVolume : MonoBehaviour
{
	void Awake ()
	{
		float vol = NGUITools.soundVolume;
		if (vol < 0.01f) GetComponent<AudioSource>().enabled = false;
		else GetComponent<AudioSource>().volume *= NGUITools.soundVolume;
	}
}
