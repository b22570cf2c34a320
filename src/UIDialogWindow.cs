/*
 * A single shared dialog for quest text that can show resource or item rewards, with either
 * accept/cancel buttons or one OK button. The enabled instance registers itself in a static field.
 * The static Show overloads forward to ShowInternal and do nothing when no instance is registered.
 * ShowInternal picks the plain or reward layout, stores the callbacks used by Accept and Decline,
 * and, when the player is docked, starts a once-per-second check that closes the dialog after
 * undocking. Accept and Decline go back from the window, run their callback, then stop that check.
 */
using UnityEngine;
using TNet;

/// <summary>
/// Quest and daily dialogs.
/// </summary>

public class UIDialogWindow : MonoBehaviour
{
	public delegate void Callback ();

	public UIPanel panel;
	public UILabel titleLabel;
	public UILabel textLabel;		// Quest text with accept/cancel
	public UILabel rewardLabel;		// List of rewards
	public UILabel textLabelReward;	// Quest with rewards text
	public GameObject acceptButton;
	public GameObject cancelButton;
	public GameObject okButton;
	public UIItemIcon itemIcon;

	/// <summary>
	/// Set in OnEnable. OnDisable clears it only if it still points to this instance, so disabling
	/// an older instance does not unregister a newer one.
	/// </summary>
	static UIDialogWindow mInst;

	Callback mAccept;
	Callback mDecline;

	/// <summary>
	/// Is the dialog currently visible?
	/// </summary>

	static public bool isVisible { get { return mInst != null && UIWindow.current == mInst.panel; } }

	void OnEnable () { mInst = this; }

	void OnDisable ()
	{
		if (mInst == this)
			mInst = null;
	}

	/// <summary>
	/// Accept the action.
	/// </summary>

	public void Accept ()
	{
		// The window is dismissed before the callback runs.
		UIWindow.GoBack(true);
		if (mAccept != null) mAccept();
		CancelInvoke("CloseWhenUndocking");
	}

	/// <summary>
	/// Decline the action.
	/// </summary>

	public void Decline ()
	{
		UIWindow.GoBack(true);
		if (mDecline != null) mDecline();
		CancelInvoke("CloseWhenUndocking");
	}

	/// <summary>
	/// Does nothing while still docked. After undocking it closes the dialog only if it is still
	/// the current window, then cancels its own repeat.
	/// </summary>
	void CloseWhenUndocking ()
	{
		if (!MyPlayer.isDocked)
		{
			if (isVisible) UIWindow.Close();
			CancelInvoke("CloseWhenUndocking");
		}
	}

	/// <summary>
	/// Show the dialog with the specified parameters.
	/// </summary>

	void ShowInternal (string title, string content, DataNode resources, PlayerItem item, Callback accept, Callback decline)
	{
		if (MyPlayer.isDocked) InvokeRepeating("CloseWhenUndocking", 1f, 1f);

		mAccept = accept;
		mDecline = decline;
		titleLabel.text = title;

		// An empty resources node counts as no rewards. Without an item it falls back to the plain
		// text layout.
		if ((resources != null && resources.children.size > 0) || item != null)
		{
			textLabelReward.text = content;

			string rewards = string.Empty;
			// Each formatted resource goes on its own line, after a leading newline.
			if (resources != null) rewards = rewards + "\n" + GameTools.FormatResources(resources, "\n");

			if (item != null)
			{
				// With an item, three newlines follow the resource text and the item icon is shown
				// as non-interactive.
				rewards += "\n\n\n";
				rewardLabel.text = rewards;
				itemIcon.item = item;
				itemIcon.interactable = false;
				itemIcon.gameObject.SetActive(true);
			}
			else
			{
				rewardLabel.text = rewards;
				itemIcon.gameObject.SetActive(false);
			}

			textLabelReward.gameObject.SetActive(true);
			textLabel.gameObject.SetActive(false);
			rewardLabel.gameObject.SetActive(true);
		}
		else
		{
			textLabel.text = content;
			textLabel.gameObject.SetActive(true);
			textLabelReward.gameObject.SetActive(false);
			rewardLabel.gameObject.SetActive(false);
		}

		// Only the accept callback decides the buttons. For example, Show(title, content) passes
		// null and gets only OK, even if a decline callback could be given.
		if (accept == null)
		{
			acceptButton.SetActive(false);
			cancelButton.SetActive(false);
			okButton.SetActive(true);
		}
		else
		{
			acceptButton.SetActive(true);
			cancelButton.SetActive(true);
			okButton.SetActive(false);
		}
		UIWindow.Show(panel);
	}

	static public void Show (string title, string content) { if (mInst != null) mInst.ShowInternal(title, content, null, null, null, null); }
	static public void Show (string title, string content, Callback accept, Callback decline) { if (mInst != null) mInst.ShowInternal(title, content, null, null, accept, decline); }
	static public void Show (string title, string content, DataNode rewards, Callback accept, Callback decline) { if (mInst != null) mInst.ShowInternal(title, content, rewards, null, accept, decline); }
	static public void Show (string title, string content, PlayerItem item, Callback accept, Callback decline) { if (mInst != null) mInst.ShowInternal(title, content, null, item, accept, decline); }
	static public void Show (string title, string content, DataNode rewards, PlayerItem item, Callback accept, Callback decline)
	{
		if (mInst != null) mInst.ShowInternal(title, content, rewards, item, accept, decline);
	}
}
