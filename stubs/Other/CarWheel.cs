// Stand-in for the vehicle kit's CarWheel (third-party, can't be had here): written from Drararix.ShipWheel, which derives
// from it, and from the game's Vehicle and GameShip, which steer the wheels and drive their dust emitters.
using UnityEngine;

/// <summary>
/// A wheel driven by a wheel collider: UpdateWheel turns it by the steering angle and tells whether it touches the ground;
/// UpdateEmitter kicks up dust with the speed while it does.
/// </summary>

public class CarWheel : MonoBehaviour
{
	/// <summary>
	/// The wheel's collider.
	/// </summary>

	public WheelCollider col;

	/// <summary>
	/// Dust kicked up by the wheel, and its emission rate at full speed.
	/// </summary>

	public ParticleSystem emitter;
	public float emissionRate = 20f;

	/// <summary>
	/// Whether the wheel touches the ground.
	/// </summary>

	public bool isGrounded { get { return col != null && col.isGrounded; } }

	/// <summary>
	/// Turn the wheel by the specified steering angle (degrees). Returns whether it touches the ground.
	/// </summary>

	public virtual bool UpdateWheel (float steer)
	{
		if (col != null) col.steerAngle = steer;
		return isGrounded;
	}

	/// <summary>
	/// Emit dust in proportion to the speed (0 to 1) while the vehicle is active and the wheel touches the ground.
	/// </summary>

	public virtual void UpdateEmitter (float speed, bool active)
	{
		if (emitter == null) return;
		bool emit = active && speed > 0.01f && isGrounded;
		emitter.enableEmission = emit;
		emitter.emissionRate = emit ? speed * emissionRate : 0f;
	}
}
