/*
 * Each frame moves every live particle by the local wind, up to four units per second, and shifts
 * the emitter back along local z by half the drift a particle makes over its lifetime.
 */
using UnityEngine;

/// <summary>
/// Helper script that simulates wind properly.
/// </summary>

public class WindHaze : MonoBehaviour
{
	const float maxSpeed = 4f;

	Transform mTrans;
	ParticleSystem mSys;
	float mHeight;

	ParticleSystem.Particle[] mParts;

	void Awake ()
	{
		mTrans = transform;
		mSys = particleSystem;
		mHeight = transform.localPosition.y;
	}

	void Update ()
	{
		if (mSys.particleCount == 0) return;
		if (mParts == null) mParts = new ParticleSystem.Particle[mSys.maxParticles];
		int count = mSys.GetParticles(mParts);

		Vector3 dir;
		float strength;
		GameWind.GetAt(mTrans.position, out dir, out strength, true);
		strength *= maxSpeed;
		// dir becomes this frame's step: strength 0.5 gives 2 units per second, so a 0.02 second
		// frame moves 0.04 units.
		dir *= (strength * Time.deltaTime);

		for (int i = 0; i < count; ++i)
		{
			mParts[i].position += dir;
		}

		mSys.SetParticles(mParts, count);
		mTrans.localPosition = new Vector3(0f, mHeight, -strength * mSys.startLifetime * 0.5f);
	}
}
