// Stand-in for UnityEngine's legacy Animation, AnimationState, AnimationClip, Cloth and SkinnedCloth (the engine can't be had here): written from the game's calls; nothing is animated or simulated.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

	/// <summary>
	/// An animation clip, known by its name and length (that of its curve, where one is set).
	/// </summary>

	public class AnimationClip : Object
	{
		public float length = 1f;
		public float frameRate = 30f;
		public WrapMode wrapMode = WrapMode.Default;

		public AnimationClip () { }

		/// <summary>
		/// Animate a property along the curve (nothing moves): the clip lasts until the curve's last key (the host sets the
		/// length of its clips this way).
		/// </summary>

		public void SetCurve (string relativePath, Type type, string propertyName, AnimationCurve curve)
		{
			if (curve != null && curve.length > 0) length = curve[curve.length - 1].time;
		}
	}

	/// <summary>
	/// One clip's playback state (its time advances only when scripts set it).
	/// </summary>

	public class AnimationState
	{
		public AnimationClip clip;
		public string name;
		public float time = 0f;
		public float speed = 1f;
		public float weight = 1f;
		public bool enabled = false;
		public int layer = 0;
		public WrapMode wrapMode = WrapMode.Default;

		public float length { get { return (clip != null) ? clip.length : 0f; } }

		public float normalizedTime
		{
			get { float l = length; return (l > 0f) ? time / l : 0f; }
			set { time = value * length; }
		}

		public float normalizedSpeed
		{
			get { float l = length; return (l > 0f) ? speed / l : 0f; }
			set { speed = value * length; }
		}
	}

	/// <summary>
	/// Holds clips and their states; Play marks a state as playing for the clip's length in simulated time.
	/// Enumerating it gives the states (at least one, for the default clip).
	/// </summary>

	public class Animation : Behaviour, IEnumerable
	{
		public AnimationClip clip;
		public bool playAutomatically = true;
		public bool animatePhysics = false;
		public WrapMode wrapMode = WrapMode.Default;

		List<AnimationState> mStates = new List<AnimationState>();
		float mEnd = -1f;

		AnimationState Default ()
		{
			if (mStates.Count == 0)
			{
				AnimationState s = new AnimationState();
				s.clip = clip;
				s.name = (clip != null) ? clip.name : "Default";
				mStates.Add(s);
			}
			return mStates[0];
		}

		public AnimationState this[string name]
		{
			get
			{
				Default();
				for (int i = 0; i < mStates.Count; ++i) if (mStates[i].name == name) return mStates[i];
				return null;
			}
		}

		public IEnumerator GetEnumerator ()
		{
			Default();
			return new List<AnimationState>(mStates).GetEnumerator();
		}

		public int GetClipCount () { return (clip != null || mStates.Count > 0) ? Math.Max(1, mStates.Count) : 0; }

		public void AddClip (AnimationClip c, string newName)
		{
			if (c == null) return;
			Default();
			AnimationState s = new AnimationState();
			s.clip = c;
			s.name = newName;
			mStates.Add(s);
			if (clip == null) clip = c;
		}

		public void RemoveClip (string name) { mStates.RemoveAll(s => s.name == name); }

		public bool isPlaying { get { return Time.time < mEnd || (mEnd >= 0f && wrapMode == WrapMode.Loop); } }
		/// <summary>
		/// The name is ignored and any playing state counts, unlike Unity, which checks only the
		/// named clip.
		/// </summary>
		public bool IsPlaying (string name) { return isPlaying; }

		bool Start (AnimationState s)
		{
			if (s == null) return false;
			s.enabled = true;
			s.time = 0f;
			mEnd = Time.time + s.length / Math.Max(0.0001f, Math.Abs(s.speed));
			return true;
		}

		public bool Play () { return Start(Default()); }
		public bool Play (PlayMode mode) { return Play(); }
		public bool Play (string name) { return Start(this[name]); }
		public bool Play (string name, PlayMode mode) { return Play(name); }
		/// <summary>
		/// This switches at once and ignores fade length and play mode, unlike Unity, which fades
		/// out the other clips over fadeLength.
		/// </summary>
		public void CrossFade (string name) { Play(name); }
		public void CrossFade (string name, float fadeLength) { Play(name); }
		public void CrossFade (string name, float fadeLength, PlayMode mode) { Play(name); }
		/// <summary>
		/// Blend does nothing in this stub, unlike Unity, which fades the state's weight toward the
		/// target.
		/// </summary>
		public void Blend (string name) { }
		public void Blend (string name, float targetWeight, float fadeLength) { }

		public void Stop ()
		{
			mEnd = -1f;
			for (int i = 0; i < mStates.Count; ++i) mStates[i].enabled = false;
		}

		public void Stop (string name)
		{
			AnimationState s = this[name];
			if (s != null) s.enabled = false;
		}

		public void Rewind () { for (int i = 0; i < mStates.Count; ++i) mStates[i].time = 0f; }
		public void Rewind (string name) { AnimationState s = this[name]; if (s != null) s.time = 0f; }

		/// <summary>
		/// Applies the current states to the object (nothing to apply here).
		/// </summary>

		public void Sample () { }
	}

	/// <summary>
	/// The cloth simulation's settings (inert).
	/// </summary>

	public class Cloth : Behaviour
	{
		public Vector3 externalAcceleration = Vector3.zero;
		public Vector3 randomAcceleration = Vector3.zero;
		public float bendingStiffness = 1f;
		public float stretchingStiffness = 1f;
		public float damping = 0f;
		public bool useGravity = true;

		/// <summary>
		/// The cloth's vertices in local space (what the host or mesh gives it).
		/// </summary>

		public Vector3[] vertices = new Vector3[0];
		public Vector3[] normals = new Vector3[0];
	}

	/// <summary>
	/// How far a skinned cloth vertex may move from its skinned place.
	/// </summary>

	public struct ClothSkinningCoefficient
	{
		public float maxDistance;
		public float maxDistanceBias;
		public float collisionSphereRadius;
		public float collisionSphereDistance;
	}

	/// <summary>
	/// A cloth bound to a skinned mesh: one coefficient a vertex (kept as values).
	/// </summary>

	public class SkinnedCloth : Cloth
	{
		ClothSkinningCoefficient[] mCoefficients;
		public float worldVelocityScale = 0.5f;
		public float worldAccelerationScale = 1f;

		/// <summary>
		/// Copies of the coefficients (as many as the vertices); setting them stores a copy.
		/// </summary>

		public ClothSkinningCoefficient[] coefficients
		{
			get
			{
				if (mCoefficients == null || mCoefficients.Length != vertices.Length) mCoefficients = new ClothSkinningCoefficient[vertices.Length];
				return (ClothSkinningCoefficient[])mCoefficients.Clone();
			}
			set { mCoefficients = (value != null) ? (ClothSkinningCoefficient[])value.Clone() : null; }
		}
	}
}
