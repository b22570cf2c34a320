/*
 * Each frame eases this object's position and/or rotation toward the target's with a spring lerp
 * of strength 10, stepped by RealTime deltas.
 */
using UnityEngine;

/// <summary>
/// Small script that makes this object smoothly follow the target.
/// </summary>

public class FollowTarget : MonoBehaviour
{
	public Transform target;
	public bool position = true;
	public bool rotation = false;

	Transform mTrans;
	Vector3 mPos;
	Quaternion mRot;
	float mLastTime = 0f;

	void Start () { mLastTime = RealTime.time; }

	void Update ()
	{
		if (mTrans == null) mTrans = transform;

		// If the target is gone, the last captured pose is kept and the object keeps easing toward
		// it.
		if (target != null)
		{
			if (position) mPos = target.position;
			if (rotation) mRot = target.rotation;
		}

		float delta = RealTime.time - mLastTime;
		mLastTime = RealTime.time;

		if (position) mTrans.position = NGUIMath.SpringLerp(mTrans.position, mPos, 10f, delta);
		if (rotation) mTrans.rotation = NGUIMath.SpringLerp(mTrans.rotation, mRot, 10f, delta);
	}
}
