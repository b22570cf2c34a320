/*
 * Each frame casts a ray along the main camera's forward direction onto the horizontal plane
 * through the origin. It then moves this object's x and z to the hit point and keeps its own
 * height. root is shown or hidden whenever GraphicsQuality.level crosses graphicsLevel, and
 * tracking stops while the level is below it.
 */
using UnityEngine;

/// <summary>
/// Small script that keeps this object at the point on the ground plane that the main camera is looking at.
/// </summary>

public class FollowCameraLookAt : MonoBehaviour
{
	public GameObject root;
	[Range(0f, 1f)] public float graphicsLevel = 0.5f;

	[System.NonSerialized] Plane mPlane;
	[System.NonSerialized] Transform mTrans;
	[System.NonSerialized] Transform mCamTrans;
	[System.NonSerialized] bool mActive = true;

	void Start ()
	{
		mTrans = transform;
		mPlane = new Plane(Vector3.up, 0);

		if (root != null && GraphicsQuality.level < graphicsLevel)
		{
			mActive = false;
			root.SetActive(false);
		}
	}

	void Update ()
	{
		bool isActive = (GraphicsQuality.level >= graphicsLevel);

		if (mActive != isActive)
		{
			mActive = isActive;
			if (root != null) root.SetActive(isActive);
		}

		if (!isActive) return;

		// The camera transform is cached the first time Camera.main exists, so frames before that
		// do nothing.
		if (mCamTrans == null)
		{
			if (Camera.main == null) return;
			mCamTrans = Camera.main.transform;
		}

		Ray ray = new Ray(mCamTrans.position, mCamTrans.forward);
		float dist;

		// The raycast fails when the camera looks parallel to or away from the plane, for example
		// upward, and then the position stays unchanged.
		if (mPlane.Raycast(ray, out dist))
		{
			Vector3 pos = ray.GetPoint(dist);

			Vector3 p = mTrans.position;
			p.x = pos.x;
			p.z = pos.z;
			mTrans.position = p;
		}
	}
}
