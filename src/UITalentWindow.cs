/*
 * Runs the talent panel by loading every child UITalent when enabled and keeping a static count of
 * unspent points. It also offers a paid respec while docked. The static list and instance exist
 * only while the window is enabled, and OnDisable saves pending changes before clearing them.
 * Refresh recomputes available as talent points minus spent and then updates each talent.
 */
using TNet;
using UnityEngine;

/// <summary>
/// Talent window that contains talents to purchase.
/// </summary>

public class UITalentWindow : MonoBehaviour
{
	public UILabel label;
	public UIButton respecButton;
	public UILabel respecLabel;

	public static UITalent[] list;
	public static int available;
	/// <summary>
	/// OnSave writes the talents only while this is true, and it resets the flag first.
	/// </summary>
	public static bool changed = false;

	static UITalentWindow mInst = null;

	bool mStarted = false;

	/// <summary>
	/// Total known amount of spent talent points.
	/// </summary>

	static public int spent
	{
		get
		{
			int sp = 0;

			if (list != null)
			{
				for (int i = 0, imax = list.Length; i < imax; ++i)
					sp += list[i].points;
			}
			return sp;
		}
	}

	/// <summary>
	/// How much it will cost to respec. The more advanced the player is, the more it will cost.
	/// </summary>

	static int respecCost
	{
		get
		{
			// The cost counts saved points in player data, not the window's list, so unsaved
			// changes don't change it.
			DataNode d = TNManager.playerDataNode.GetChild("Talents");

			if (d == null) return 0;

			int points = 0;

			for (int i = 0; i < d.children.size; ++i)
			{
				DataNode node = d.children[i];
				points += node.Get<int>();
			}

			// With no Talents node the cost is 0 and the button is hidden. For example, 5 points
			// cost 1, 25 points cost 2500 and 50 points cost 12500.
			if (points < 10) return 1;
			if (points < 30) return points * 100;
			if (points < 70) return points * 250;
			return points * 500;
		}
	}

	void OnEnable ()
	{
		mInst = this;

		list = GetComponentsInChildren<UITalent>();

		for (int i = 0, imax = list.Length; i < imax; ++i)
			list[i].Load();

		// On the first enable Start has not run yet, so Start does that refresh instead.
		if (mStarted)
			Refresh(true);

		int cost = respecCost;

		if (cost > 0)
		{
			respecLabel.text = Localization.Format("Respec", cost);

			EventDelegate.Set(respecButton.onClick,
				delegate()
				{
					if (!MyPlayer.isDocked)
					{
						NGUITools.PlaySound(GameAudio.instance.error);
						UIStatusBar.ShowLocalized("Must be docked", 2f);
					}
					else if (MyPlayer.Buy(cost))
					{
						NGUITools.PlaySound(GameAudio.instance.buy);
						// Dropping the saved Talents node and reloading each talent shows zero
						// spent before Refresh runs.
						TNManager.playerDataNode.RemoveChild("Talents");
						MyPlayer.syncNeeded = true;
						MyPlayer.Sync();

						for (int i = 0, imax = list.Length; i < imax; ++i)
							list[i].Load();

						Refresh(true);
						respecButton.gameObject.SetActive(false);
					}
				});

			respecButton.gameObject.SetActive(true);
		}
		else respecButton.gameObject.SetActive(false);
	}

	void Start () { mStarted = true; Refresh(true); }

	void OnDisable ()
	{
		// Passes false because the window is closing, so no refresh is needed.
		OnSave(false);

		mInst = null;
		list = null;
		available = 0;
	}

	void OnSave (bool refresh)
	{
		if (changed)
		{
			changed = false;
			for (int i = 0, imax = list.Length; i < imax; ++i) list[i].Save();
			MyPlayer.Sync();
			MyPlayer.Save(false);
			if (refresh) Refresh(false);
		}
	}

	static public void Refresh (bool immediate)
	{
		if (mInst == null || list == null) return;

		int pts = MyPlayer.talentPoints;
		available = pts - spent;

		if (mInst.label != null)
		{
			int total;
			int dummy0, dummy1;
			GameConfig.GetPointsFromXP(MyPlayer.experience, out total, out dummy0, out dummy1);

			// Shows available points against the XP-based total; the other two outputs are
			// ignored.
			mInst.label.text = "(TP) " + available + "/" + total;
		}
		for (int i = 0, imax = list.Length; i < imax; ++i) list[i].UpdateInfo(immediate);
	}
}
