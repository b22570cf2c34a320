using UnityEngine;

/// <summary>
/// Simple script that pauses the game when the server is running and no one is connected to it.
/// </summary>

public class PauseWhenEnabled : MonoBehaviour
{
	bool mPaused = false;

	void OnDisable () { SetPause(false); }

	void Update ()
	{
		if (Application.loadedLevel != 0)
		{
			SetPause(TNServerInstance.isActive && TNManager.players.size == 0);
		}
	}

	void SetPause (bool val)
	{
		if (mPaused != val)
		{
			mPaused = val;

			if (val)
			{
				TNManager.SetTimeout(99999999);
				Time.timeScale = 0.001f;
			}
			else
			{
				Time.timeScale = 1f;
				TNManager.SetTimeout(30);
			}
		}
	}
}
