using UnityEngine;

/// <summary>
/// Small script that keeps this object's rotation reset, or aligned with the owning ship's flat direction.
/// </summary>

public class ResetRotation : MonoBehaviour
{
	public bool useUnitsRotation = true;
	public bool flatDirection = false;

	Transform mTrans;
	GameShip mUnit;

	void Start ()
	{
		mTrans = transform;
		if (useUnitsRotation) mUnit = GetComponentInParent<GameShip>();
	}

	void Update ()
	{
		if (flatDirection && useUnitsRotation && mUnit != null)
		{
			mTrans.rotation = Quaternion.LookRotation(mUnit.flatForward);
		}
		else
		{
			mTrans.rotation = Quaternion.identity;
		}
	}
}
