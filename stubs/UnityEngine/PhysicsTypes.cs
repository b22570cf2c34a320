// Stand-in for UnityEngine's RaycastHit, Collision, ContactPoint, PhysicMaterial and CollisionFlags (the engine can't be had here): written from the game's calls.
using System;

namespace UnityEngine
{
	/// <summary>
	/// What a ray hit.
	/// </summary>

	public struct RaycastHit
	{
		public Vector3 point;
		public Vector3 normal;
		public float distance;
		public Collider collider;

		/// <summary>
		/// Set for hits on a terrain that has no collider of its own.
		/// </summary>

		internal Transform mTransform;

		public Rigidbody rigidbody { get { return (collider != null) ? collider.attachedRigidbody : null; } }
		public Transform transform { get { return (collider != null) ? collider.transform : mTransform; } }
	}

	/// <summary>
	/// One point of contact between two colliders.
	/// </summary>

	public struct ContactPoint
	{
		public Vector3 point;

		/// <summary>
		/// Direction that pushes the receiving collider out of the other one.
		/// </summary>

		public Vector3 normal;
		public Collider thisCollider;
		public Collider otherCollider;
	}

	/// <summary>
	/// A contact as told to OnCollisionEnter/Stay/Exit: the other side and how fast they met.
	/// </summary>

	public class Collision
	{
		public Collider collider;
		public Vector3 relativeVelocity;
		public ContactPoint[] contacts = new ContactPoint[0];

		public Rigidbody rigidbody { get { return (collider != null) ? collider.attachedRigidbody : null; } }
		public GameObject gameObject { get { return (collider != null) ? collider.gameObject : null; } }
		public Transform transform { get { return (collider != null) ? collider.transform : null; } }
	}

	/// <summary>
	/// How two materials' values are combined.
	/// </summary>

	public enum PhysicMaterialCombine
	{
		Average = 0,
		Minimum = 2,
		Multiply = 1,
		Maximum = 3,
	}

	/// <summary>
	/// Friction and bounce of a surface (kept, not used by the plain simulation).
	/// </summary>

	public class PhysicMaterial : Object
	{
		public float dynamicFriction = 0.6f;
		public float staticFriction = 0.6f;
		public float bounciness = 0f;
		public PhysicMaterialCombine frictionCombine = PhysicMaterialCombine.Average;
		public PhysicMaterialCombine bounceCombine = PhysicMaterialCombine.Average;

		public PhysicMaterial () { }
		public PhysicMaterial (string name) { this.name = name; }
	}

	/// <summary>
	/// Sides touched by a character controller's move.
	/// </summary>

	[Flags]
	public enum CollisionFlags
	{
		None = 0,
		Sides = 1,
		Above = 2,
		Below = 4,
	}
}
