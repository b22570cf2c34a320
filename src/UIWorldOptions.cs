/*
 * Shows the world options window and keeps its toggles, sliders and percentage labels in step with
 * GameConfig. Start waits for any channel join to finish, then fills the controls from GameConfig.
 * Only after that does it wire the change handlers, so the first fill fires none of them. Each
 * handler writes back to GameConfig only while canChangeOptions is true, and OnLockWorld re-runs
 * Refresh. The accept button loads player data and then shows the next window.
 */
using UnityEngine;
using System.Collections;
using TNet;

/// <summary>
/// World options window, controlling challenge scale and damage scale.
/// </summary>

public class UIWorldOptions : MonoBehaviour
{
	public UIToggle allowPlayerShips;
	public UIToggle capPlayerStats;
	public UIToggle pvp;
	public AudioClip clickSound;
	public UIButton acceptButton;
	public UIPanel nextWindow;
	public UILabel waitingLabel;

	public UISlider challengeSlider;
	public UISlider damageSlider;

	public UILabel challengeLabel;
	public UILabel damageLabel;

	[System.NonSerialized] bool mStarted = false;

	/// <summary>
	/// Accept is possible only once Start has finished waiting, and then only for the host or once
	/// the world is locked; Refresh uses this for both the button and the waiting label.
	/// </summary>
	bool canAccept { get { return mStarted && (TNManager.isHosting || GameWorld.isLocked); } }

	IEnumerator Start ()
	{
		// Yields one frame at a time until the join ends; mStarted stays false meanwhile, so
		// canAccept is false.
		while (TNManager.isJoiningChannel)
		{
			yield return null;
		}

		mStarted = true;
		Refresh();
		RegisterListeners();
	}


    void OnLockWorld()
    {
        Refresh();
    }

    /// <summary>
    /// Update visible values.
    /// </summary>

    void Refresh()
	{
		allowPlayerShips.value = GameConfig.allowPlayerShips;
        capPlayerStats.value = GameConfig.capPlayerStats;
		pvp.value = GameConfig.alwaysAtWar;
		challengeSlider.value = GameConfig.challengeScale;
		damageSlider.value = GameConfig.damageScale;
		challengeLabel.text = Mathf.RoundToInt(GameConfig.challengeMultiplier * 100f) + "%";
		damageLabel.text = Mathf.RoundToInt(GameConfig.damageMultiplier * 100f) + "%";

		bool canChangeOptions = GameConfig.canChangeOptions;

		// The player-ship toggle is locked while a local server instance runs; the other two
		// toggles are locked once the world is locked.
		allowPlayerShips.GetComponent<UIButton>().isEnabled = (canChangeOptions && !TNServerInstance.isActive);
        capPlayerStats.GetComponent<UIButton>().isEnabled = (canChangeOptions && !GameWorld.isLocked);
        pvp.GetComponent<UIButton>().isEnabled = (canChangeOptions && !GameWorld.isLocked);

        // Slider colliders are only changed for player ID 1; for anyone else they keep whatever
        // state they already had.
        if (TNManager.playerID == 1)
		{
			challengeSlider.GetComponent<Collider>().enabled = canChangeOptions;
			damageSlider.GetComponent<Collider>().enabled = canChangeOptions;
		}

		acceptButton.isEnabled = canAccept;
		// The waiting label fades out over 0.25 seconds when accept is possible, and fades back in
		// otherwise.
		TweenAlpha.Begin(waitingLabel.gameObject, 0.25f, canAccept ? 0f : 1f);
	}

	/// <summary>
	/// Register all callback listeners.
	/// </summary>

	void RegisterListeners ()
	{
		// Track option changes
		EventDelegate.Set(allowPlayerShips.onChange, delegate ()
		{
			// When options can't be changed the toggle's new value is ignored and GameConfig is
			// left as it was.
			if (GameConfig.canChangeOptions)
			{
				GameConfig.allowPlayerShips = allowPlayerShips.value;
				NGUITools.PlaySound(clickSound);
			}
		});

        EventDelegate.Set(capPlayerStats.onChange, delegate ()
        {
            if (GameConfig.canChangeOptions)
            {
                GameConfig.capPlayerStats = capPlayerStats.value;
                NGUITools.PlaySound(clickSound);
            }
        });

        EventDelegate.Set(pvp.onChange, delegate ()
        {
            if (GameConfig.canChangeOptions)
            {
                GameConfig.alwaysAtWar = pvp.value;
                NGUITools.PlaySound(clickSound);
            }
        });

        // Track slider changes
        EventDelegate.Set(challengeSlider.onChange, delegate ()
		{
			if (GameConfig.canChangeOptions)
			{
				// The multiplier is read before and after setting the scale, so the click plays
				// only when the shown multiplier moves by more than 0.001, not on every small
				// slider step.
				float challenge = GameConfig.challengeMultiplier;
				GameConfig.challengeScale = challengeSlider.value;
				challengeLabel.text = Mathf.RoundToInt(GameConfig.challengeMultiplier * 100f) + "%";
				if (Mathf.Abs(challenge - GameConfig.challengeMultiplier) > 0.001f) NGUITools.PlaySound(clickSound);
			}
		});

		EventDelegate.Set(damageSlider.onChange, delegate ()
		{
			if (GameConfig.canChangeOptions)
			{
				float damage = GameConfig.damageMultiplier;
				GameConfig.damageScale = damageSlider.value;
				damageLabel.text = Mathf.RoundToInt(GameConfig.damageMultiplier * 100f) + "%";
				if (Mathf.Abs(damage - GameConfig.damageMultiplier) > 0.001f) NGUITools.PlaySound(clickSound);
			}
		});

		// Load player data
		EventDelegate.Add(acceptButton.onClick, delegate ()
		{
			// During a join the click only plays the error sound; otherwise the button is disabled
			// before loading starts, and OnLoadPlayerData then shows the next window.
			if (!TNManager.isJoiningChannel)
			{
				acceptButton.isEnabled = false;
				GamePlayer.Load(OnLoadPlayerData);
			}
			else NGUITools.PlaySound(GameAudio.instance.error);
		});
	}

	void OnLoadPlayerData (DataNode node) { UIWindow.Show(nextWindow); }
}
