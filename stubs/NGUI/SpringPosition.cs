// Stand-in for NGUI's SpringPosition (NGUI can't be had here): written from the game's calls.
using UnityEngine;

/// <summary>
/// Springs the object's local (or world) position to a target in simulated time, then disables itself and runs onFinished.
/// </summary>

public class SpringPosition : MonoBehaviour
{
	public delegate void OnFinished ();

	/// <summary>
	/// The spring whose onFinished is running.
	/// </summary>

	static public SpringPosition current;

	public Vector3 target = Vector3.zero;
	public float strength = 10f;
	public bool worldSpace = false;

	/// <summary>
	/// Called when the target is reached.
	/// </summary>

	public OnFinished onFinished;

	void Update ()
	{
		Transform t = transform;
		float delta = Time.deltaTime;
		Vector3 pos = worldSpace ? t.position : t.localPosition;
		pos = NGUIMath.SpringLerp(pos, target, strength, delta);
		bool done = (pos - target).sqrMagnitude < 0.0001f;
		if (done) pos = target;
		if (worldSpace) t.position = pos;
		else t.localPosition = pos;

		if (done)
		{
			enabled = false;
			SpringPosition prev = current;
			current = this;
			try { if (onFinished != null) onFinished(); }
			finally { current = prev; }
		}
	}

	/// <summary>
	/// Spring the object's local position to the specified one.
	/// </summary>

	static public SpringPosition Begin (GameObject go, Vector3 pos, float strength)
	{
		SpringPosition sp = go.GetComponent<SpringPosition>();
		if (sp == null) sp = go.AddComponent<SpringPosition>();
		sp.target = pos;
		sp.strength = strength;
		sp.onFinished = null;
		if (!sp.enabled) sp.enabled = true;
		return sp;
	}
}
