// Stand-in for UnityEngine's Component (the engine can't be had here): written from the game's calls.

using System;
using System.Collections.Generic;

namespace UnityEngine
{
/// <summary>
/// Base of everything attached to a game object.
/// </summary>

public class Component : Object
{
	/// <summary>
	/// When this is null, transform returns null, and tag, CompareTag and every look-up and message
	/// forwarder below throw NullReferenceException. In Unity, using a destroyed component's
	/// transform or its look-ups throws MissingReferenceException instead.
	/// </summary>
	internal GameObject mGameObject;

	/// <summary>
	/// The game object this component is attached to.
	/// </summary>

	public GameObject gameObject { get { return mGameObject; } }

	/// <summary>
	/// The game object's transform.
	/// </summary>

	public Transform transform { get { return ReferenceEquals(mGameObject, null) ? null : mGameObject.mTrans; } }

	/// <summary>
	/// The game object's tag.
	/// </summary>

	public string tag { get { return mGameObject.tag; } set { mGameObject.tag = value; } }

	/// <summary>
	/// Whether the game object has the given tag.
	/// </summary>

	public bool CompareTag (string tag) { return mGameObject.CompareTag(tag); }

	// ============================== Shortcuts (Unity 4)

	public Collider collider { get { return GetComponent<Collider>(); } }
	public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
	public Renderer renderer { get { return GetComponent<Renderer>(); } }
	public Camera camera { get { return GetComponent<Camera>(); } }
	public Light light { get { return GetComponent<Light>(); } }
	public AudioSource audio { get { return GetComponent<AudioSource>(); } }
	public Animation animation { get { return GetComponent<Animation>(); } }
	public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }

	// ============================== Component look-ups (on the game object)

	public Component GetComponent (Type type) { return mGameObject.GetComponent(type); }
	public T GetComponent<T> () { return mGameObject.GetComponent<T>(); }
	public Component GetComponent (string type) { return mGameObject.GetComponent(type); }
	public Component[] GetComponents (Type type) { return mGameObject.GetComponents(type); }
	public T[] GetComponents<T> () { return mGameObject.GetComponents<T>(); }
	public void GetComponents<T> (List<T> results) { mGameObject.GetComponents<T>(results); }
	public Component GetComponentInChildren (Type type) { return mGameObject.GetComponentInChildren(type); }
	public Component GetComponentInChildren (Type type, bool includeInactive) { return mGameObject.GetComponentInChildren(type, includeInactive); }
	public T GetComponentInChildren<T> () { return mGameObject.GetComponentInChildren<T>(); }
	public T GetComponentInChildren<T> (bool includeInactive) { return mGameObject.GetComponentInChildren<T>(includeInactive); }
	public Component[] GetComponentsInChildren (Type type, bool includeInactive = false) { return mGameObject.GetComponentsInChildren(type, includeInactive); }
	public T[] GetComponentsInChildren<T> () { return mGameObject.GetComponentsInChildren<T>(); }
	public T[] GetComponentsInChildren<T> (bool includeInactive) { return mGameObject.GetComponentsInChildren<T>(includeInactive); }
	public void GetComponentsInChildren<T> (bool includeInactive, List<T> results) { mGameObject.GetComponentsInChildren<T>(includeInactive, results); }
	public void GetComponentsInChildren<T> (List<T> results) { mGameObject.GetComponentsInChildren<T>(results); }
	public Component GetComponentInParent (Type type) { return mGameObject.GetComponentInParent(type); }
	public T GetComponentInParent<T> () { return mGameObject.GetComponentInParent<T>(); }
	public T[] GetComponentsInParent<T> (bool includeInactive = false) { return mGameObject.GetComponentsInParent<T>(includeInactive); }
	public Component[] GetComponentsInParent (Type type, bool includeInactive = false) { return mGameObject.GetComponentsInParent(type, includeInactive); }

	// ============================== Messages (on the game object)

	public void SendMessage (string methodName) { mGameObject.SendMessage(methodName); }
	public void SendMessage (string methodName, object value) { mGameObject.SendMessage(methodName, value); }
	public void SendMessage (string methodName, object value, SendMessageOptions options) { mGameObject.SendMessage(methodName, value, options); }
	public void SendMessage (string methodName, SendMessageOptions options) { mGameObject.SendMessage(methodName, options); }
	public void BroadcastMessage (string methodName) { mGameObject.BroadcastMessage(methodName); }
	public void BroadcastMessage (string methodName, object parameter) { mGameObject.BroadcastMessage(methodName, parameter); }
	public void BroadcastMessage (string methodName, object parameter, SendMessageOptions options) { mGameObject.BroadcastMessage(methodName, parameter, options); }
	public void BroadcastMessage (string methodName, SendMessageOptions options) { mGameObject.BroadcastMessage(methodName, options); }
	public void SendMessageUpwards (string methodName) { mGameObject.SendMessageUpwards(methodName); }
	public void SendMessageUpwards (string methodName, object value) { mGameObject.SendMessageUpwards(methodName, value); }
	public void SendMessageUpwards (string methodName, object value, SendMessageOptions options) { mGameObject.SendMessageUpwards(methodName, value, options); }
	public void SendMessageUpwards (string methodName, SendMessageOptions options) { mGameObject.SendMessageUpwards(methodName, options); }
}
}
