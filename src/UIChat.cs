using UnityEngine;
using TNet;

/// <summary>
/// Chat window: each message becomes a label under this object, newest at the bottom. Old lines go past 'maxLines'
/// and fade out after 'fadeOutStart' seconds unless the chat is forced visible. Text typed in the UIInput under this
/// object is handed to the chat's OnSubmit on submission; the object also carries the GameChat that moves messages.
/// </summary>

public class UIChat : MonoBehaviour
{
	class Entry
	{
		public GameObject go;
		public UILabel label;
		public float time;
	}

	static UIChat mInst;

	/// <summary>
	/// Prefab of a message line (holding a UILabel). A plain label is made if it's not set.
	/// </summary>

	public GameObject labelPrefab;
	public int maxLines = 10;
	public float lineHeight = 20f;
	public float fadeOutStart = 10f;

	/// <summary>
	/// When set, the messages don't fade out (the input is selected, for example).
	/// </summary>

	[System.NonSerialized] public bool forceVisible = false;

	List<Entry> mEntries = new List<Entry>();

	/// <summary>
	/// Add a message to the active chat window.
	/// </summary>

	static public void Add (string text) { Add(text, Color.white); }

	/// <summary>
	/// Add a message of the specified color to the active chat window.
	/// </summary>

	static public void Add (string text, Color color)
	{
		if (mInst != null) mInst.OnAdd(text, color);
		else Debug.Log(text);
	}

	protected virtual void OnEnable ()
	{
		mInst = this;
		if (GetComponent<GameChat>() == null) gameObject.AddComponent<GameChat>();
	}

	protected virtual void OnDisable () { if (mInst == this) mInst = null; }

	protected virtual void Start ()
	{
		UIInput input = GetComponentInChildren<UIInput>();
		if (input != null) EventDelegate.Add(input.onSubmit, delegate () { SendMessage("OnSubmit", SendMessageOptions.DontRequireReceiver); });
	}

	/// <summary>
	/// Create the label of a new message.
	/// </summary>

	protected virtual void OnAdd (string text, Color color)
	{
		Entry e = new Entry();
		e.go = (labelPrefab != null) ? NGUITools.AddChild(gameObject, labelPrefab) : NGUITools.AddChild(gameObject);
		e.go.name = "Message";
		e.label = NGUITools.AddMissingComponent<UILabel>(e.go);
		e.label.text = text;
		e.label.color = color;
		e.time = Time.time;
		mEntries.Add(e);
		OnCreateLabel(e.go);

		while (mEntries.size > maxLines)
		{
			NGUITools.Destroy(mEntries[0].go);
			mEntries.RemoveAt(0);
		}

		for (int i = 0; i < mEntries.size; ++i)
			mEntries[i].go.transform.localPosition = new Vector3(0f, (mEntries.size - 1 - i) * lineHeight, 0f);
	}

	/// <summary>
	/// Set up a newly created message label.
	/// </summary>

	protected virtual void OnCreateLabel (GameObject go) { }

	/// <summary>
	/// A message label was clicked.
	/// </summary>

	protected virtual void OnClickLabel (GameObject go) { }

	/// <summary>
	/// Fade out the old messages.
	/// </summary>

	protected virtual void Update ()
	{
		float time = Time.time;

		for (int i = 0; i < mEntries.size; ++i)
		{
			Entry e = mEntries[i];
			if (e.label != null) e.label.alpha = forceVisible ? 1f : Mathf.Clamp01(1f - (time - e.time - fadeOutStart));
		}
	}
}
