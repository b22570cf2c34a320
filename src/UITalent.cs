/*
 * Manages one talent entry in a talent window. Load reads the talent's prerequisite, its tier
 * minimum and its maximum rank from the game config, along with the player's current points.
 * Clicks then add or remove points, subject to the rules in canAdd and canRemove. UpdateInfo
 * colours the entry, and Save commits the points to the player. The entry relies on the shared
 * static state in UITalentWindow (list, available, spent, changed and Refresh), so the window's
 * list must be filled before Load runs.
 */
using TNet;
using UnityEngine;

/// <summary>
/// This class handles a single talent entry.
/// </summary>

public class UITalent : MonoBehaviour
{
	public Color canAddColor = Color.white;
	public Color canRemoveColor = Color.white;
	public Color unavailableColor = Color.white;
	public Color defaultColor = Color.white;

	public UISprite icon;
	public UILabel number;
	public UIWidget border;
	public UIWidget background;
	public UIWidget activeIndicator;

	string mName;
	DataNode mTalent;
	int mPoints;
	/// <summary>
	/// Points saved at the last Load or Save. Points at or below this value can't be removed.
	/// </summary>
	int mBase;
	UITalent mRequires;
	/// <summary>
	/// Total points that must already be spent before this talent can take points. It also acts as
	/// the tier threshold in MeetsPrereqs.
	/// </summary>
	int mMin;
	int mMax;
	Color mBorderColor = Color.white;
	Color mContentColor = Color.white;

	/// <summary>
	/// Total talent points spent on this talent.
	/// </summary>

	public int points { get { return mPoints; } }

	/// <summary>
	/// Is the talent maxed out?
	/// </summary>

	bool isMaxedOut { get { return (mTalent == null || points >= mMax); } }

	/// <summary>
	/// Is this a passive talent?
	/// </summary>

	bool isPassive { get { return (mTalent == null || !mTalent.GetChild<bool>("active")); } }

	/// <summary>
	/// Can more points be added to this talent?
	/// </summary>

	bool canAdd
	{
		get
		{
			if (mTalent == null) return false;
			if (UITalentWindow.available < 1) return false;
			if (UITalentWindow.spent < mMin) return false;
			// A prerequisite must be fully maxed out, not just started, before this talent accepts
			// points.
			return (points < mMax) && (mRequires == null || mRequires.isMaxedOut);
		}
	}

	/// <summary>
	/// Can points be removed from this talent without violating the game rules?
	/// </summary>

	bool canRemove
	{
		get
		{
			if (mTalent == null) return false;
			if (mPoints < 1) return false;
			// Points above the maximum can always be removed, with no base or tier check.
			if (mPoints > mMax) return true;
			if (mPoints <= mBase) return false;
			if (UITalentWindow.list == null) return false;

			// Removes one point for a trial run, checks every talent against the reduced totals,
			// and restores the point on each return path. For example, if min-0 talents hold 5
			// points and a min-5 talent holds 1, removing a min-0 point leaves 4, which is below
			// 5. The min-5 talent then becomes invalid, so the removal is refused.
			--mPoints;

			for (int i = 0, imax = UITalentWindow.list.Length; i < imax; ++i)
			{
				UITalent ta = UITalentWindow.list[i];

				if (!ta.isValid)
				{
					++mPoints;
					return false;
				}
			}

			++mPoints;
			return true;
		}
	}

	/// <summary>
	/// Whether the talent meets the game rules setup.
	/// </summary>

	bool isValid { get { return (mPoints == 0 || mMin == 0 || MeetsPrereqs(mMin)); } }

	/// <summary>
	/// Whether we met the min-tier prereqs.
	/// </summary>

	static bool MeetsPrereqs (int min)
	{
		int points = 0;

		if (UITalentWindow.list != null)
		{
			for (int i = 0, imax = UITalentWindow.list.Length; i < imax; ++i)
			{
				UITalent ta = UITalentWindow.list[i];

				// Only talents of a strictly lower tier count toward the threshold.
				if (ta.mMin < min)
				{
					points += ta.mPoints;
				}
			}
		}

		return points >= min;
	}

	public void Load ()
	{
		mName = gameObject.name;
		mTalent = GameConfig.GetTalent(mName);

		if (mTalent == null)
		{
			Debug.LogWarning("Talent missing: " + mName, this);
			enabled = false;
		}
		else
		{
			// Find the talent's dependency, if any
			mRequires	= FindPrerequisite(mTalent.GetChild<string>("requires"));
			mMin		= mTalent.GetChild<int>("min");
			// The maximum rank is the talent node's own value.
			mMax		= mTalent.Get<int>();

			// Get the existing number of points allocated to this talent
			mPoints		= MyPlayer.GetTalentPoints(mName);

			// Our "base" value
			mBase		= mPoints;
		}
	}

	/// <summary>
	/// Find the specified prerequisite talent.
	/// </summary>

	UITalent FindPrerequisite (string talentName)
	{
		if (!string.IsNullOrEmpty(talentName))
		{
			for (int i = 0, imax = UITalentWindow.list.Length; i < imax; ++i)
			{
				UITalent ta = UITalentWindow.list[i];
				if (ta == this) continue;
				// Matches on GameObject names, because Load also takes the talent name from the
				// GameObject.
				if (ta.name == talentName) return ta;
			}
		}
		return null;
	}

	public void Save ()
	{
		// The saved count becomes the new floor for canRemove.
		mBase = mPoints;
		MyPlayer.SetTalentPoints(mName, mPoints);
		MyPlayer.syncNeeded = true;
		MyPlayer.saveNeeded = true;
	}

	public void UpdateInfo (bool immediate)
	{
		if (mTalent == null) return;

		number.text = mPoints + "/" + mMax;
		activeIndicator.alpha = (isPassive) ? 0f : 1f;

		Color content, border;
		bool add = canAdd;

		// A talent with no points that can't take any is greyed out.
		if (mPoints == 0 && !add)
		{
			border = Color.gray;
			content = unavailableColor;
		}
		else
		{
			// Available colors
			border = Color.white;

			// The remove colour takes priority over the add colour.
			if (canRemove) content = canRemoveColor;
			else content = add ? canAddColor : defaultColor;
		}

		SetColor(content, border, immediate);
	}

	void SetColor (Color content, Color border, bool immediate)
	{
		// Colours are compared against the last applied values, so repeat calls don't restart the
		// tweens.
		if (mBorderColor != border)
		{
			mBorderColor = border;

			if (immediate)
			{
				this.border.color = border;
				background.color = border;
			}
			else
			{
				TweenColor.Begin(this.border.gameObject, 0.2f, border);
				TweenColor.Begin(background.gameObject, 0.2f, border);
			}
		}

		if (mContentColor != content)
		{
			mContentColor = content;

			if (immediate)
			{
				icon.color = content;
			}
			else
			{
				TweenColor.Begin(icon.gameObject, 0.2f, content);
			}
		}
	}

	void OnClick ()
	{
		// In NGUI, touch ID -2 is the right mouse button, which removes a point; any other click
		// adds one.
		if (UICamera.currentTouchID != -2)
		{
			if (canAdd)
			{
				++mPoints;
				UITalentWindow.changed = true;
				NGUITools.PlaySound(GameAudio.instance.talentClick);
				UITalentWindow.Refresh(false);
			}
			else
			{
				NGUITools.PlaySound(GameAudio.instance.error);
			}
		}
		else if (canRemove)
		{
			--mPoints;
			UITalentWindow.changed = true;
			NGUITools.PlaySound(GameAudio.instance.talentClick);
			UITalentWindow.Refresh(false);
		}
		else
		{
			NGUITools.PlaySound(GameAudio.instance.error);
		}
	}

	void OnTooltip (bool show)
	{
		if (show)
		{
			DataNode talent = GameConfig.GetTalent(mName);
			if (talent == null) return;

			string info = Replace(Localization.Get(mName + " Talent Info"));
			string scr = talent.GetChild<string>("script");
			if (!string.IsNullOrEmpty(scr)) info = Localization.Get(scr + " Info") + "\n\n" + info;
			UIGameTooltip.Show(icon.spriteName, Color.white, Localization.Get(mName + " Talent"), Localization.Get(isPassive ? "Passive Talent" : "Active Talent"), info, null, false);
		}
		else UIGameTooltip.Hide();
	}

	string Replace (string info)
	{
		// Fills %STR%, %DUR% and %STR2% (twice the strength) with rounded config values.
		if (mPoints > 0)
		{
			string v1 = Mathf.RoundToInt(GameConfig.GetTalentStrength(mName, mPoints)).ToString();
			string v2 = Mathf.RoundToInt(GameConfig.GetTalentStrength(mName, mPoints) * 2f).ToString();
			string d1 = Mathf.RoundToInt(GameConfig.GetTalentDuration(mName, mPoints)).ToString();

			// At maximum rank, only the current rank is described.
			if (isMaxedOut) return info.Replace("%STR%", v1).Replace("%DUR%", d1).Replace("%STR2%", v2);

			string v3 = Mathf.RoundToInt(GameConfig.GetTalentStrength(mName, mPoints + 1)).ToString();
			string v4 = Mathf.RoundToInt(GameConfig.GetTalentStrength(mName, mPoints + 1) * 2f).ToString();
			string d2 = Mathf.RoundToInt(GameConfig.GetTalentDuration(mName, mPoints + 1)).ToString();
			string info1 = info.Replace("%STR%", v1).Replace("%DUR%", d1).Replace("%STR2%", v2);
			string info2 = info.Replace("%STR%", v3).Replace("%DUR%", d2).Replace("%STR2%", v4);

			return Localization.Format("Current rank", info1) + "\n\n" + Localization.Format("Next rank", info2);
		}
		else
		{
			// With no points, the text describes rank 1.
			string v1 = Mathf.RoundToInt(GameConfig.GetTalentStrength(mName, mPoints + 1)).ToString();
			string v2 = Mathf.RoundToInt(GameConfig.GetTalentStrength(mName, mPoints + 1) * 2f).ToString();
			string d1 = Mathf.RoundToInt(GameConfig.GetTalentDuration(mName, mPoints + 1)).ToString();
			return info.Replace("%STR%", v1).Replace("%DUR%", d1).Replace("%STR2%", v2);
		}
	}
}
