using UnityEngine;

/// <summary>
/// Open the specified URL.
/// </summary>

public class UIOpenURL : MonoBehaviour
{
	public string url;

	void OnClick () { Steamworks.OpenURL(url); }
}
