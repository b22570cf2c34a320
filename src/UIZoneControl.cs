using UnityEngine;
using TNet;
using System;

/// <summary>
/// Indicator showing who controls the current zone.
/// </summary>

public class UIZoneControl : MonoBehaviour
{
	public UISprite[] sprites;
	public UIWidget indicator;
	public UITweener indicatorTween;
	public UIButton contestButton;
	public UILabel contestLabel;
	public UITweener contestTween;
	public UILabel label;

	bool mIndicatorVisible = false;
	bool mButtonVisible = false;
	float mTimerShow = 0f;

	public delegate void IssueChallengeDelegate ();
	public IssueChallengeDelegate issueChallenge;

	/// <summary>
	/// Start out with invisible text.
	/// </summary>

	void Start ()
	{
		// The timer label starts hidden and only fades in when UpdateLabel is running.
		label.alpha = 0f;
        contestButton.gameObject.SetActive(false);
		EventDelegate.Set(contestButton.onClick, ChallengeZone);

		for (int i = 0; i < sprites.Length; ++i)
		{
			UISprite sprite = sprites[i];
			sprite.color = GameConfig.GetFactionColor(i);
		}
	}

	/// <summary>
	/// Update the zone contest time.
	/// </summary>

	void Update ()
	{
		Vector3 primary = Drararix.InputManager.primaryTouch;
		float w = Screen.width;
		float h = Screen.height;
		// The button area is a 500-pixel band centred horizontally, with y above h - 80. On
		// 1920x1080, x must lie between 710 and 1210 and y above 1000.
		bool buttonReady = (primary.x > w * 0.5f - 250f && primary.x < w * 0.5f + 250f) && primary.y > h - 80f;

		bool pirates, others;
		OtherFactionsPresent(out pirates, out others);
		// The indicator also shows outside combat whenever a town in the zone belongs to pirates
		// or another faction.
		bool isCombat = GameZone.isInCombat || others || pirates;

		if (isCombat)
		{
			UpdateBars();

			if (!mIndicatorVisible)
			{
				mIndicatorVisible = true;
				TweenAlpha.Begin(indicatorTween.gameObject, 0.2f, 1f);
				indicatorTween.gameObject.SetActive(true);
				// A callback left from an earlier hide is cleared, or it would deactivate the
				// indicator after it is shown again.
				indicatorTween.onFinished.Clear();
				indicatorTween.PlayForward();
			}
		}
		else if (mIndicatorVisible)
		{
			UpdateBars();
			mIndicatorVisible = false;
			TweenAlpha.Begin(indicatorTween.gameObject, 0.2f, 0f);
			indicatorTween.PlayReverse();
			// The object is deactivated only when the reverse tween ends, so the fade-out stays
			// visible.
			indicatorTween.SetOnFinished(delegate ()
			{
				indicatorTween.gameObject.SetActive(false);
			});
		}

		float time = GameZone.contestedTime;
		bool canEstablish = canEstablishEmbassy;

		// Every clause must hold. The embassy route skips the hover, capture and timer
		// requirements.
		bool allowed =
			// Must not be always at war
			!GameConfig.alwaysAtWar &&

			// Pirates must be defeated
			GameZone.piratesDefeated &&

			// Challenge must be > 0
			GameZone.challengeLevel != 0 &&

			// User must be near a port or be over the button
			(canEstablish || buttonReady) &&

			// There must be some way to capture this zone
			(canEstablish || (others && GameZone.CanCaptureToOwn(MyPlayer.activeFaction))) &&

			// This zone must have a region
			GameWorld.region != null &&

			// If there isn't time left, this zone must be allowed to be captured
			(canEstablish || (time == 0f && MyPlayer.hasNearbyRegionUnderControl)) &&

			// We must have a ship
			MyPlayer.myShip != null &&

			// Zone must not be truce, or we must not have a white flag out
			((GameZone.regionType != GameZone.RegionType.World) || !MyPlayer.myShip.HasBuff<BuffWhiteFlag>()) &&
			
			// No black flag must be raised
			!MyPlayer.myShip.HasBuff<BuffBlackFlag>();

		if (allowed)
		{
			if (!mButtonVisible)
			{
				mButtonVisible = true;
				UpdateContestedButton();
				// The collider is switched together with the visibility, so a fading button can't
				// be clicked.
				contestButton.collider.enabled = true;
				contestButton.SetState(UIButtonColor.State.Normal, true);
				contestButton.gameObject.SetActive(true);
				contestTween.onFinished.Clear();
				contestTween.PlayForward();
			}
		}
		else if (mButtonVisible)
		{
			mButtonVisible = false;
			contestButton.collider.enabled = false;
			contestButton.SetState(UIButtonColor.State.Disabled, false);
			contestTween.PlayReverse();
			contestTween.SetOnFinished(delegate ()
			{
				contestButton.gameObject.SetActive(false);
			});

		}

		// The label is kept for 3 seconds after hovering the button or while 0 to 15 seconds of
		// contest remain.
		if (buttonReady || (GameWorld.region != null && time > 0f && time < 15f)) mTimerShow = 3f;
		else mTimerShow -= Time.deltaTime;

		isCombat = (mTimerShow > 0f);

		float targetAlpha = label.alpha;

		// The label fades in over 0.25 seconds and out over 2 seconds.
		if (isCombat) targetAlpha += Time.deltaTime * 4f;
		else targetAlpha -= Time.deltaTime * 0.5f;

		targetAlpha = Mathf.Clamp01(targetAlpha);

		if (targetAlpha != label.alpha)
		{
			// The once-per-second refresh starts on leaving full transparency and stops on
			// reaching it, so it only runs while the label is visible.
			if (label.alpha == 0f && targetAlpha > 0f) InvokeRepeating("UpdateLabel", 0.001f, 1f);
			else if (targetAlpha == 0f)
			{
				targetAlpha = 0f;
				CancelInvoke("UpdateLabel");
			}
			label.alpha = targetAlpha;
		}
	}

	bool canEstablishEmbassy
	{
		get
		{
			if (GameWorld.region == null) return false;
			if (GameConfig.alwaysAtWar) return false;
			if (GameZone.challengeLevel == 0) return false;

			// An embassy needs all of these. The player is docked at a neutral town and not in
			// combat, and owns no town here. The town's faction has more than two towns, dominates
			// the region and isn't invite-only.
			return
				MyPlayer.myShip != null &&
				MyPlayer.dockedTown != null &&
				!MyPlayer.myShip.isInCombat &&
				MyPlayer.GetReaction(MyPlayer.dockedTown) == GameConfig.Reaction.Neutral &&
				GameTown.Count(MyPlayer.activeFaction) == 0 &&
				GameTown.Count(MyPlayer.dockedTown.factionID) > 2 &&
				MyPlayer.dockedTown.factionID == GameWorld.region.dominantFaction &&
				!GameConfig.GetFaction(MyPlayer.dockedTown.factionID).GetChild<bool>("inviteOnly");
		}
	}

	/// <summary>
	/// Update the contest button.
	/// </summary>

	void UpdateContestedButton ()
	{
		if (canEstablishEmbassy) contestLabel.text = Localization.Get("Establish an Embassy");
		else contestLabel.text = Localization.Get("Contest the Area");
	}

	/// <summary>
	/// Update our understanding of which other factions are present.
	/// </summary>

	static void OtherFactionsPresent (out bool pirates, out bool others)
	{
		pirates = false;
		others = false;

		int faction = MyPlayer.activeFaction;

		for (int i = 0; i < GameTown.list.size; ++i)
		{
			int f = GameTown.list[i].factionID;
			if (f == faction) continue;
			// Faction 0 counts as pirates, and towns of the player's own faction are skipped.
			if (f == 0) pirates = true;
			else others = true;
		}
	}

	/// <summary>
	/// Update the label with the current time.
	/// </summary>

	void UpdateLabel ()
	{
		float time = (GameWorld.region != null) ? GameZone.contestedTime : 0f;
		UpdateContestedButton();

		if (GameWorld.region == null)
		{
			label.enabled = false;
		}
		else if (time == 0f)
		{
			string s = Localization.Get("Controlled by");
			label.text = string.Format(s, Localization.Get("Fac" + GameWorld.region.dominantFaction));
			label.enabled = true;
		}
		else if (time < 0f)
		{
			string s = Localization.Get("Locked zone");
			time = -time;
			int minutes = Mathf.FloorToInt(time / 60f);
			int seconds = Mathf.FloorToInt(time - minutes * 60);
			string sectxt = (seconds < 10) ? "0" + seconds : seconds.ToString();
			string timeLeft = minutes + ":" + sectxt;
			label.text = string.Format(s, Localization.Get("Fac" + GameWorld.region.dominantFaction), timeLeft);
			label.enabled = true;
		}
		else
		{
			int minutes = Mathf.FloorToInt(time / 60f);
			int seconds = Mathf.FloorToInt(time - minutes * 60);
			string sectxt = (seconds < 10) ? "0" + seconds : seconds.ToString();
			string timeLeft = minutes + ":" + sectxt;
			label.text = string.Format(Localization.Get("Contested zone"), timeLeft);
			label.enabled = true;
		}
	}

	/// <summary>
	/// Update the bars showing how much of the zone is owned by which faction.
	/// </summary>

	void UpdateBars ()
	{
		int townCount = GameTown.list.size;

		if (townCount == 0)
		{
			for (int i = 0, imax = sprites.Length; i < imax; ++i) sprites[i].enabled = false;
		}
		else
		{
			float barLength = indicator.width;
			float pos = 0;

			for (int i = 0, imax = sprites.Length; i < imax; ++i)
			{
				UISprite sp = sprites[i];
				int factionTownCount = GameTown.Count(i);

				if (factionTownCount == 0)
				{
					sp.enabled = false;
				}
				else
				{
					Transform t = sp.cachedTransform;
					Vector3 lp = t.localPosition;
					lp.x = pos;
					t.localPosition = lp;
					// Width is the faction's share of all towns. On a 200-wide indicator, 3 of 8
					// towns gives 75. Rounding can leave the total a pixel off.
					sp.width = Mathf.RoundToInt((barLength * factionTownCount) / townCount);
					sp.enabled = true;
					pos += sp.width;
				}
			}
		}
	}

	/// <summary>
	/// Callback triggered when the player clicks the button.
	/// </summary>

	void ChallengeZone ()
	{
		if (canEstablishEmbassy)
		{
			UIDialogWindow.Show(Localization.Get("Establish an Embassy"),
				Localization.Get("Embassy Info"), delegate ()
				{
					// The conditions are checked again because they may change while the dialog is
					// open.
					if (canEstablishEmbassy)
					{
                        MyPlayer.dockedTown.EstablishEmbassy(MyPlayer.activeFaction);
					}
				}, null);
		}
		else if (!GameZone.piratesDefeated)
		{
			UIStatusBar.ShowLocalized("Pirates about");
		}
		else
		{
			UIDialogWindow.Show(Localization.Get("Contest the Area"),
				Localization.Get("Contest Info"), delegate ()
				{
					// An assigned issueChallenge replaces the default contest start.
					if (issueChallenge != null) issueChallenge();
					else GameZone.BeginContest();
				}, null);
		}
	}
}
