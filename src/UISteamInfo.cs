using UnityEngine;

/// <summary>
/// Show an indicator if this is a steam version.
/// </summary>

[RequireComponent(typeof(UILabel))]
public class UISteamInfo : MonoBehaviour
{
	void Start ()
	{
		UILabel lbl = GetComponent<UILabel>();
		lbl.text = Steamworks.isActive ? "Steam Version" : string.Empty;
	}
}
