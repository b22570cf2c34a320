using UnityEngine;

/// <summary>
/// This script needs to be on the same object as the popup list. It lets the player pick the graphics quality level.
/// </summary>

[RequireComponent(typeof(UIPopupList))]
public class UIGraphicsSelection : MonoBehaviour
{
	[System.NonSerialized]
	UIPopupList mList;

	/// <summary>
	/// Cache the popup list component and register a delegate for "onChange" event
	/// </summary>

	void Awake()
	{
		mList = GetComponent<UIPopupList>();
		EventDelegate.Add(mList.onChange, delegate()
		{
			string s = UIPopupList.current.value;

			if (!string.IsNullOrEmpty(s))
			{
				if (s == "Graphics0") GraphicsQuality.level = 0f;
				else if (s == "Graphics25") GraphicsQuality.level = 0.25f;
				else if (s == "Graphics50") GraphicsQuality.level = 0.5f;
				else if (s == "Graphics75") GraphicsQuality.level = 0.75f;
				else GraphicsQuality.level = 1f;
			}
		});

		mList.value = "Graphics" + Mathf.RoundToInt(100f * GraphicsQuality.level);
	}
}
