// Stand-in for NGUI's UISavedOption (NGUI can't be had here): written for the menu scene's option toggles, which keep
// their state in PlayerPrefs.
using UnityEngine;

/// <summary>
/// Keeps the state of the toggle on the same object in PlayerPrefs under keyName (1 or 0).
/// </summary>

public class UISavedOption : MonoBehaviour
{
	/// <summary>
	/// The PlayerPrefs key; the object's name where empty.
	/// </summary>

	public string keyName;

	UIToggle mToggle;

	string key { get { return string.IsNullOrEmpty(keyName) ? name : keyName; } }

	void OnEnable ()
	{
		mToggle = GetComponent<UIToggle>();
		if (mToggle == null) return;
		if (PlayerPrefs.HasKey(key)) mToggle.value = (PlayerPrefs.GetInt(key) == 1);
		EventDelegate.Add(mToggle.onChange, Save);
	}

	void OnDisable () { if (mToggle != null) EventDelegate.Remove(mToggle.onChange, Save); }

	void Save () { PlayerPrefs.SetInt(key, UIToggle.current.value ? 1 : 0); }
}
