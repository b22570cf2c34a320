using UnityEngine;

/// <summary>
/// Used to enable the menu's scene elements and hide the menu scene.
/// </summary>

public class UIEnableMenuComponents : MonoBehaviour
{
	public GameObject scene;
	public GameObject background;

	void Awake ()
	{
		scene.SetActive(true);
		TweenAlpha.Begin(background, 1f, 0f);
	}
}
