// Stand-in for UnityEngine's Transform (the engine can't be had here): written from the game's calls.
// The hierarchy (parent, ordered children) and local / world space with real math.

using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
/// <summary>
/// The space a translation or rotation is given in.
/// </summary>

public enum Space
{
	World = 0,
	Self = 1,
}

/// <summary>
/// Position, rotation and scale of a game object, and its place in the hierarchy.
/// </summary>

public class Transform : Component, IEnumerable
{
	internal Transform mParent;
	internal List<Transform> mChildren = new List<Transform>();
	internal Vector3 mLocalPosition = Vector3.zero;
	internal Quaternion mLocalRotation = Quaternion.identity;
	internal Vector3 mLocalScale = Vector3.one;

	/// <summary>
	/// Set when the transform changes (the caller clears it).
	/// </summary>

	public bool hasChanged = true;

	// ============================== Hierarchy

	/// <summary>
	/// Parent transform (null at the root). Setting it keeps the world position, rotation and scale.
	/// </summary>

	public Transform parent
	{
		get { return mParent; }
		set { SetParent(value, true); }
	}

	/// <summary>
	/// Change the parent, keeping the world position, rotation and scale.
	/// </summary>

	public void SetParent (Transform p) { SetParent(p, true); }

	/// <summary>
	/// Change the parent. With worldPositionStays the object stays where it is in the world;
	/// otherwise its local values are kept. OnEnable / OnDisable follow if its active state changes.
	/// </summary>

	public void SetParent (Transform p, bool worldPositionStays)
	{
		if (ReferenceEquals(p, null) || p.mDestroyed) p = null;
		if (ReferenceEquals(p, mParent)) return;

		// A transform can't become a child of itself or of its own children
		for (Transform t = p; !ReferenceEquals(t, null); t = t.mParent)
			if (ReferenceEquals(t, this)) return;

		bool wasActive = mGameObject.activeInHierarchy;
		Vector3 pos = Vector3.zero;
		Quaternion rot = Quaternion.identity;
		Vector3 scale = Vector3.one;

		if (worldPositionStays)
		{
			pos = position;
			rot = rotation;
			scale = lossyScale;
		}

		if (!ReferenceEquals(mParent, null)) mParent.mChildren.Remove(this);
		mParent = p;
		if (!ReferenceEquals(p, null)) p.mChildren.Add(this);

		if (worldPositionStays)
		{
			if (ReferenceEquals(p, null))
			{
				mLocalPosition = pos;
				mLocalRotation = rot;
				mLocalScale = scale;
			}
			else
			{
				mLocalPosition = p.InverseTransformPoint(pos);
				mLocalRotation = Quaternion.Inverse(p.rotation) * rot;
				Vector3 ps = p.lossyScale;
				mLocalScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
			}
		}
		hasChanged = true;

		bool nowActive = mGameObject.activeInHierarchy;
		if (wasActive != nowActive)
		{
			if (nowActive) mGameObject.ActivateTree();
			else mGameObject.DeactivateTree();
		}
	}

	static float Div (float a, float b) { return (b > -1e-8f && b < 1e-8f) ? a : a / b; }

	/// <summary>
	/// The topmost transform of this hierarchy.
	/// </summary>

	public Transform root
	{
		get
		{
			Transform t = this;
			while (!ReferenceEquals(t.mParent, null)) t = t.mParent;
			return t;
		}
	}

	/// <summary>
	/// Number of children.
	/// </summary>

	public int childCount { get { return mChildren.Count; } }

	/// <summary>
	/// Child by index (hierarchy order).
	/// </summary>

	public Transform GetChild (int index) { return mChildren[index]; }

	/// <summary>
	/// Index among the parent's children.
	/// </summary>

	public int GetSiblingIndex () { return ReferenceEquals(mParent, null) ? 0 : mParent.mChildren.IndexOf(this); }

	/// <summary>
	/// Move to the given index among the parent's children.
	/// </summary>

	public void SetSiblingIndex (int index)
	{
		if (ReferenceEquals(mParent, null)) return;
		List<Transform> list = mParent.mChildren;
		list.Remove(this);
		if (index < 0) index = 0;
		if (index > list.Count) index = list.Count;
		list.Insert(index, this);
	}

	/// <summary>
	/// Move to the front of the parent's children.
	/// </summary>

	public void SetAsFirstSibling () { SetSiblingIndex(0); }

	/// <summary>
	/// Move to the end of the parent's children.
	/// </summary>

	public void SetAsLastSibling () { SetSiblingIndex(int.MaxValue); }

	/// <summary>
	/// A child by name, or a descendant by a "Child/Grandchild" path; null if none.
	/// </summary>

	public Transform Find (string name)
	{
		if (name == null) return null;
		string[] parts = name.Split('/');
		Transform t = this;

		for (int p = 0; p < parts.Length && !ReferenceEquals(t, null); ++p)
		{
			if (parts[p].Length == 0) continue;
			Transform found = null;
			for (int i = 0; i < t.mChildren.Count; ++i)
			{
				if (t.mChildren[i].mGameObject.mName == parts[p])
				{
					found = t.mChildren[i];
					break;
				}
			}
			t = found;
		}
		return t;
	}

	/// <summary>
	/// Old name of Find.
	/// </summary>

	public Transform FindChild (string name) { return Find(name); }

	/// <summary>
	/// Whether this transform is the given one or below it.
	/// </summary>

	public bool IsChildOf (Transform parent)
	{
		for (Transform t = this; !ReferenceEquals(t, null); t = t.mParent)
			if (ReferenceEquals(t, parent)) return true;
		return false;
	}

	/// <summary>
	/// Unparent every child (each keeps its world position).
	/// </summary>

	public void DetachChildren ()
	{
		List<Transform> list = new List<Transform>(mChildren);
		for (int i = 0; i < list.Count; ++i) list[i].SetParent(null, true);
	}

	/// <summary>
	/// Enumerate the children in hierarchy order.
	/// </summary>

	public IEnumerator GetEnumerator () { return new List<Transform>(mChildren).GetEnumerator(); }

	// ============================== Local space

	/// <summary>
	/// Position relative to the parent.
	/// </summary>

	public Vector3 localPosition { get { return mLocalPosition; } set { mLocalPosition = value; hasChanged = true; } }

	/// <summary>
	/// Rotation relative to the parent.
	/// </summary>

	public Quaternion localRotation { get { return mLocalRotation; } set { mLocalRotation = value; hasChanged = true; } }

	/// <summary>
	/// Scale relative to the parent.
	/// </summary>

	public Vector3 localScale { get { return mLocalScale; } set { mLocalScale = value; hasChanged = true; } }

	/// <summary>
	/// Rotation relative to the parent, as Euler angles in degrees.
	/// </summary>

	public Vector3 localEulerAngles { get { return mLocalRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }

	// ============================== World space

	/// <summary>
	/// Position in the world.
	/// </summary>

	public Vector3 position
	{
		get { return ReferenceEquals(mParent, null) ? mLocalPosition : mParent.TransformPoint(mLocalPosition); }
		set { localPosition = ReferenceEquals(mParent, null) ? value : mParent.InverseTransformPoint(value); }
	}

	/// <summary>
	/// Rotation in the world.
	/// </summary>

	public Quaternion rotation
	{
		get { return ReferenceEquals(mParent, null) ? mLocalRotation : mParent.rotation * mLocalRotation; }
		set { localRotation = ReferenceEquals(mParent, null) ? value : Quaternion.Inverse(mParent.rotation) * value; }
	}

	/// <summary>
	/// Rotation in the world as Euler angles in degrees.
	/// </summary>

	public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }

	/// <summary>
	/// Scale in the world (rotation skew ignored).
	/// </summary>

	public Vector3 lossyScale
	{
		get { return ReferenceEquals(mParent, null) ? mLocalScale : Vector3.Scale(mParent.lossyScale, mLocalScale); }
	}

	/// <summary>
	/// The object's forward (Z) axis in the world. Setting it turns the object to face that way.
	/// </summary>

	public Vector3 forward
	{
		get { return rotation * Vector3.forward; }
		set { rotation = Quaternion.LookRotation(value); }
	}

	/// <summary>
	/// The object's right (X) axis in the world.
	/// </summary>

	public Vector3 right
	{
		get { return rotation * Vector3.right; }
		set { rotation = Quaternion.FromToRotation(Vector3.right, value); }
	}

	/// <summary>
	/// The object's up (Y) axis in the world.
	/// </summary>

	public Vector3 up
	{
		get { return rotation * Vector3.up; }
		set { rotation = Quaternion.FromToRotation(Vector3.up, value); }
	}

	/// <summary>
	/// Matrix from local space to world space.
	/// </summary>

	public Matrix4x4 localToWorldMatrix
	{
		get
		{
			Matrix4x4 m = Matrix4x4.TRS(mLocalPosition, mLocalRotation, mLocalScale);
			return ReferenceEquals(mParent, null) ? m : mParent.localToWorldMatrix * m;
		}
	}

	/// <summary>
	/// Matrix from world space to local space.
	/// </summary>

	public Matrix4x4 worldToLocalMatrix { get { return localToWorldMatrix.inverse; } }

	// ============================== Conversions

	/// <summary>
	/// Local point to world point.
	/// </summary>

	public Vector3 TransformPoint (Vector3 p)
	{
		Vector3 v = mLocalPosition + mLocalRotation * Vector3.Scale(mLocalScale, p);
		return ReferenceEquals(mParent, null) ? v : mParent.TransformPoint(v);
	}

	public Vector3 TransformPoint (float x, float y, float z) { return TransformPoint(new Vector3(x, y, z)); }

	/// <summary>
	/// World point to local point.
	/// </summary>

	public Vector3 InverseTransformPoint (Vector3 p)
	{
		Vector3 v = ReferenceEquals(mParent, null) ? p : mParent.InverseTransformPoint(p);
		v = Quaternion.Inverse(mLocalRotation) * (v - mLocalPosition);
		return new Vector3(Div(v.x, mLocalScale.x), Div(v.y, mLocalScale.y), Div(v.z, mLocalScale.z));
	}

	public Vector3 InverseTransformPoint (float x, float y, float z) { return InverseTransformPoint(new Vector3(x, y, z)); }

	/// <summary>
	/// Local direction to world direction (rotation only).
	/// </summary>

	public Vector3 TransformDirection (Vector3 d) { return rotation * d; }

	public Vector3 TransformDirection (float x, float y, float z) { return TransformDirection(new Vector3(x, y, z)); }

	/// <summary>
	/// World direction to local direction (rotation only).
	/// </summary>

	public Vector3 InverseTransformDirection (Vector3 d) { return Quaternion.Inverse(rotation) * d; }

	public Vector3 InverseTransformDirection (float x, float y, float z) { return InverseTransformDirection(new Vector3(x, y, z)); }

	/// <summary>
	/// Local vector to world vector (rotation and scale).
	/// </summary>

	public Vector3 TransformVector (Vector3 v) { return TransformPoint(v) - TransformPoint(Vector3.zero); }

	/// <summary>
	/// World vector to local vector (rotation and scale).
	/// </summary>

	public Vector3 InverseTransformVector (Vector3 v) { return InverseTransformPoint(v) - InverseTransformPoint(Vector3.zero); }

	// ============================== Movement

	/// <summary>
	/// Move by the given offset, in the object's own axes by default.
	/// </summary>

	public void Translate (Vector3 translation) { Translate(translation, Space.Self); }

	public void Translate (Vector3 translation, Space relativeTo)
	{
		if (relativeTo == Space.World) position = position + translation;
		else position = position + TransformDirection(translation);
	}

	public void Translate (float x, float y, float z) { Translate(new Vector3(x, y, z), Space.Self); }

	public void Translate (float x, float y, float z, Space relativeTo) { Translate(new Vector3(x, y, z), relativeTo); }

	public void Translate (Vector3 translation, Transform relativeTo)
	{
		if (ReferenceEquals(relativeTo, null)) position = position + translation;
		else position = position + relativeTo.TransformDirection(translation);
	}

	/// <summary>
	/// Rotate by Euler angles (degrees), around the object's own axes by default.
	/// </summary>

	public void Rotate (Vector3 eulerAngles) { Rotate(eulerAngles, Space.Self); }

	public void Rotate (Vector3 eulerAngles, Space relativeTo)
	{
		Quaternion q = Quaternion.Euler(eulerAngles);
		if (relativeTo == Space.Self) localRotation = mLocalRotation * q;
		else rotation = q * rotation;
	}

	public void Rotate (float x, float y, float z) { Rotate(new Vector3(x, y, z), Space.Self); }

	public void Rotate (float x, float y, float z, Space relativeTo) { Rotate(new Vector3(x, y, z), relativeTo); }

	/// <summary>
	/// Rotate around an axis by an angle in degrees.
	/// </summary>

	public void Rotate (Vector3 axis, float angle) { Rotate(axis, angle, Space.Self); }

	public void Rotate (Vector3 axis, float angle, Space relativeTo)
	{
		if (relativeTo == Space.Self) localRotation = mLocalRotation * Quaternion.AngleAxis(angle, axis);
		else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
	}

	/// <summary>
	/// Rotate around a world point and axis by an angle in degrees (position and rotation both change).
	/// </summary>

	public void RotateAround (Vector3 point, Vector3 axis, float angle)
	{
		Quaternion q = Quaternion.AngleAxis(angle, axis);
		position = point + q * (position - point);
		rotation = q * rotation;
	}

	/// <summary>
	/// Turn so that the forward axis points at the target.
	/// </summary>

	public void LookAt (Transform target) { if (!ReferenceEquals(target, null)) LookAt(target.position, Vector3.up); }

	public void LookAt (Transform target, Vector3 worldUp) { if (!ReferenceEquals(target, null)) LookAt(target.position, worldUp); }

	public void LookAt (Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }

	public void LookAt (Vector3 worldPosition, Vector3 worldUp)
	{
		Vector3 dir = worldPosition - position;
		if (dir.sqrMagnitude > 1e-12f) rotation = Quaternion.LookRotation(dir, worldUp);
	}
}
}
