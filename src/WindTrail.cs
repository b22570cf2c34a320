using UnityEngine;

/// <summary>
/// Helper script that adjusts the rotation based on the current wind.
/// </summary>

public class WindTrail : MonoBehaviour
{
	public bool atmospheric = false;

	Transform mTrans;
	Quaternion mRot;

	void Awake ()
	{
		mTrans = transform;
		mRot = mTrans.localRotation;
	}

	void Update ()
	{
		Vector3 dir;
		float str;
		GameWind.GetAt(mTrans.position, out dir, out str, atmospheric);
		Vector3 plr = mTrans.parent.InverseTransformDirection(dir);
		plr.y = 0f;
		plr.Normalize();

		Quaternion rot = Quaternion.LookRotation(plr);
		mTrans.localRotation = mRot * rot;
	}
}
