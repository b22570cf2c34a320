// Stand-in for UnityEngine's Rigidbody, ForceMode and RigidbodyConstraints (the engine can't be had here): written from the game's calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// How AddForce and AddTorque treat their argument.
	/// </summary>

	public enum ForceMode
	{
		Force = 0,
		Acceleration = 5,
		Impulse = 1,
		VelocityChange = 2,
	}

	/// <summary>
	/// Axes of motion that a rigidbody may not use (world axes).
	/// </summary>

	[Flags]
	public enum RigidbodyConstraints
	{
		None = 0,
		FreezePositionX = 2,
		FreezePositionY = 4,
		FreezePositionZ = 8,
		FreezeRotationX = 16,
		FreezeRotationY = 32,
		FreezeRotationZ = 64,
		FreezePosition = 14,
		FreezeRotation = 112,
		FreezeAll = 126,
	}

	/// <summary>
	/// A body moved by Physics.Step: forces and torques gathered during the frame change its velocities, drag slows them,
	/// and the velocities move its transform.
	/// </summary>

	public class Rigidbody : Component
	{
		static internal List<Rigidbody> mList = new List<Rigidbody>();

		public Vector3 velocity = Vector3.zero;

		/// <summary>
		/// Angular velocity in radians per second (world axes).
		/// </summary>

		public Vector3 angularVelocity = Vector3.zero;

		public float mass = 1f;
		public float drag = 0f;
		public float angularDrag = 0.05f;
		public bool useGravity = true;
		public bool isKinematic = false;
		public bool freezeRotation = false;
		public bool detectCollisions = true;
		public float maxAngularVelocity = 7f;
		public float sleepVelocity = 0.005f;
		public float sleepAngularVelocity = 0.005f;
		public RigidbodyConstraints constraints = RigidbodyConstraints.None;

		Vector3 mCenterOfMass = Vector3.zero;
		bool mCenterSet = false;
		Vector3 mInertia = Vector3.zero;
		bool mInertiaSet = false;
		Vector3 mForce = Vector3.zero;		// gathered as acceleration
		Vector3 mImpulse = Vector3.zero;	// gathered as velocity change
		Vector3 mTorque = Vector3.zero;		// gathered as world torque (divided by inertia at the step)
		Vector3 mAngImpulse = Vector3.zero;	// gathered as angular impulse
		bool mHasMove = false;
		Vector3 mMovePos;
		bool mHasRot = false;
		Quaternion mMoveRot;
		bool mSleeping = false;

		public Rigidbody () { mList.Add(this); }

		/// <summary>
		/// Centre of mass in local space (the origin unless set).
		/// </summary>

		public Vector3 centerOfMass { get { return mCenterOfMass; } set { mCenterOfMass = value; mCenterSet = true; } }
		public Vector3 worldCenterOfMass { get { return transform.TransformPoint(mCenterOfMass); } }

		public void ResetCenterOfMass () { mCenterOfMass = Vector3.zero; mCenterSet = false; }

		/// <summary>
		/// Moments of inertia about the local axes; by default those of the box around the body's colliders.
		/// </summary>

		public Vector3 inertiaTensor
		{
			get
			{
				if (!mInertiaSet) mInertia = ComputeInertia();
				return mInertia;
			}
			set
			{
				mInertia = value;
				mInertiaSet = true;
			}
		}

		public void ResetInertiaTensor () { mInertiaSet = false; }

		Vector3 ComputeInertia ()
		{
			Bounds b = new Bounds(transform.position, Vector3.zero);
			bool found = false;
			Collider[] cols = GetComponentsInChildren<Collider>();

			for (int i = 0; i < cols.Length; ++i)
			{
				if (cols[i] is TerrainCollider) continue;
				if (!found) { b = cols[i].bounds; found = true; }
				else b.Encapsulate(cols[i].bounds);
			}
			Vector3 s = found ? b.size : Vector3.one;
			s = Vector3.Max(s, new Vector3(0.1f, 0.1f, 0.1f));
			float m = Math.Max(mass, 0.0001f);
			return new Vector3(m * (s.y * s.y + s.z * s.z), m * (s.x * s.x + s.z * s.z), m * (s.x * s.x + s.y * s.y)) / 12f;
		}

		public Vector3 position
		{
			get { return transform.position; }
			set { transform.position = value; }
		}

		public Quaternion rotation
		{
			get { return transform.rotation; }
			set { transform.rotation = value; }
		}

		/// <summary>
		/// Moves a kinematic body to the position at the next physics step.
		/// </summary>

		public void MovePosition (Vector3 pos) { mMovePos = pos; mHasMove = true; }
		public void MoveRotation (Quaternion rot) { mMoveRot = rot; mHasRot = true; }

		public void Sleep () { mSleeping = true; velocity = Vector3.zero; angularVelocity = Vector3.zero; }
		public void WakeUp () { mSleeping = false; }
		public bool IsSleeping () { return mSleeping; }

		public void AddForce (Vector3 force) { AddForce(force, ForceMode.Force); }
		public void AddForce (float x, float y, float z) { AddForce(new Vector3(x, y, z), ForceMode.Force); }
		public void AddForce (float x, float y, float z, ForceMode mode) { AddForce(new Vector3(x, y, z), mode); }

		public void AddForce (Vector3 force, ForceMode mode)
		{
			if (isKinematic) return;
			mSleeping = false;
			float m = Math.Max(mass, 0.0001f);

			switch (mode)
			{
				case ForceMode.Force: mForce += force / m; break;
				case ForceMode.Acceleration: mForce += force; break;
				case ForceMode.Impulse: mImpulse += force / m; break;
				case ForceMode.VelocityChange: mImpulse += force; break;
			}
		}

		public void AddRelativeForce (Vector3 force) { AddForce(transform.TransformDirection(force), ForceMode.Force); }
		public void AddRelativeForce (Vector3 force, ForceMode mode) { AddForce(transform.TransformDirection(force), mode); }
		public void AddRelativeForce (float x, float y, float z) { AddRelativeForce(new Vector3(x, y, z)); }
		public void AddRelativeForce (float x, float y, float z, ForceMode mode) { AddRelativeForce(new Vector3(x, y, z), mode); }

		public void AddTorque (Vector3 torque) { AddTorque(torque, ForceMode.Force); }
		public void AddTorque (float x, float y, float z) { AddTorque(new Vector3(x, y, z), ForceMode.Force); }
		public void AddTorque (float x, float y, float z, ForceMode mode) { AddTorque(new Vector3(x, y, z), mode); }

		/// <summary>
		/// Torque in world axes. Force and Impulse are divided by the inertia; Acceleration and VelocityChange are not.
		/// </summary>

		public void AddTorque (Vector3 torque, ForceMode mode)
		{
			if (isKinematic) return;
			mSleeping = false;

			switch (mode)
			{
				case ForceMode.Force: mTorque += DivideByInertia(torque); break;
				case ForceMode.Acceleration: mTorque += torque; break;
				case ForceMode.Impulse: mAngImpulse += DivideByInertia(torque); break;
				case ForceMode.VelocityChange: mAngImpulse += torque; break;
			}
		}

		public void AddRelativeTorque (Vector3 torque) { AddTorque(transform.TransformDirection(torque), ForceMode.Force); }
		public void AddRelativeTorque (Vector3 torque, ForceMode mode) { AddTorque(transform.TransformDirection(torque), mode); }
		public void AddRelativeTorque (float x, float y, float z) { AddRelativeTorque(new Vector3(x, y, z)); }
		public void AddRelativeTorque (float x, float y, float z, ForceMode mode) { AddRelativeTorque(new Vector3(x, y, z), mode); }

		// World torque -> world angular acceleration, using the inertia about the body's own axes
		Vector3 DivideByInertia (Vector3 torque)
		{
			Quaternion rot = transform.rotation;
			Vector3 local = Quaternion.Inverse(rot) * torque;
			Vector3 i = inertiaTensor;
			local = new Vector3(local.x / Math.Max(i.x, 1e-6f), local.y / Math.Max(i.y, 1e-6f), local.z / Math.Max(i.z, 1e-6f));
			return rot * local;
		}

		/// <summary>
		/// A force applied at a world point: the force plus the torque about the centre of mass.
		/// </summary>

		public void AddForceAtPosition (Vector3 force, Vector3 position) { AddForceAtPosition(force, position, ForceMode.Force); }

		public void AddForceAtPosition (Vector3 force, Vector3 position, ForceMode mode)
		{
			AddForce(force, mode);
			AddTorque(Vector3.Cross(position - worldCenterOfMass, force), mode);
		}

		public void AddExplosionForce (float explosionForce, Vector3 explosionPosition, float explosionRadius)
		{
			AddExplosionForce(explosionForce, explosionPosition, explosionRadius, 0f, ForceMode.Force);
		}

		public void AddExplosionForce (float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier)
		{
			AddExplosionForce(explosionForce, explosionPosition, explosionRadius, upwardsModifier, ForceMode.Force);
		}

		/// <summary>
		/// Pushes away from the explosion, weaker with distance (none past the radius when the radius is above zero).
		/// </summary>

		public void AddExplosionForce (float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier, ForceMode mode)
		{
			Vector3 center = worldCenterOfMass;
			explosionPosition.y -= upwardsModifier;
			Vector3 dir = center - explosionPosition;
			float dist = dir.magnitude;
			float scale = 1f;

			if (explosionRadius > 0f)
			{
				if (dist > explosionRadius) return;
				scale = 1f - dist / explosionRadius;
			}
			dir = (dist > 1e-5f) ? dir / dist : Vector3.up;
			AddForce(dir * (explosionForce * scale), mode);
		}

		/// <summary>
		/// Velocity of a world point moving with the body.
		/// </summary>

		public Vector3 GetPointVelocity (Vector3 worldPoint)
		{
			return velocity + Vector3.Cross(angularVelocity, worldPoint - worldCenterOfMass);
		}

		public Vector3 GetRelativePointVelocity (Vector3 relativePoint)
		{
			return GetPointVelocity(transform.TransformPoint(relativePoint));
		}

		/// <summary>
		/// Whether the body takes part in physics now (alive and in the scene).
		/// </summary>

		internal bool isLive
		{
			get
			{
				if (this == null) return false;
				GameObject go = gameObject;
				return go != null && go.activeInHierarchy;
			}
		}

		/// <summary>
		/// One physics step: apply the gathered forces, gravity and drag, then move the transform.
		/// </summary>

		internal void Integrate (float dt, Vector3 gravity)
		{
			Transform t = transform;

			if (isKinematic)
			{
				if (mHasMove) t.position = mMovePos;
				if (mHasRot) t.rotation = mMoveRot;
				mHasMove = mHasRot = false;
				ClearForces();
				return;
			}

			if (mHasMove) { t.position = mMovePos; mHasMove = false; }
			if (mHasRot) { t.rotation = mMoveRot; mHasRot = false; }

			if (mSleeping)
			{
				ClearForces();
				return;
			}

			Vector3 acc = mForce;
			if (useGravity) acc += gravity;
			velocity += acc * dt + mImpulse;
			angularVelocity += mTorque * dt + mAngImpulse;
			ClearForces();

			velocity *= Math.Max(0f, 1f - drag * dt);
			angularVelocity *= Math.Max(0f, 1f - angularDrag * dt);

			if ((constraints & RigidbodyConstraints.FreezePositionX) != 0) velocity.x = 0f;
			if ((constraints & RigidbodyConstraints.FreezePositionY) != 0) velocity.y = 0f;
			if ((constraints & RigidbodyConstraints.FreezePositionZ) != 0) velocity.z = 0f;

			if (freezeRotation) angularVelocity = Vector3.zero;
			else
			{
				if ((constraints & RigidbodyConstraints.FreezeRotationX) != 0) angularVelocity.x = 0f;
				if ((constraints & RigidbodyConstraints.FreezeRotationY) != 0) angularVelocity.y = 0f;
				if ((constraints & RigidbodyConstraints.FreezeRotationZ) != 0) angularVelocity.z = 0f;
				float w = angularVelocity.magnitude;
				if (w > maxAngularVelocity) angularVelocity *= maxAngularVelocity / w;
			}

			if (velocity.sqrMagnitude > 0f) t.position += velocity * dt;

			float speed = angularVelocity.magnitude;

			if (speed > 1e-7f)
			{
				// Turn about the centre of mass
				Vector3 com = worldCenterOfMass;
				Quaternion turn = Quaternion.AngleAxis(speed * dt * Mathf.Rad2Deg, angularVelocity / speed);
				t.rotation = Quaternion.Normalize(turn * t.rotation);
				if (mCenterOfMass != Vector3.zero) t.position += com - worldCenterOfMass;
			}
		}

		void ClearForces ()
		{
			mForce = Vector3.zero;
			mImpulse = Vector3.zero;
			mTorque = Vector3.zero;
			mAngImpulse = Vector3.zero;
		}
	}
}
