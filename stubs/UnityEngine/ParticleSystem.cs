// Stand-in for UnityEngine's ParticleSystem (the engine can't be had here): written from the game's calls; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Keeps a particle system's settings and a list of particles that ages lazily: each query,
	/// emit or pause first calls Advance, which moves the particles by the simulated time since its
	/// last call and drops the expired ones. Unlike Unity, nothing is emitted as time passes:
	/// emissionRate, loop and playOnAwake are only stored, so particles come only from Emit.
	/// </summary>
	public enum ParticleSystemSimulationSpace { Local = 0, World = 1 }

	/// <summary>
	/// A particle system that keeps its settings and a plain list of emitted particles: each lives startLifetime
	/// seconds of simulated time and moves with its velocity. Nothing is drawn.
	/// </summary>

	public class ParticleSystem : Component
	{
		/// <summary>
		/// One particle.
		/// </summary>

		public struct Particle
		{
			public Vector3 position;
			public Vector3 velocity;
			public Vector3 axisOfRotation;
			public float lifetime;
			public float startLifetime;
			public float size;
			public float rotation;
			public float angularVelocity;
			public Color32 color;
			public float randomValue;
			public uint randomSeed;
		}

		public bool enableEmission = true;
		public float emissionRate = 10f;
		public Color startColor = Color.white;
		public float startSize = 1f;
		public float startSpeed = 5f;
		public float startLifetime = 5f;
		public float startRotation = 0f;
		public float startDelay = 0f;
		public float gravityModifier = 0f;
		public int maxParticles = 1000;
		public bool loop = true;
		public bool playOnAwake = true;
		public float duration = 5f;
		public float playbackSpeed = 1f;
		public uint randomSeed = 0;
		public ParticleSystemSimulationSpace simulationSpace = ParticleSystemSimulationSpace.Local;

		List<Particle> mParticles = new List<Particle>();
		float mLastUpdate = -1f;
		bool mPlaying = false;
		bool mPaused = false;
		float mStart = 0f;

		public bool isPlaying { get { return mPlaying && !mPaused && (loop || Time.time - mStart < duration + startDelay); } }
		public bool isStopped { get { return !mPlaying && particleCount == 0; } }
		public bool isPaused { get { return mPaused; } }
		public float time { get { return mPlaying ? (Time.time - mStart) % Math.Max(0.0001f, duration) : 0f; } set { mStart = Time.time - value; } }

		public int particleCount
		{
			get
			{
				Advance();
				return mParticles.Count;
			}
		}

		// Ages and moves the particles up to the current simulated time, dropping the dead ones.
		void Advance ()
		{
			float now = Time.time;
			if (mLastUpdate < 0f) mLastUpdate = now;
			float dt = (now - mLastUpdate) * playbackSpeed;
			mLastUpdate = now;
			if (mPaused || dt <= 0f || mParticles.Count == 0) return;
			Vector3 g = Physics.gravity * gravityModifier;

			for (int i = mParticles.Count - 1; i >= 0; --i)
			{
				Particle p = mParticles[i];
				p.lifetime -= dt;
				if (p.lifetime <= 0f) { mParticles.RemoveAt(i); continue; }
				p.velocity += g * dt;
				p.position += p.velocity * dt;
				p.rotation += p.angularVelocity * dt;
				mParticles[i] = p;
			}
		}

		public void Play () { Play(true); }

		public void Play (bool withChildren)
		{
			if (!mPaused || !mPlaying) mStart = Time.time;
			mPlaying = true;
			mPaused = false;
			if (withChildren) foreach (ParticleSystem ps in Children()) ps.Play(false);
		}

		public void Stop () { Stop(true); }

		public void Stop (bool withChildren)
		{
			mPlaying = false;
			mPaused = false;
			if (withChildren) foreach (ParticleSystem ps in Children()) ps.Stop(false);
		}

		public void Pause () { Pause(true); }

		public void Pause (bool withChildren)
		{
			Advance();
			mPaused = true;
			if (withChildren) foreach (ParticleSystem ps in Children()) ps.Pause(false);
		}

		public void Clear () { Clear(true); }

		public void Clear (bool withChildren)
		{
			mParticles.Clear();
			if (withChildren) foreach (ParticleSystem ps in Children()) ps.Clear(false);
		}

		public bool IsAlive () { return IsAlive(true); }
		/// <summary>
		/// Ignores withChildren, unlike Unity, where true also counts child systems.
		/// </summary>
		public bool IsAlive (bool withChildren) { return isPlaying || particleCount > 0; }

		public void Simulate (float t) { Simulate(t, true, true); }
		public void Simulate (float t, bool withChildren) { Simulate(t, withChildren, true); }

		public void Simulate (float t, bool withChildren, bool restart)
		{
			if (restart) mParticles.Clear();
			// Only ages the particles already there, unlike Unity's Simulate, which also emits
			// over the span.
			mLastUpdate = Time.time - t;
			Advance();
		}

		IEnumerable<ParticleSystem> Children ()
		{
			ParticleSystem[] all = GetComponentsInChildren<ParticleSystem>(true);
			for (int i = 0; i < all.Length; ++i) if (all[i] != this) yield return all[i];
		}

		/// <summary>
		/// Adds 'count' particles at the system's position with its start values.
		/// </summary>

		public void Emit (int count)
		{
			Advance();
			Vector3 pos = (simulationSpace == ParticleSystemSimulationSpace.World) ? transform.position : Vector3.zero;
			Vector3 dir = (simulationSpace == ParticleSystemSimulationSpace.World) ? transform.forward : Vector3.forward;

			for (int i = 0; i < count && mParticles.Count < maxParticles; ++i)
			{
				Particle p = new Particle();
				p.position = pos;
				p.velocity = dir * startSpeed;
				p.lifetime = startLifetime;
				p.startLifetime = startLifetime;
				p.size = startSize;
				p.rotation = startRotation;
				p.color = startColor;
				p.randomValue = Random.value;
				mParticles.Add(p);
			}
		}

		public void Emit (Vector3 position, Vector3 velocity, float size, float lifetime, Color32 color)
		{
			Advance();
			if (mParticles.Count >= maxParticles) return;
			Particle p = new Particle();
			p.position = position;
			p.velocity = velocity;
			p.size = size;
			p.lifetime = lifetime;
			p.startLifetime = lifetime;
			p.color = color;
			mParticles.Add(p);
		}

		public void Emit (Particle particle)
		{
			Advance();
			if (mParticles.Count < maxParticles) mParticles.Add(particle);
		}

		/// <summary>
		/// Copies the live particles into the array; returns how many.
		/// </summary>

		public int GetParticles (Particle[] particles)
		{
			Advance();
			int n = Math.Min(particles.Length, mParticles.Count);
			for (int i = 0; i < n; ++i) particles[i] = mParticles[i];
			return n;
		}

		public void SetParticles (Particle[] particles, int size)
		{
			Advance();
			mParticles.Clear();
			for (int i = 0; i < size && i < particles.Length; ++i) if (particles[i].lifetime > 0f) mParticles.Add(particles[i]);
		}
	}
}
