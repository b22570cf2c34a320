using UnityEngine;

/// <summary>
/// Helper script that determines how large the UI should be based on the toggle state and/or player preferences.
/// </summary>

[RequireComponent(typeof(UIRoot))]
public class UIEnlargeUI : MonoBehaviour
{
	void Awake () { UpdateRoot(); }

	UIRoot UpdateRoot ()
	{
		bool large = (UIToggle.current != null) ? UIToggle.current.value : PlayerPrefs.GetInt("Enlarge UI") == 1;

		UIRoot r = GetComponent<UIRoot>();
		r.maximumHeight = large ? 720 : 1080;
		return r;
	}

	/// <summary>
	/// The UI has been enlarged or shrank -- update the sizing on the UI root.
	/// </summary>

	public void UpdateMaxSize () { UpdateRoot().UpdateScale(true); }
}
