using UnityEngine;
using TNet;

/// <summary>
/// Allow the player to disconnect from the server.
/// </summary>

public class UIDisconnectButton : MonoBehaviour
{
	void OnClick ()
	{
		// Save the global data file
		GamePlayer.Save(true);

		if (TNManager.isConnected)
		{
			// Disconnect from the server
			TNManager.Disconnect();
			TNServerInstance.Stop();
		}
		else Application.LoadLevel(0);
	}
}
