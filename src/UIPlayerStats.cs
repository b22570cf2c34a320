/*
 * Builds the ship's stat table as four newline-separated label columns: name, total, base and
 * bonus. Refresh writes each shown row's stat name into mStats in the same order, so a hover row
 * index maps back to its stat. WatchMovement reads that mapping each frame while the name column
 * is hovered, and shows a per-stat tooltip. Refresh runs on enable, on stat changes and when the
 * percent toggle changes.
 */
using UnityEngine;
using System.Collections;
using System.Text;
using TNet;

/// <summary>
/// Player stat table explaining base value, bonus, and a total.
/// </summary>

public class UIPlayerStats : MonoBehaviour
{
	static public UIPlayerStats instance;

	public UILabel statName;
	public UILabel fullStat;
	public UILabel baseStat;
	public UILabel bonusStat;
	public GameObject lineBreak;
	public UIToggle percentToggle;

	/// <summary>
	/// Divider objects between rows, kept at one fewer than the number of rows.
	/// </summary>
	List<GameObject> mLines = new List<GameObject>();
	List<string> mStats = new List<string>();
	/// <summary>
	/// Last hovered row; -1 forces the next hover to rebuild the tooltip.
	/// </summary>
	int mLastIndex = -1;

	/// <summary>
	/// Subscribed in Awake and removed in OnDestroy, so stat changes also refresh the table while
	/// it is disabled.
	/// </summary>
	void Awake () { MyPlayer.onStatsChanged += Refresh; }

	void Start ()
	{
		UIEventListener.Get(statName.gameObject).onTooltip = OnStatTooltip;
		if (percentToggle != null) EventDelegate.Add(percentToggle.onChange, Refresh);
	}

	void OnDestroy () { MyPlayer.onStatsChanged -= Refresh; }

	void OnEnable ()
	{
		instance = this;
		Refresh();
	}

	void OnDisable () { instance = null; }

	void OnStatTooltip (GameObject go, bool show)
	{
		if (show) StartCoroutine("WatchMovement");
		else
		{
			StopCoroutine("WatchMovement");
			UIGameTooltip.Hide();
			// Resetting lets the same row show its tooltip again on the next hover.
			mLastIndex = -1;
		}
	}

	/// <summary>
	/// Gives current as a rounded percent of the base stat value, colored by whether it is below
	/// base. With current 15 and base 10, the detailed form is "15 / 10 ([c][225500]150%[/c][-])",
	/// and the short form is "[c][225500]150 [/c][-][88]%[ff]".
	/// </summary>
	static string FormatStat (int current, bool detailed = true)
	{
		int baseStat = Mathf.RoundToInt(GameTools.baseStatValue);
		StringBuilder sb = new StringBuilder();

		if (detailed)
		{
			sb.Append(current);
			sb.Append(" / ");
			sb.Append(baseStat);
			sb.Append(" (");
		}

		sb.Append((current < baseStat) ? "[c][552200]" : "[c][225500]");
		sb.Append(Mathf.RoundToInt((float)current / baseStat * 100f));

		if (detailed)
		{
			sb.Append("%[/c][-])");
		}
		else
		{
			sb.Append(" [/c][-][88]%[ff]");
		}
		return sb.ToString();
	}

	IEnumerator WatchMovement ()
	{
		while (UICamera.hoveredObject == statName.gameObject)
		{
			Vector3 lp = statName.cachedTransform.InverseTransformPoint(UICamera.lastWorldPosition);
			// Row height is fontSize plus spacingY, and rows grow downward from the label origin.
			// With fontSize 20, spacingY 4 and a local y of -50, floor(50 / 24) gives row 2.
			int index = Mathf.FloorToInt(-lp.y / (statName.fontSize + statName.spacingY));

			// The tooltip is rebuilt only when the hovered row changes, not every frame.
			if (mLastIndex != index)
			{
				mLastIndex = index;

				// Points above the first row or below the last one hide the tooltip.
				if (index > -1 && index < mStats.size)
				{
					string s = mStats[index];
					string stat = Localization.Get(s);
					string statInfo = Localization.Get(s + " Info");
					string cap = null;
					GameShip ship = MyPlayer.ship;

					if (ship != null)
					{
						int st = ship.GetStat(s);
						cap = FormatStat(st);

						if (s == GameTools.statArmor)
						{
							statInfo += "\n\n" + Localization.Format("Defense detail", 100f * GameTools.GetDamageReduction(st));
						}
						else if (s == GameTools.statCrit)
						{
							statInfo += "\n\n" + Localization.Format("Crit detail", 100f * ship.critChance);
						}
						else if (s == GameTools.statRange)
						{
							statInfo += "\n\n" + Localization.Format("Range detail", 100f * GameTools.GetRangeMultiplier(st));
						}
						else if (s == GameTools.statDiplomacy)
						{
							statInfo += "\n\n" + Localization.Format("Diplomacy detail", 100f * (1f - GameTools.GetPriceReduction(st)));
							statInfo += "\n(+) " + Mathf.RoundToInt(SkillWater.GetHealing(ship.maxSupport)) + " (" + Mathf.RoundToInt(ship.scaleSupport * 100f) + "%)";
						}
						else if (s == GameTools.statMobility)
						{
							statInfo += "\n\n" + Localization.Format("Mobility detail", ship.mobility * 180f) + " (" + Mathf.RoundToInt(ship.scaleMobility * 100f) + "%)";
						}
						else if (s == GameTools.statSpeed)
						{
							statInfo += "\n\n" + Localization.Format("Speed detail", ship.maximumSpeed) + " (" + Mathf.RoundToInt(ship.scaleSpeed * 100f) + "%)";
						}
						else if (s == GameTools.statAccuracy)
						{
							statInfo += "\n\n" + Localization.Format("Accuracy detail", GameTools.GetDeviationAngle(st));
						}
						else if (s == GameTools.statHull)
						{
							statInfo += "\n\n(H) " + Mathf.RoundToInt(ship.maxHealth) + " (" + Mathf.RoundToInt(ship.scaleDefense * 100f) + "%)";
						}
						else if (s == GameTools.statSails)
						{
							statInfo += "\n\n(H) " + Mathf.RoundToInt(ship.maxSailHealth) + " (" + Mathf.RoundToInt(ship.scaleDefense * 100f) + "%)";
						}
						else if (s == GameTools.statDamage)
						{
							statInfo += "\n\n(D) " + Mathf.RoundToInt(SkillMortar.GetDamage(ship.maxDamage)) + " (" + Mathf.RoundToInt(ship.scaleOffense * 100f) + "%)";
						}
					}
					UIGameTooltip.Show("Item - Scroll", Color.white, stat, cap, statInfo);
				}
				else UIGameTooltip.Hide();
			}
			// Runs once per frame and ends when the pointer leaves the name column.
			yield return null;
		}
	}

	/// <summary>
	/// Refresh the stat table.
	/// </summary>

	public void Refresh ()
	{
		GameShip ship = MyPlayer.ship;
		if (ship == null) return;

		StringBuilder ss0 = new StringBuilder();
		StringBuilder ss1 = new StringBuilder();
		StringBuilder ss2 = new StringBuilder();
		StringBuilder ss3 = new StringBuilder();

		TNet.List<NamedInt> list = new TNet.List<NamedInt>();
		list.Add(new NamedInt(GameTools.statHull, 0));
		list.Add(new NamedInt(GameTools.statSails, 0));
		list.Add(new NamedInt(GameTools.statDamage, 0)); 
		list.Add(new NamedInt(GameTools.statDiplomacy, 0));
		list.Add(new NamedInt(GameTools.statSpeed, 0));
		list.Add(new NamedInt(GameTools.statMobility, 0));
		list.Add(new NamedInt(GameTools.statAccuracy, 0));
		// Crit is the only stat given extra here: one point per kill, capped at 10, added to its
		// shown total.
		list.Add(new NamedInt(GameTools.statCrit, Mathf.Min(10, ship.killCount)));
		list.Add(new NamedInt(GameTools.statPiercing, 0));
		list.Add(new NamedInt(GameTools.statArmor, 0));
		list.Add(new NamedInt(GameTools.statRange, 0));

		int lines = 0;
		mStats.Clear();

		for (int i = 0, imax = list.size; i < imax; ++i)
		{
			NamedInt ni = list[i];
			int full = ship.GetStat(ni.name) + ni.value;
			// Stats with a zero total get no row. mStats is filled only past this check, so its
			// indices match the visible lines.
			if (full == 0) continue;

			int final = GameTools.GetStat(ship.baseStats, ni.name);
			mStats.Add(ni.name);

			if (ss0.Length != 0)
			{
				ss0.Append('\n');
				ss1.Append('\n');
				ss2.Append('\n');
				ss3.Append('\n');
			}
			++lines;

			ss0.Append(Localization.Get(ni.name));
			ss2.Append(final);

			if (percentToggle != null && percentToggle.value)
			{
				ss1.Append(FormatStat(full, false));
			}
			else
			{
				ss1.Append(full);
			}

			// The bonus column shows total minus base. A total of 12 with a base of 10 shows "+2"
			// in green markup; a negative difference gets red markup, and no difference shows "0".
			int dif = full - final;

			if (dif > 0)
			{
				ss3.Append("[c][237420]+");
				ss3.Append(dif);
				ss3.Append("[-][/c]");
			}
			else if (dif < 0)
			{
				ss3.Append("[c][990000]");
				ss3.Append(dif);
				ss3.Append("[-][/c]");
			}
			else ss3.Append("0");
		}

		statName.text = ss0.ToString();
		fullStat.text = ss1.ToString();
		baseStat.text = ss2.ToString();
		bonusStat.text = ss3.ToString();

		if (lineBreak != null)
		{
			// With three rows there are two dividers; no rows gives -1, which the removal loop
			// treats like zero.
			int lineBreaks = lines - 1;

			if (mLines.size != lineBreaks)
			{
				// If we don't have enough line breaks, add however many are missing
				for (int i = mLines.size; i < lineBreaks; ++i)
				{
					GameObject line = NGUITools.AddChild(statName.gameObject, lineBreak);
					mLines.Add(line);
					line.SetActive(true);
					// Each new divider is placed by its index times the row height.
					line.transform.localPosition = new Vector3(-2f, -i * (statName.fontSize + statName.spacingY), 0f);
				}

				// If we have more line breaks than we need, remove as many as are extraneous
				while (mLines.size > lineBreaks)
				{
					// Removes the extras from the end, since index lineBreaks is always the first
					// surplus entry.
					NGUITools.Destroy(mLines[lineBreaks]);
					mLines.RemoveAt(lineBreaks);
				}
			}
		}
	}
}
