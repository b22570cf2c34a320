/*
 * Deactivates the whole game object in Awake when the running platform's flag is cleared. Every
 * flag defaults to true, so nothing is hidden until one is unticked.
 */
using UnityEngine;

/// <summary>
/// Disable this script on platforms that don't match the specified criteria.
/// </summary>

public class UIPlatformRestriction : MonoBehaviour
{
	public bool editor = true;
	public bool windows = true;
	public bool osx  = true;
	public bool linux = true;
	public bool mobile = true;

	void Awake ()
	{
		RuntimePlatform at = Application.platform;

		// Only the first matching branch fires. The Windows and OSX tests match player and web
		// player builds only, so editor runs fall through to the editor flag.
		if (!windows && (at == RuntimePlatform.WindowsPlayer || at == RuntimePlatform.WindowsWebPlayer))
		gameObject.SetActive(false);
		else if (!osx && (at == RuntimePlatform.OSXPlayer || at == RuntimePlatform.OSXWebPlayer))
		gameObject.SetActive(false);
		else if (!linux && at == RuntimePlatform.LinuxPlayer)
		gameObject.SetActive(false);
		else if (!editor && Application.isEditor)
		gameObject.SetActive(false);
		else if (!mobile && Application.isMobilePlatform)
		gameObject.SetActive(false);
	}
}
