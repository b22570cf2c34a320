using UnityEngine;
using System.Collections;

public class AirShipRockiness : MonoBehaviour
{
	GameAirShip mShip;
	Quaternion from0;
	Quaternion to0;
	Quaternion from1;
	Quaternion to1;
	float factor0;
	float factor1;
	float factor2;
	Transform mTrans;

	/// <summary>
	/// Start things off.
	/// </summary>

	void Awake ()
	{
		mTrans = transform;
		mShip = gameObject.GetComponentInParent<GameAirShip>();
		StartCoroutine(PeriodicRandomRot());
	}

	static float EaseInOut (float val)
	{
		// Ease curve with zero slope at both ends. 0, 0.5 and 1 map to themselves, and 0.25 gives
		// about 0.09.
		val -= Mathf.Sin(val * Mathf.PI * 2) / (Mathf.PI * 2);
		return val;
	}

	/// <summary>
	/// Update the rotation of the object over time.
	/// </summary>

	void Update ()
	{
		Quaternion rot0 = Quaternion.Slerp(from0, to0, factor0);
		Quaternion rot1 = Quaternion.Slerp(rot0, to1, EaseInOut(factor1));

		mTrans.localRotation = rot1;

		// Half a unit per second, so a tween finishes within the 2-second wait below.
		float delta = Time.deltaTime * 0.5f;

		factor0 = Mathf.Clamp01(factor0 - delta);
		factor1 = Mathf.Clamp01(factor1 + delta);
		factor2 = Mathf.Clamp01(factor2 + delta);
	}

	/// <summary>
	/// Periodically change the target rotation.
	/// </summary>

	IEnumerator PeriodicRandomRot ()
	{
		for (; ; )
		{
			// A grounded ship settles level. Otherwise it gets a small random pitch and roll, in
			// degrees.
			Quaternion rot = (mShip == null || mShip.isFlying) ?
				Quaternion.Euler(
					UnityEngine.Random.Range(-1f, 1f),
					0f,
					UnityEngine.Random.Range(-2.5f, 2.5f)
				) : Quaternion.identity;

			from0 = from1;
			to0 = to1;
			from1 = mTrans.localRotation;
			to1 = rot;
			factor0 = factor1;
			factor1 = 0f;
			factor2 = 0f;

			// Wait for the desired duration before triggering the tween again
			yield return new WaitForSeconds(2f);
		}
	}
}
