using UnityEngine;

public class UIEnableCtrl : MonoBehaviour
{
	public GameObject[] menuButtons;

	void Update ()
	{
		// Windows have their own logic, so ignore their opinion
		if (UIWindow.current != null)
		{
			UICamera.disableController = false;
		}
		else
		{
			// Check to see if any of the buttons got hovered
			GameObject go = UICamera.hoveredObject;

			if (go != null)
			{
				for (int i = 0, imax = menuButtons.Length; i < imax; ++i)
				{
					// If the hovered button is on the menu bar, let the UI take over
					if (go == menuButtons[i])
					{
						UICamera.disableController = false;
						return;
					}
				}
			}
			// No menu button hovered -- keep the UI controller disabled
			UICamera.disableController = true;
		}
	}

	void OnDisable () { UICamera.disableController = false; }
}
