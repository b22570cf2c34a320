using UnityEngine;

/// <summary>
/// The game's shared sound effects, set up in the scene. It sits on the object that carries the audio listener,
/// so its position is where sounds are heard from.
/// </summary>

public class GameAudio : MonoBehaviour
{
	static public GameAudio instance;

	public AudioClip acceptQuest;
	public AudioClip buff;
	public AudioClip build;
	public AudioClip buy;
	public AudioClip cannonFire;
	public AudioClip capture;
	public AudioClip discovery;
	public AudioClip dismiss;
	public AudioClip diveDown;
	public AudioClip diveUp;
	public AudioClip dock;
	public AudioClip error;
	public AudioClip gainItem;
	public AudioClip gainResources;
	public AudioClip hire;
	public AudioClip hitReef;
	public AudioClip hitShip;
	public AudioClip landInWater;
	public AudioClip liftoffFromWater;
	public AudioClip mastCreak;
	public AudioClip mortarFire;
	public AudioClip questComplete;
	public AudioClip repair;
	public AudioClip riotLoop;
	public AudioClip shoreAmbianceDay;
	public AudioClip shoreAmbianceNight;
	public AudioClip skillRefresh;
	public AudioClip talentClick;
	public AudioClip tap;
	public AudioClip volleyFire;
	public AudioClip zoneChallenge;
	public AudioClip zoneDefeat;
	public AudioClip zoneVictory;

	[System.NonSerialized] Transform mTrans;

	/// <summary>
	/// Position of the listener: sounds further than their hearing distance from it are skipped.
	/// </summary>

	static public Vector3 position { get { return (instance != null) ? instance.mTrans.position : Vector3.zero; } }

	/// <summary>
	/// Play the specified clip at the listener's position.
	/// </summary>

	static public AudioSource Play (AudioClip clip, float volume = 1f)
	{
		return GameTools.PlaySound(clip, volume, 1f, position, false);
	}

	void Awake ()
	{
		instance = this;
		mTrans = transform;
	}

	void OnDestroy () { if (instance == this) instance = null; }
}
