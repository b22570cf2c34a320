using UnityEngine;

/// <summary>
/// Attached to a button, will toggle the visibility of the specified tab content when selected.
/// </summary>

[RequireComponent(typeof(UIToggle))]
public class UIInventoryTab : MonoBehaviour
{
	public GameObject tabContent;
	UIToggle mToggle;

	/// <summary>
	/// Cache the toggle and register a tab change callback.
	/// </summary>

	void Awake()
	{
		mToggle = GetComponent<UIToggle>();
		EventDelegate.Set(mToggle.onChange, OnTab);
	}

	/// <summary>
	/// Toggle the content of the tab when this toggle is clicked.
	/// </summary>

	void OnTab ()
	{
		TweenAlpha.Begin(tabContent, 0.15f, UIToggle.current.value ? 1f : 0f);
	}
}
