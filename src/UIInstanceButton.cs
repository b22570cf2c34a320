using UnityEngine;

/// <summary>
/// Opens the instance dialog, or offers to leave the private instance the player is in.
/// </summary>

public class UIInstanceButton : MonoBehaviour
{
	public UIPanel dialog;

	void OnClick ()
	{
		// Right-clicks do nothing.
		if (UICamera.currentTouchID == -2)
		{
			return;
		}
		else if (TNManager.channelID > 10000)
		{
			// Inside a channel above 10000, the button offers to leave and travel back to the
			// world zone instead.
			UIDialogWindow.Show(Localization.Get("Private Region"), Localization.Get("Leave Instance"), delegate() { MyPlayer.isObserver = false; MyPlayer.TravelTo(MyPlayer.zoneID, GameZone.RegionType.World); }, delegate() { });
		}
		else if (UIDialogWindow.isVisible || UIWindow.current == dialog)
		{
			UIWindow.Close();
		}
		else UIWindow.Show(dialog);
	}
}
