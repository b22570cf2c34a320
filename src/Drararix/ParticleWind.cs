/*
 * Moves the particles of a ParticleSystem each frame by the wind sampled at this object's
 * position, blended with the parent ship's motion by particle age. The step runs in Update or
 * FixedUpdate depending on physicsUpdate, and it is skipped when a ParticleAnimator is present.
 * Particle buffers come from a static pool shared by all instances.
 */
using UnityEngine;
using TNet;

namespace Drararix
{
/// <summary>
/// Simulated wind on particle systems.
/// </summary>

public class ParticleWind : MonoBehaviour
{
	[Range(0f, 1f)] public float forceMultiplier = 1f;
	public bool atmosphericWind = false;
	public bool physicsUpdate = false;

	Transform mTrans;
	ParticleAnimator mAnim;
	ParticleSystem mSys;
	ParticleSystem.Particle[] mParticles;
	GameShip mShip;

	/// <summary>
	/// Buffers returned by disabled instances; Create reuses one whose length matches exactly,
	/// otherwise it allocates a new one.
	/// </summary>
	static List<ParticleSystem.Particle[]> mUnused = new List<ParticleSystem.Particle[]>();

	void Awake ()
	{
		mTrans = transform;
		mAnim = GetComponent<ParticleAnimator>();
		mSys = GetComponent<ParticleSystem>();
	}

	void Start ()
	{
		mAnim = GetComponent<ParticleAnimator>();
		mSys = GetComponent<ParticleSystem>();
		mShip = gameObject.GetComponentInParent<GameShip>();
	}

	void Update () { if (!physicsUpdate) UpdateSystem(); }
	void FixedUpdate () { if (physicsUpdate) UpdateSystem(); }

	static ParticleSystem.Particle[] Create (int size)
	{
		for (int i = 0; i < mUnused.size; ++i)
		{
			var pts = mUnused[i];

			if (pts == null)
			{
				mUnused.RemoveAt(i);
			}
			else if (pts.Length == size)
			{
				mUnused.RemoveAt(i);
				return pts;
			}
		}
		return new ParticleSystem.Particle[size];
	}

	void OnDisable ()
	{
		if (mParticles != null)
		{
			mUnused.Add(mParticles);
			mParticles = null;
		}
	}

	void UpdateSystem ()
	{
		if (mAnim != null) return; // Built-in physics take precedence over us
		if (mSys == null) return;

		// Wind direction and speed at our current position
		Vector3 dir;
		float speed;
		GameWind.GetAt(mTrans.position, out dir, out speed, atmosphericWind);

		// If we don't have an initial particle array, create one
		if (mParticles == null) mParticles = Create(mSys.maxParticles);

		// The ship's displacement this frame, which stays zero when no GameShip parent was found.
		Vector3 ship = (mShip != null) ? mShip.movementVelocity * Time.deltaTime : Vector3.zero;
		Vector3 force = dir * (speed * 5f * Time.deltaTime * forceMultiplier);
		int count = mSys.GetParticles(mParticles);

		for (int i = 0; i < count; ++i)
		{
			// Remaining lifetime over total lifetime, so 1 at birth and falling toward 0. At half
			// life, 0.5 squared is 0.25, so the particle moves 75% with the wind and 25% with the
			// ship.
			var life = mParticles[i].lifetime / mParticles[i].startLifetime;
			mParticles[i].position += Vector3.Lerp(force, ship, life * life);
		}
		mSys.SetParticles(mParticles, count);
	}
}
}
