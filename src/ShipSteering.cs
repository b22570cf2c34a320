using UnityEngine;

/// <summary>
/// Attach this to the steering wheel or any other part of the ship that would need to rotate based on the ship's movement.
/// </summary>

public class ShipSteering : MonoBehaviour
{
	/// <summary>
	/// Should the unit make sound when turning?
	/// </summary>

	public bool sound;

    /// <summary>
    /// In order to turn, the ship has to be able to move in water, or be flying.
    /// </summary>

    public bool worksInWater = false;

	/// <summary>
	/// Amount of rotation to apply on each axis.
	/// </summary>

	public Vector3 steeringRange = new Vector3(0f, 0f, 0f);

	/// <summary>
	/// Whether the rotation starts from the existing starting rotation.
	/// </summary>

	public bool keepStartingRotation = true;

	Transform mTrans;
	Quaternion mBaseRot;
	GameShip mUnit;
    GameAirShip mAir;
	float mLast = 0f;

	/// <summary>
	/// Cache the transform.
	/// </summary>

	void Start ()
	{
        mTrans = transform;
        mBaseRot = mTrans.localRotation;
        mUnit = gameObject.GetComponentInParent<GameShip>();
        mAir = mUnit as GameAirShip;
	}

	/// <summary>
	/// Adjust the wheel accordingly.
	/// </summary>

	void Update()
	{
		if (mUnit && mUnit.isActive)
		{
            float delta = Time.deltaTime * 2f;
            float axis = 0f;

            if (worksInWater || mAir == null || mAir.isFlying)
                axis = mUnit.moveAxis.x * Mathf.Sign(mUnit.moveAxis.y);

			Quaternion rot;
			
			if (axis < 0f)
			{
				rot = Quaternion.Euler(-steeringRange);
				rot = Quaternion.Slerp(Quaternion.identity, rot, -axis);
			}
			else
			{
				rot = Quaternion.Euler(steeringRange);
				rot = Quaternion.Slerp(Quaternion.identity, rot, axis);
			}

            if (keepStartingRotation)
            {
                mTrans.localRotation = Quaternion.Slerp(mTrans.localRotation, mBaseRot * rot, delta);
            }
            else
            {
                mTrans.localRotation = Quaternion.Slerp(mTrans.localRotation, rot, delta);
            }

			if (sound)
			{
			    if (axis < -0.5f && mLast != -1f)
			    {
			        mLast = -1f;

			        if (sound && mUnit.isCameraTarget && GameAudio.instance != null)
			            GameAudio.Play(GameAudio.instance.mastCreak, 0.5f);
			    }
			    else if (axis > 0.5f && mLast != 1f)
			    {
			        mLast = 1f;

			        if (sound && mUnit.isCameraTarget && GameAudio.instance != null)
			            GameAudio.Play(GameAudio.instance.mastCreak, 0.5f);
			    }
			}
		}
	}
}
