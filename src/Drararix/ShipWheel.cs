using UnityEngine;

namespace Drararix
{
	/// <summary>
	/// This script is responsible for controlling wheels' positions and rotations based on a ship's controls.
	/// </summary>

	public class ShipWheel : CarWheel
	{
		GameShip mShip;
		float mLast = -1f;

		/// <summary>
		/// Set the wheel angle and adjust its physics.
		/// </summary>

		public override bool UpdateWheel(float steer)
		{
			if (mShip == null) mShip = NGUITools.FindInParents<GameShip>(gameObject);
			base.UpdateWheel(steer * mShip.steeringWheelAngle);
			float v = (Mathf.Abs(mShip.moveAxis.x) > 0.5f && mShip.relativeMovementSpeed < 0.05f && mShip.movementVelocity.magnitude < 0.25f) ? 0f : 0.02f;

			if (mLast != v)
			{
				mLast = v;
				WheelFrictionCurve curve = col.sidewaysFriction;
				curve.stiffness = v;
				col.sidewaysFriction = curve;
			}

			return isGrounded;
		}
	}
}
