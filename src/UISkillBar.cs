using UnityEngine;
using System;
using TNet;

/// <summary>
/// Skill bar showing the icons of the player ship's skills.
/// </summary>

[RequireComponent(typeof(UIRect))]
public class UISkillBar : MonoBehaviour
{
	[NonSerialized] GameUnit mLast;
	[NonSerialized] Type mSelection;
	[NonSerialized] TNet.List<string> mSkillList;
	[NonSerialized] TNet.List<UISkillIcon> mSkills = new TNet.List<UISkillIcon>();

	static bool mEditing = false;

	public GameObject skillIconPrefab;
	public UIGrid grid;
	public GameObject controllerHelp;
	static UISkillBar mInstance = null;

	static EventDelegate.Callback mHideHelp;

	static public bool isEditing
	{
		get
		{
			// Editing reports true only while the controller scheme is in use and an instance is
			// registered, even if mEditing stays set.
			return mEditing && mInstance != null && UICamera.currentScheme == UICamera.ControlScheme.Controller;
		}
		set
		{
			if (mEditing != value && mInstance != null)
			{
				mEditing = value;

				if (value)
				{
					SelectCurrent();
					mInstance.controllerHelp.SetActive(true);

					TweenAlpha tw = TweenAlpha.Begin(mInstance.controllerHelp, 0.1f, 1f);
					// Clears the hide callback a previous fade-out may have left, so it can't
					// switch the help off after this fade-in finishes.
					tw.onFinished.Clear();
				}
				else
				{
					// The help object is deactivated only once the 0.1 s fade to zero completes.
					mHideHelp = delegate() { mInstance.controllerHelp.SetActive(false); };
					EventDelegate.Set(TweenAlpha.Begin(mInstance.controllerHelp, 0.1f, 0f).onFinished, mHideHelp);
				}

				// Update key bindings everywhere
				for (int i = 0; i < mInstance.mSkills.size; ++i)
				{
					UISkillIcon si = mInstance.mSkills[i];
					if (si) si.UpdateKeyBinding();
				}
			}
		}
	}

	static public UISkillIcon selectedSkill
	{
		get
		{
			return (isEditing && mInstance != null) ? mInstance.GetSelection() : null;
		}
	}

	/// <summary>
	/// Initialize.
	/// </summary>

	void Awake () { MyPlayer.onSkillsChanged += RefreshSkills; }

	/// <summary>
	/// Register this instance.
	/// </summary>

	void OnEnable ()
	{
		UICamera.onSchemeChange += OnScheme;
		mInstance = this;
	}

	/// <summary>
	/// Unregister this instance.
	/// </summary>

	void OnDisable ()
	{
		UICamera.onSchemeChange -= OnScheme;
		if (mInstance == this) mInstance = null;
	}

	/// <summary>
	/// Cleanup.
	/// </summary>

	void OnDestroy () { MyPlayer.onSkillsChanged -= RefreshSkills; }

	/// <summary>
	/// Current player's skills changed.
	/// </summary>

	void RefreshSkills () { Refresh(MyPlayer.ship); }

	/// <summary>
	/// Change in control scheme.
	/// </summary>

	void OnScheme () { if (mEditing && UICamera.currentScheme != UICamera.ControlScheme.Controller) isEditing = false; }

	/// <summary>
	/// Re-create the skill bar.
	/// </summary>

	void Refresh (GameShip ship)
	{
		// The active skill is deactivated first because its icon is about to be removed.
		if (GameSkill.activeSkill != null) GameSkill.activeSkill.Deactivate();

		bool sm = grid.animateSmoothly;
		Transform myTrans = grid.transform;
		Transform panelTrans = grid.GetComponentInParent<UIPanel>().transform;
		bool removedOldIcons = false;

		// Old icons are reparented to the panel so they can animate out. If the panel were the
		// grid itself, the child count would never drop.
		if (panelTrans == myTrans)
		{
			Debug.LogError("Panel must not be on the same game object as the grid!", this);
			return;
		}

		// Each pass moves child 0 out of the grid. The cap of 100 stops the loop if the count
		// fails to drop.
		for (int safety = 0; safety < 100 && myTrans.childCount != 0; ++safety)
		{
			Transform t = myTrans.GetChild(0);
			t.parent = panelTrans;
			GameObject go = t.gameObject;

			if (sm)
			{
				UISkillIcon si = go.GetComponent<UISkillIcon>();
				if (si != null) si.skill = null;
				// Pushes the outgoing icon behind the new ones while it slides to y = -50 and is
				// destroyed after 2 s.
				NGUITools.AdjustDepth(go, -1000);
				var pos = t.localPosition;
				pos.y = -50f;
				SpringPosition.Begin(go, pos, 8f);
				Destroy(go, 2f);
			}
			else
			{
				Destroy(go);
			}
			removedOldIcons = true;
		}

		if (ship != null && ship.isActive)
		{
			// Get the skill bar from the player
			mSkillList = MyPlayer.Get<TNet.List<string>>("Skill Bar");
			// With no saved order, every enabled skill is appended below and the profile is saved.
			if (mSkillList == null) mSkillList = new TNet.List<string>();
			bool playerChanged = false;
			mSkills.Clear();

			var skills = ship.GetComponents<GameSkill>();

			foreach (var skill in skills)
			{
				if (skill && skill.enabled)
				{
					GameObject go = NGUITools.AddChild(grid.gameObject, skillIconPrefab);
					// The frame number keeps the new icon's name distinct from outgoing icons that
					// may still be fading out.
					go.name = skill.skillName + " " + Time.frameCount;
					UISkillIcon si = go.GetComponent<UISkillIcon>();

					if (si != null)
					{
						si.skill = skill;
						mSkills.Add(si);
					}

					// Skills missing from the saved order are appended, so newly gained skills go
					// to the end of the bar.
					if (!mSkillList.Contains(skill.skillName))
					{
						mSkillList.Add(skill.skillName);
						playerChanged = true;
					}
				}
			}

			// Player profile has changed -- save the player's profile
			if (playerChanged)
			{
				TNManager.playerDataNode.SetChild("Skill Bar", mSkillList);
				MyPlayer.saveNeeded = true;
			}

			// Smooth animation is off during Reposition so icons snap to their final slots; they
			// are then offset and sprung back below.
			grid.animateSmoothly = false;
			grid.sorting = UIGrid.Sorting.Custom;
			grid.onCustomSort = OnSort;
			grid.Reposition();

			// mSkills is refilled in grid order so selection indices match the on-screen order.
			var list = grid.GetChildList();
			mSkills.Clear();

			for (int i = 0, imax = list.Count; i < imax; ++i)
			{
				UISkillIcon si = list[i].GetComponent<UISkillIcon>();
				if (si != null) mSkills.Add(si);
			}

			if (sm)
			{
				grid.animateSmoothly = true;

				// Each icon starts 50 units below its slot and springs up to it, e.g. slot y = 0
				// starts at y = -50.
				foreach (Transform t in myTrans)
				{
					var pos = t.localPosition;
					pos.y -= 50f;
					t.localPosition = pos;
					pos.y += 50f;
					SpringPosition.Begin(t.gameObject, pos, 8f);
				}
			}

			// Restores compact depths after outgoing icons were shifted by -1000.
			if (removedOldIcons)
				NGUITools.NormalizeWidgetDepths(panelTrans.gameObject);
			mLast = ship;
		}
		else mLast = null;
	}

	/// <summary>
	/// Keep the skill bar sorted the same way players listed it in their options.
	/// </summary>

	int OnSort (Transform a, Transform b)
	{
		if (a == b) return 0;

		UISkillIcon sa = a.GetComponent<UISkillIcon>();
		UISkillIcon sb = b.GetComponent<UISkillIcon>();

		// Icons that are inactive or have no skill get 1000 and sort after listed skills. A name
		// missing from mSkillList gets -1 and sorts first, but Refresh adds every shown skill name
		// before sorting.
		int indexA = (sa.skill != null && NGUITools.GetActive(sa)) ? mSkillList.IndexOf(sa.skill.skillName) : 1000;
		int indexB = (sb.skill != null && NGUITools.GetActive(sb)) ? mSkillList.IndexOf(sb.skill.skillName) : 1000;
		return indexA.CompareTo(indexB);
	}

	/// <summary>
	/// Notice player's ship changes. Rebuild the bar as necessary.
	/// </summary>

	void Update ()
	{
		GameShip s = MyPlayer.ship;
		// Polling catches both a ship swap and a destroyed ship, which compares equal to null.
		if (mLast != s) Refresh(s);
	}

	/// <summary>
	/// Repositions the skill after an insertion.
	/// </summary>

	public void Insert (GameSkill skill, float x)
	{
		if (skill == null || mSkillList == null) return;
		// The dragged name is removed before it is placed again. If the nearest icon is the
		// dragged one, its name is no longer found and the skill is appended at the end.
		mSkillList.Remove(skill.skillName);

		// Find the closest skill icon
		float lowest = float.MaxValue;
		float signed = float.MaxValue;
		string closest = null;

		var icons = GetComponentsInChildren<UISkillIcon>();

		for (int i = 0, imax = icons.Length; i < imax; ++i)
		{
			var icon = icons[i];

			if (icon.skill != null)
			{
				// A negative value means the drop was left of that icon and the skill goes before
				// it. For example, an icon at x = 2 and a drop at 1.5 give -0.5.
				float s = (x - icon.transform.position.x);
				float val = Mathf.Abs(s);

				if (val < lowest)
				{
					lowest = val;
					signed = s;
					closest = icon.skill.skillName;
				}
			}
		}

		// Insert closest to it
		if (closest != null)
		{
			int index = mSkillList.IndexOf(closest);

			if (index != -1)
			{
				if (signed < 0f)
				{
					mSkillList.Insert(index, skill.skillName);
				}
				else
				{
					mSkillList.Insert(index + 1, skill.skillName);
				}
			}
			else
			{
				mSkillList.Add(skill.skillName);
			}

			TNManager.playerDataNode.SetChild("Skill Bar", mSkillList);
			MyPlayer.saveNeeded = true;
		}
	}

	/// <summary>
	/// Get the currently selected skill.
	/// </summary>

	UISkillIcon GetSelection ()
	{
		if (mSkills.size == 0)
			return null;

		// Select the first skill by default
		if (mSelection == null && mSkills[0].skill != null)
		{
			var si = mSkills[0];

			if (si != null && si.skill != null)
				mSelection = si.skill.GetType();
		}

		// Locate the selected skill
		for (int i = 0; i < mSkills.size; ++i)
		{
			var si = mSkills[i];
			if (si != null && si.skill != null && si.skill.GetType() == mSelection)
				return mSkills[i];
		}
		return null;
	}

	/// <summary>
	/// Get the selection index in the range of [0, mSkills.size).
	/// </summary>

	int GetSelectionIndex ()
	{
		// Returns 0 when empty, when nothing is selected, or when no icon matches.
		if (mSkills.size == 0 || mSelection == null) return 0;

		for (int i = 0; i < mSkills.size; ++i)
		{
			if (mSkills[i].skill.GetType() == mSelection)
				return i;
		}
		return 0;
	}

	/// <summary>
	/// Select the next or the previous skill.
	/// </summary>

	UISkillIcon AdjustSelection (int offset)
	{
		if (mSkills.size == 0) return null;

		if (mSelection != null)
		{
			for (int i = 0; i < mSkills.size; ++i)
			{
				var si = mSkills[i];
				if (si == null || si.skill == null) continue;

				if (si.skill.GetType() == mSelection)
				{
					// Wraps around the bar. With 4 skills, 3 + 1 gives 0 and 0 - 1 gives 3.
					int index = NGUIMath.RepeatIndex(i + offset, mSkills.size);
					mSelection = mSkills[index].skill.GetType();
					var retval = mSkills[index];
					UpdateKeyBindings();
					return retval;
				}
			}
		}

		// Falls back to the first icon when nothing is selected or the selected type is no longer
		// on the bar.
		if (mSkills[0] != null && mSkills[0].skill != null)
		{
			mSelection = mSkills[0].skill.GetType();
			UpdateKeyBindings();
			return mSkills[0];
		}
		return null;
	}

	/// <summary>
	/// Update the key bindings on icons.
	/// </summary>

	void UpdateKeyBindings ()
	{
		for (int i = 0; i < mSkills.size; ++i)
		{
			UISkillIcon si = mSkills[i];
			si.UpdateKeyBinding();
		}
	}

	/// <summary>
	/// Select the first skill in the list.
	/// </summary>

	static public void SelectCurrent ()
	{
		if (mInstance == null) return;
		UISkillIcon si = mInstance.AdjustSelection(0);

		if (si != null)
			UICamera.controllerNavigationObject = si.gameObject;
		else
			UICamera.controllerNavigationObject = null;
	}

	/// <summary>
	/// Select the left skill in the list.
	/// </summary>

	static public void SelectLeft ()
	{
		if (mInstance == null) return;
		// Any skill being aimed is cancelled before the controller selection moves.
		if (GameSkill.activeSkill != null) GameSkill.activeSkill.Deactivate();
		UISkillIcon si = mInstance.AdjustSelection(-1);

		if (si != null)
			UICamera.controllerNavigationObject = si.gameObject;
		else
			UICamera.controllerNavigationObject = null;
	}

	/// <summary>
	/// Select the right skill in the list.
	/// </summary>

	static public void SelectRight ()
	{
		if (mInstance == null) return;
		if (GameSkill.activeSkill != null) GameSkill.activeSkill.Deactivate();
		UISkillIcon si = mInstance.AdjustSelection(1);

		if (si != null)
			UICamera.controllerNavigationObject = si.gameObject;
		else
			UICamera.controllerNavigationObject = null;
	}

	/// <summary>
	/// Show a tooltip for the selected element.
	/// </summary>

	static public void ShowTooltip ()
	{
		if (GameSkill.activeSkill != null) GameSkill.activeSkill.Deactivate();
		UISkillIcon sel = selectedSkill;
		if (sel != null) UICamera.ShowTooltip(sel.gameObject);
		else UICamera.ShowTooltip(null);
	}
}
