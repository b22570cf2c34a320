/*
 * Fills a slider and a label with experience progress, refreshing on enable and on stat changes.
 */
using UnityEngine;

/// <summary>
/// Player's experience text.
/// </summary>

[RequireComponent(typeof(UILabel))]
public class UIPlayerXP : MonoBehaviour
{
	public UISlider slider;

	void Awake () { MyPlayer.onStatsChanged += Refresh; }

	void OnDestroy () { MyPlayer.onStatsChanged -= Refresh; }

	void OnEnable () { Refresh(); }

	public void Refresh ()
	{
		int xp = MyPlayer.experience;
		int L, c, n;
		GameConfig.GetPointsFromXP(xp, out L, out c, out n);
		// With c 100, n 200 and xp 150, the slider shows 0.5 and the label ends with n.
		slider.value = (float)(xp - c) / (n - c);
		GetComponent<UILabel>().text = "(XP) " + xp.ToString("N0") + " / " + n.ToString("N0");
	}
}
