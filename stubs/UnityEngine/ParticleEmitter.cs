// Stand-in for UnityEngine's legacy ParticleEmitter and ParticleAnimator (the engine can't be had here): written from the game's calls; nothing is drawn.
using System;

namespace UnityEngine
{
	/// <summary>
	/// The legacy emitter: keeps its settings and counts the particles it emits (each lives minEnergy..maxEnergy simulated seconds).
	/// </summary>

	public class ParticleEmitter : Component
	{
		public bool enabled = true;
		public bool emit = true;
		public float minSize = 0.1f;
		public float maxSize = 0.1f;
		public float minEnergy = 3f;
		public float maxEnergy = 3f;
		public float minEmission = 50f;
		public float maxEmission = 50f;
		public float emitterVelocityScale = 0.05f;
		public Vector3 worldVelocity = Vector3.zero;
		public Vector3 localVelocity = Vector3.zero;
		public Vector3 rndVelocity = Vector3.zero;
		public bool useWorldSpace = true;
		public bool rndRotation = false;
		public float angularVelocity = 0f;
		public float rndAngularVelocity = 0f;

		float[] mDeaths = new float[0];

		/// <summary>
		/// Particles emitted and not yet expired.
		/// </summary>

		public int particleCount
		{
			get
			{
				int n = 0;
				float now = Time.time;
				for (int i = 0; i < mDeaths.Length; ++i) if (mDeaths[i] > now) ++n;
				return n;
			}
		}

		public void Emit () { Emit(Mathf.RoundToInt(Random.Range(minEmission, maxEmission))); }

		public void Emit (int count)
		{
			float now = Time.time;
			System.Collections.Generic.List<float> list = new System.Collections.Generic.List<float>();
			for (int i = 0; i < mDeaths.Length; ++i) if (mDeaths[i] > now) list.Add(mDeaths[i]);
			for (int i = 0; i < count; ++i) list.Add(now + Random.Range(minEnergy, maxEnergy));
			mDeaths = list.ToArray();
		}

		public void Emit (Vector3 pos, Vector3 velocity, float size, float energy, Color color)
		{
			float[] d = new float[mDeaths.Length + 1];
			mDeaths.CopyTo(d, 0);
			d[mDeaths.Length] = Time.time + energy;
			mDeaths = d;
		}

		public void ClearParticles () { mDeaths = new float[0]; }
	}

	/// <summary>
	/// The legacy particle animator's settings (inert).
	/// </summary>

	public class ParticleAnimator : Component
	{
		public bool autodestruct = false;
		public bool doesAnimateColor = true;
		public Color[] colorAnimation = new Color[5];
		public Vector3 force = Vector3.zero;
		public Vector3 rndForce = Vector3.zero;
		public Vector3 worldRotationAxis = Vector3.zero;
		public Vector3 localRotationAxis = Vector3.zero;
		public float damping = 1f;
		public float sizeGrow = 0f;
	}
}
