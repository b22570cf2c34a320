/*
 * Fills one row of the post-match summary from the player's summary counters. The caller must
 * assign player before calling UpdateStats.
 */
using UnityEngine;

/// <summary>
/// This class controls a single entry in the post-match summary screen.
/// </summary>

public class UISummaryRow : MonoBehaviour
{
	[System.NonSerialized] public GamePlayer player;
	/// <summary>
	/// Holds damage plus repair as of the last UpdateStats call. It is not clamped, so a negative
	/// counter lowers it.
	/// </summary>
	[System.NonSerialized] public int sum;

	public UILabel lblName;
	public UILabel lblDamage;
	public UILabel lblRepair;
	public UILabel lblCapture;
	public UILabel lblDefend;
	public UILabel lblKills;
	public UILabel lblDeaths;
	public UILabel lblRep;

	/// <summary>
	/// Update the stats for the specified player.
	/// </summary>

	public void UpdateStats ()
	{
		sum = player.summaryDamage + player.summaryRepair;
		lblName.text = player.name;
		// Blends 65% of the way from black to the faction colour, which gives a darker shade. The
		// faction comes from the ship when one exists, otherwise from the player.
		lblName.color = Color.Lerp(Color.black, GameConfig.GetFactionColor(player.ship != null ? player.ship.factionID : player.factionID), 0.65f);
		// Negative counters show as zero. Damage and repair use "N0" grouping, while the others
		// print plainly; rep is neither clamped nor grouped.
		lblDamage.text = Mathf.Max(0, player.summaryDamage).ToString("N0");
		lblRepair.text = Mathf.Max(0, player.summaryRepair).ToString("N0");
		lblCapture.text = Mathf.Max(0, player.summaryCapture).ToString();
		lblDefend.text = Mathf.Max(0, player.summaryDefend).ToString();
		lblKills.text = Mathf.Max(0, player.summaryKills).ToString();
		lblDeaths.text = Mathf.Max(0, player.summaryDeaths).ToString();
		lblRep.text = player.summaryRep.ToString();
	}
}
