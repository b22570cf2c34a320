/*
 * Shows one resource as "symbol amount" and keeps it current through MyPlayer.onResourceChanged
 * while enabled.
 */
using UnityEngine;

/// <summary>
/// Update a label with the current value of a specific player's resource.
/// </summary>

[RequireComponent(typeof(UILabel))]
public class UIPlayerResource : MonoBehaviour
{
	public string resourceName;
	UILabel mLabel;
	string mPrefix;
	bool mStarted = false;

	void Awake () { mLabel = GetComponent<UILabel>(); }

	void OnEnable ()
	{
		mPrefix = GameTools.GetResourceSymbol(resourceName);
		// Unity runs Start only once, after the first OnEnable. On later enables Start is called
		// directly to redraw the label, because changes made while disabled were missed.
		if (mStarted) Start();
		MyPlayer.onResourceChanged += OnChange;
	}

	void Start ()
	{
		mStarted = true;
		// N0 adds group separators and no decimals, so 12345 shows as "12,345" in English culture.
		mLabel.text = mPrefix + " " + MyPlayer.GetResource(resourceName).ToString("N0");
	}

	void OnDisable () { MyPlayer.onResourceChanged -= OnChange; }

	/// <summary>
	/// The event fires for every resource, so only changes to this name update the label.
	/// </summary>
	void OnChange (string name, int val) { if (name == resourceName) mLabel.text = mPrefix + " " + val.ToString("N0"); }

	void OnTooltip (bool show)
	{
		if (show) UIGameTooltip.Show("Item - Crates", Color.white,
			Localization.Get(resourceName), Localization.Get("Resource"),
			Localization.Get(resourceName + " Info"), null, false);
		else UIGameTooltip.Hide();
	}
}
