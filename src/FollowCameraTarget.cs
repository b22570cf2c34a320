using UnityEngine;

/// <summary>
/// The point the camera looks at. It stays on the player's own ship while it's afloat; the observer moves it otherwise.
/// </summary>

public class FollowCameraTarget : MonoBehaviour
{
	static FollowCameraTarget mInst;
	static Vector3 mPos = Vector3.zero;

	/// <summary>
	/// Position the camera looks at.
	/// </summary>

	static public Vector3 position
	{
		get
		{
			return mPos;
		}
		set
		{
			mPos = value;
			if (mInst != null) mInst.transform.position = value;
		}
	}

	void Awake ()
	{
		mInst = this;
		mPos = transform.position;
	}

	void OnDestroy () { if (mInst == this) mInst = null; }

	void LateUpdate ()
	{
		ShipCameraTarget ct = ShipCameraTarget.current;
		if (ct != null) position = ct.transform.position;
	}
}
