using UnityEngine;

/// <summary>
/// Add this object to the scene to ensure that OnApplicationQuit gets called. Useful for saving state on exit.
/// </summary>

#if !UNITY_3_5 && !UNITY_4_0 && !UNITY_4_0_1 && !UNITY_4_1 && !UNITY_4_2
[AddComponentMenu("Common/Save Notification")]
#endif
public class SaveNotification : MonoBehaviour
{
	public delegate void OnSaveCallback ();

	static SaveNotification mInst;

	OnSaveCallback mOnSave;
	OnSaveCallback mOnPostSave;

	/// <summary>
	/// Save notification instance. Will create one if you haven't done so already.
	/// </summary>

	static public SaveNotification instance
	{
		get
		{
			if (mInst == null)
			{
				GameObject go = new GameObject("_Save");
				DontDestroyOnLoad(go);
				mInst = go.AddComponent<SaveNotification>();
			}
			return mInst;
		}
	}

	/// <summary>
	/// Add a listener for OnApplicationQuit.
	/// </summary>

	static public void Add (OnSaveCallback cb) { instance.mOnSave += cb; }
	static public void Add (OnSaveCallback cb, bool callLast)
	{
		if (callLast) instance.mOnPostSave += cb;
		else instance.mOnSave += cb;
	}

	/// <summary>
	/// Remove the listener.
	/// </summary>

	static public void Remove (OnSaveCallback cb) { if (mInst != null) { mInst.mOnSave -= cb; mInst.mOnPostSave -= cb; } }

	private void Start ()
	{
		// Web players don't get to use OnApplicationQuit
		if (Application.isWebPlayer)
		{
			string extFunc = string.Empty;

			extFunc += "function OnApplicationQuit()";
			extFunc += "{";
			extFunc += "	GetUnity().SendMessage('" + name + "', 'WebSave', '');";
			extFunc += "	return \"Saving...\";";
			extFunc += "}";
			extFunc += "window.onbeforeunload = OnApplicationQuit;";

			Application.ExternalEval(extFunc);
		}
	}

	private void OnApplicationQuit () { SaveNow(); }
	private void End () { SaveNow(); }
	private void WebSave (string text) { SaveNow(); }

	/// <summary>
	/// Save now.
	/// </summary>

	static public void SaveNow ()
	{
		if (mInst != null)
		{
			if (mInst.mOnSave != null) mInst.mOnSave();
			if (mInst.mOnPostSave != null) mInst.mOnPostSave();
		}
	}
}
