// Stand-in for UnityEngine's AnimationCurve and Keyframe (the engine can't be had here): written from the game's calls.
using System;

namespace UnityEngine
{
	/// <summary>
	/// One key of a curve: a value at a time, with the slopes on each side.
	/// </summary>

	[Serializable]
	public struct Keyframe
	{
		public float time;
		public float value;
		public float inTangent;
		public float outTangent;
		public int tangentMode;

		public Keyframe (float time, float value) { this.time = time; this.value = value; inTangent = 0f; outTangent = 0f; tangentMode = 0; }

		public Keyframe (float time, float value, float inTangent, float outTangent)
		{
			this.time = time;
			this.value = value;
			this.inTangent = inTangent;
			this.outTangent = outTangent;
			tangentMode = 0;
		}
	}

	/// <summary>
	/// How a curve or animation continues past its ends.
	/// </summary>

	public enum WrapMode
	{
		Once = 1,
		Loop = 2,
		PingPong = 4,
		Default = 0,
		ClampForever = 8,
		Clamp = 1,
	}

	/// <summary>
	/// A curve through keys, evaluated with cubic Hermite segments (the keys' tangents); held flat past the ends.
	/// </summary>

	[Serializable]
	public class AnimationCurve
	{
		Keyframe[] mKeys;

		public WrapMode preWrapMode = WrapMode.ClampForever;
		public WrapMode postWrapMode = WrapMode.ClampForever;

		public AnimationCurve (params Keyframe[] keys) { this.keys = keys; }
		public AnimationCurve () { mKeys = new Keyframe[0]; }

		public Keyframe[] keys
		{
			get { return (Keyframe[])mKeys.Clone(); }
			set
			{
				mKeys = (value != null) ? (Keyframe[])value.Clone() : new Keyframe[0];
				Array.Sort(mKeys, (a, b) => a.time.CompareTo(b.time));
			}
		}

		public int length { get { return mKeys.Length; } }
		public Keyframe this[int index] { get { return mKeys[index]; } }

		/// <summary>
		/// Adds a key and returns its index.
		/// </summary>

		public int AddKey (Keyframe key)
		{
			for (int i = 0; i < mKeys.Length; ++i) if (mKeys[i].time == key.time) return -1;
			Keyframe[] k = new Keyframe[mKeys.Length + 1];
			mKeys.CopyTo(k, 0);
			k[mKeys.Length] = key;
			keys = k;
			return Array.FindIndex(mKeys, x => x.time == key.time);
		}

		public int AddKey (float time, float value) { return AddKey(new Keyframe(time, value)); }

		public int MoveKey (int index, Keyframe key)
		{
			mKeys[index] = key;
			keys = mKeys;
			return Array.FindIndex(mKeys, x => x.time == key.time);
		}

		public void RemoveKey (int index)
		{
			Keyframe[] k = new Keyframe[mKeys.Length - 1];
			for (int i = 0, j = 0; i < mKeys.Length; ++i) if (i != index) k[j++] = mKeys[i];
			mKeys = k;
		}

		/// <summary>
		/// Value of the curve at the given time.
		/// </summary>

		public float Evaluate (float time)
		{
			int n = mKeys.Length;
			if (n == 0) return 0f;
			if (n == 1) return mKeys[0].value;

			float start = mKeys[0].time, end = mKeys[n - 1].time, span = end - start;

			if (span > 0f && (time < start || time > end))
			{
				WrapMode w = (time < start) ? preWrapMode : postWrapMode;
				if (w == WrapMode.Loop) time = start + Mathf.Repeat(time - start, span);
				else if (w == WrapMode.PingPong) time = start + Mathf.PingPong(time - start, span);
			}

			if (time <= start) return mKeys[0].value;
			if (time >= end) return mKeys[n - 1].value;

			int i = 1;
			while (i < n - 1 && mKeys[i].time < time) ++i;
			Keyframe k0 = mKeys[i - 1], k1 = mKeys[i];
			float dt = k1.time - k0.time;
			if (dt <= 0f) return k1.value;
			float t = (time - k0.time) / dt;

			// Infinite tangents make a step
			if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent)) return k0.value;

			float t2 = t * t, t3 = t2 * t;
			float h00 = 2f * t3 - 3f * t2 + 1f;
			float h10 = t3 - 2f * t2 + t;
			float h01 = -2f * t3 + 3f * t2;
			float h11 = t3 - t2;
			return h00 * k0.value + h10 * dt * k0.outTangent + h01 * k1.value + h11 * dt * k1.inTangent;
		}

		/// <summary>
		/// A straight line between two points.
		/// </summary>

		static public AnimationCurve Linear (float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			float slope = (timeEnd != timeStart) ? (valueEnd - valueStart) / (timeEnd - timeStart) : 0f;
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, slope), new Keyframe(timeEnd, valueEnd, slope, 0f));
		}

		static public AnimationCurve EaseInOut (float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, 0f), new Keyframe(timeEnd, valueEnd, 0f, 0f));
		}
	}
}
