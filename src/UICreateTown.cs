/*
 * Shows a dialog for founding a town at the town spot nearest a given position. The dialog lists
 * the resources surveyed there and the spot's maximum size. Show(pos, onBuild) stores the spot,
 * the position and the callback, then fills the window. Create is wired to both the button and the
 * name field's submit. It looks up the nearest spot again and founds the town only if that spot is
 * unchanged and the player's ship is still close. Update closes the window if the ship disappears
 * or leaves that same range.
 */
using UnityEngine;
using TNet;

/// <summary>
/// Town creation dialog that shows the surveyed resources of the chosen spot.
/// </summary>

public class UICreateTown : MonoBehaviour
{
	public delegate void OnBuildCallback ();

	public UIPanel panel;
	public UIInput townName;
	public UILabel surveyReport;
	public UIButton createButton;

	Vector3 mPos;
	OnBuildCallback mOnBuild;
	ProceduralTowns.TownSpot mSpot;

	/// <summary>
	/// Returns false and opens nothing when no spot is found near pos, so the caller can tell
	/// whether the dialog appeared.
	/// </summary>
	public bool Show (Vector3 pos, OnBuildCallback onBuild)
	{
		mSpot = ProceduralTowns.instance.FindClosest(pos);
		if (mSpot == null) return false;

		mPos = pos;
		mOnBuild = onBuild;
		Show();
		return true;
	}

	void Show ()
	{
		townName.value = GameConfig.GenerateTownName(null);
		var sb = new System.Text.StringBuilder();
		var surveyed = GameZone.SurveyResources(mPos.x, mPos.z);

		if (surveyed != null)
		{
			for (int i = 0, imax = surveyed.Length; i < imax; ++i)
			{
				string cur = surveyed[i];

				if (!string.IsNullOrEmpty(cur))
				{
					sb.Append(Localization.Format("Survey Resource", Localization.Get(cur)));
					sb.Append("\n");
				}
			}
		}

		// The builder stays empty when the survey is null or holds only empty names. Both branches
		// leave one blank line before the size line, because each resource line already ends in a
		// newline.
		if (sb.Length == 0)
		{
			sb.Append(Localization.Get("No resources found"));
			sb.Append("\n\n");
		}
		else sb.Append("\n");

		sb.Append(Localization.Format("Maximum Size", mSpot.spots.size));
		surveyReport.text = sb.ToString();

		// Both bindings go through EventDelegate.Set, which replaces earlier handlers, so showing
		// the dialog again does not stack Create calls.
		EventDelegate.Set(createButton.onClick, Create);
		EventDelegate.Set(townName.onSubmit, Create);
		UIWindow.Show(panel);
	}

	void Create ()
	{
		UIWindow.Close();
		var town = ProceduralTowns.instance.FindClosest(mPos);

		// The reference check rejects founding if the nearest spot differs from the one shown. The
		// flat distance value must stay under 81, the same limit Update uses.
		if (town == mSpot && MyPlayer.myShip != null && GameTools.GetFlatSqrDistance(town.pos, MyPlayer.myShip.position) < 81f)
		{
			var name = townName.value;

			// Is this a potentially naughty word?
			if (!string.IsNullOrEmpty(name))
			{
				if (name.IndexOf("fuck", System.StringComparison.OrdinalIgnoreCase) != -1) name = null;
				else if (name.IndexOf("bitch", System.StringComparison.OrdinalIgnoreCase) != -1) name = null;
				else if (name.IndexOf("nigger", System.StringComparison.OrdinalIgnoreCase) != -1) name = null;
				else if (name.IndexOf("cunt", System.StringComparison.OrdinalIgnoreCase) != -1) name = null;
				else if (name.IndexOf("shit", System.StringComparison.OrdinalIgnoreCase) != -1) name = null;
			}

			// Covers both an empty field and a name cleared by the filter above.
			if (string.IsNullOrEmpty(name)) name = GameConfig.GenerateTownName(null);

			ProceduralTowns.instance.Create(town, MyPlayer.activeFaction, name);
			GameTools.PlaySound(GameAudio.instance.build, 1f, 1f, town.pos, false, 128);
			MyPlayer.CompleteQuest<QuestColonists>(true);
		}
		else
		{
			MyPlayer.ShowLocalized("Invalid location", Color.yellow, 2f);
			NGUITools.PlaySound(GameAudio.instance.error);
		}
		// Runs whether or not a town was created.
		if (mOnBuild != null) mOnBuild();
	}

	void Update ()
	{
		// Range checks apply only while this panel is the current window.
		if (UIWindow.current != panel) return;

		// Close the window if the ship gets destroyed
		if (MyPlayer.myShip == null)
		{
			UIWindow.Close();
		}
		else if (GameTools.GetFlatSqrDistance(MyPlayer.myShip.position, mPos) > 81f)
		{
			MyPlayer.ShowLocalized("Too far", Color.yellow, 2f);
			UIWindow.Close();
		}
	}
}
