/*
 * Swings a sail object about its own up axis to one of two preset angles, chosen by which side of
 * the ship the wind comes from. Start caches the transform, the owning GameShip if any, and the
 * starting local rotation. Update picks `from` or `to`, plays a mast creak when the choice flips
 * on the camera's ship, and eases the rotation toward the chosen angle each frame.
 */
using UnityEngine;

namespace Drararix
{
/// <summary>
/// Simple script that keeps the object's direction.
/// </summary>

public class GaffSail : MonoBehaviour
{
	GameShip mShip;
	Transform mTrans;
	Transform mRoot;
	Quaternion mRot;
	float mDir;

	[Range(-60f, 60f)]
	public float from = -20f;
	[Range(-60f, 60f)]
	public float to = 20f;
	public bool keepStartingRotation = true;

	/// <summary>
	/// Cache the values.
	/// </summary>

	void Start ()
	{
		mTrans = transform;
		mShip = NGUITools.FindInParents<GameShip>(gameObject);
		mRoot = (mShip != null) ? mShip.transform : mTrans.parent;
		mRot = mTrans.localRotation;
	}

	/// <summary>
	/// Update the facing direction.
	/// </summary>

	void Update ()
	{
		float dir = mDir;

		// An inactive ship skips the wind check, so dir stays at the last angle.
		if (mShip == null || mShip.isActive)
		{
			Vector3 wind;
			float windPower;
			GameWind.GetAt((mShip != null) ? mShip.position : mTrans.position, out wind, out windPower, false);

			// Wind along the root's right axis selects `from`, otherwise `to`.
			dir = Vector3.Dot(mRoot.right, wind) > 0 ? from : to;

			if (mDir != dir)
			{
				mDir = dir;

				if (mShip != null)
				{
					if (mShip.isCameraTarget)
					{
						if (GameAudio.instance != null)
							GameAudio.Play(GameAudio.instance.mastCreak, 0.5f);
					}
				}
			}
		}

		if (keepStartingRotation)
		{
			// The start rotation turned by dir is built on the transform itself, then blended from
			// the previous rotation at a rate of three per second.
			Quaternion toRot = mTrans.localRotation;
			mTrans.localRotation = mRot;
			mTrans.Rotate(mRot * Vector3.up, dir);
			mTrans.localRotation = Quaternion.Slerp(toRot, mTrans.localRotation, Time.deltaTime * 3f);
		}
		else mTrans.localRotation = Quaternion.Slerp(mTrans.localRotation, Quaternion.Euler(0f, mDir, 0f), Time.deltaTime * 3f);
	}
}
}
