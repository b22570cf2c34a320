// Stand-in for NGUI's TweenVolume (NGUI can't be had here): written from the game's calls.
using UnityEngine;

/// <summary>
/// Tweens the volume of the object's AudioSource.
/// </summary>

public class TweenVolume : UITweener
{
	public float from = 1f;
	public float to = 1f;

	/// <summary>
	/// The volume being tweened.
	/// </summary>

	public float value
	{
		get { AudioSource src = GetComponent<AudioSource>(); return (src != null) ? src.volume : 0f; }
		set { AudioSource src = GetComponent<AudioSource>(); if (src != null) src.volume = value; }
	}

	protected override void OnUpdate (float factor, bool isFinished) { value = Mathf.Lerp(from, to, factor); }

	/// <summary>
	/// Tween the object's volume from its current value to the specified one.
	/// </summary>

	static public TweenVolume Begin (GameObject go, float duration, float targetVolume)
	{
		TweenVolume comp = UITweener.Begin<TweenVolume>(go, duration);
		comp.from = comp.value;
		comp.to = targetVolume;

		if (duration <= 0f)
		{
			comp.Sample(1f, true);
			comp.enabled = false;
		}
		return comp;
	}
}
