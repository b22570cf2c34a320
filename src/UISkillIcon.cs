using UnityEngine;

/// <summary>
/// This script, when properly set up, will handle skill button drag and drop operations.
/// </summary>

public class UISkillIcon : UIDragDropItem
{
	public UISprite icon;
	public UISprite timer;
	public UISprite highlight;
	public UISprite selection;
	public UILabel caption;
	public UITweener readyTween;

	GameSkill mSkill;
	bool mActive = false;
	UIGameKeyBinding mBinding;
	bool mCanBeActivated = true;

	// Don't allow icon refresh noise to go off for any other skill icon
	static int mLastRefreshSound = 0;

	/// <summary>
	/// Refresh all icons that contain this skill.
	/// </summary>

	static public void RefreshIcon (GameSkill skill)
	{
		for (int i = 0; i < mList.size; ++i)
		{
			UISkillIcon si = mList[i];

			if (si && si.skill == skill && si.icon != null)
			{
				si.icon.spriteName = skill.skillIcon;
			}
		}
	}

	/// <summary>
	/// What skill is associated with this button?
	/// </summary>

	public GameSkill skill
	{
		get
		{
			return mSkill;
		}
		set
		{
			if (mSkill != value)
			{
				mSkill = value;

				// Set the icon's sprite to be the skill's icon
				if (value != null)
				{
					// Create the binding component
					mBinding = NGUITools.AddMissingComponent<UIGameKeyBinding>(gameObject);
					// The binding is keyed by the skill's type name, so an assigned key follows
					// the skill when icons are recreated.
					mBinding.bindingName = mSkill.GetType().ToString();
					mBinding.visibleName = mSkill.skillName;
					mBinding.caption = caption;
					mBinding.onChange = UpdateKeyBinding;

					if (icon != null)
					{
						icon.spriteName = value.skillIcon;
					}

					if (timer != null)
					{
						timer.spriteName = value.skillIcon;
					}

					UpdateKeyBinding();
					// Runs once right away so the sprites and timer match the new skill on this
					// frame.
					Update();
				}
				else UpdateKeyBinding();
			}
		}
	}

	/// <summary>
	/// Keep track of all instances of skill icons.
	/// </summary>

	static TNet.List<UISkillIcon> mList = new TNet.List<UISkillIcon>();

	/// <summary>
	/// Add itself to the list on enable.
	/// </summary>

	protected override void OnEnable ()
	{
		base.OnEnable();
		// Only enabled icons are in mList, so HasKeyBinding and RefreshIcon ignore disabled ones.
		mList.Add(this);
	}

	/// <summary>
	/// Remove itself from the list on disable.
	/// </summary>

	protected override void OnDisable ()
	{
		base.OnDisable();
		mList.Remove(this);
		// Also drops any pending click-away handler, so a disabled icon never cancels a skill.
		UICamera.onClick -= GenericClick;
	}

	/// <summary>
	/// Key binding assigned to this icon.
	/// </summary>

	public KeyCode keyBinding
	{
		set
		{
			if (mBinding != null) mBinding.savedKeyBinding = value;
		}
		get
		{
			return (mBinding != null) ? mBinding.savedKeyBinding : KeyCode.None;
		}
	}

	/// <summary>
	/// Whether one of the skill buttons has the specified key binding assigned.
	/// </summary>

	static public bool HasKeyBinding (KeyCode key)
	{
		for (int i = 0; i < mList.size; ++i)
		{
			UISkillIcon b = mList[i];
			if (b != null && b.keyBinding == key) return true;
		}
		return false;
	}

	/// <summary>
	/// Update the caption's text.
	/// </summary>

	public void UpdateKeyBinding ()
	{
		if (mBinding != null)
		{
			UICamera.ControlScheme cs = UICamera.currentScheme;

			// Touch shows no key caption.
			if (cs != UICamera.ControlScheme.Touch)
			{
				mBinding.UpdateKeyBindings();

				if (caption != null)
				{
					KeyCode key = (mSkill != null) ? keyBinding : KeyCode.None;
					caption.text = (key == KeyCode.None) ? string.Empty : NGUITools.KeyToCaption(key);
				}
			}
			else if (caption != null) caption.text = string.Empty;
		}
		else if (caption != null) caption.text = string.Empty;
	}

	/// <summary>
	/// Bring up the rebinding dialog.
	/// </summary>

	public void Rebind ()
	{
		if (mBinding != null) mBinding.Rebind();
	}

	/// <summary>
	/// Hide the selection and highlight sprites.
	/// </summary>

	protected override void Start ()
	{
		base.Start();

		if (selection != null) selection.alpha = 0f;

		if (highlight != null) highlight.alpha = 0f;
	}

	/// <summary>
	/// Option selection event
	/// </summary>

	void OnPopupItem ()
	{
		string cat = UIPopupList.current.data as string;
		UICamera.selectedObject = null;

		// "Rebind" is the data of the last popup entry. Every other entry is an option name that
		// is toggled.
		if (cat == "Rebind")
		{
			mBinding.Rebind();
		}
		else
		{
			bool val = MyPlayer.GetOption(cat, false);
			MyPlayer.SetOption(cat, !val);
		}
	}

	/// <summary>
	/// Mark this skill as active or inactive.
	/// </summary>

	public void OnClick ()
	{
		if (!mSkill) return;
		GameShip ship = mSkill.GetComponent<GameShip>();
		if (ship == null || !ship.isActive) return;

		UIGameKeyBinding.rebind = null;

		// A right-click (touch ID -2) or a shift-click opens the options popup instead of
		// activating the skill.
		if (UICamera.currentTouchID == -2 || UICamera.GetKey(KeyCode.LeftShift) || UICamera.GetKey(KeyCode.RightShift))
		{
			UIPopupList pop = UIGameWindow.popupList;

			if (pop != null)
			{
				// Add the skill options
				string[] opt = mSkill.options;
				pop.Clear();

				if (opt != null)
				{
					for (int i = 0; i < opt.Length; ++i)
					{
						bool val = MyPlayer.GetOption(opt[i], false);
						
						if (val)
						{
							pop.AddItem(Localization.Get(opt[i] + " On"), opt[i]);
						}
						else
						{
							pop.AddItem(Localization.Get(opt[i] + " Off"), opt[i]);
						}
					}
				}
				pop.AddItem(Localization.Get("Key Binding"), "Rebind");
				EventDelegate.Set(pop.onChange, OnPopupItem);
				NGUITools.PlaySound(GameAudio.instance.tap);
				pop.Show();
			}
		}
		else
		{
			bool change = true;

			// Switching between skills
			if (GameSkill.activeSkill != null)
			{
				// Clicking the skill that is already active only deactivates it.
				change = (GameSkill.activeSkill != mSkill);

				// Play the camera click sound
				UICamera.selectedObject = null;
				NGUITools.PlaySound(GameAudio.instance.tap);

				UICamera.onClick -= GenericClick;

				GameSkill.activeSkill.Deactivate();
				mActive = false;
			}

			if (mSkill == null || !mSkill.isUsable || mSkill.isOnCooldown)
			{
				UICamera.selectedObject = null;
				NGUITools.PlaySound(GameAudio.instance.error);
			}
			else if (change)
			{
				UICamera.selectedObject = null;
				NGUITools.PlaySound(GameAudio.instance.tap);

				// Removing before adding ensures the handler is never registered twice.
				UICamera.onClick -= GenericClick;
				UICamera.onClick += GenericClick;

				mSkill.Activate();
				mActive = true;
			}
		}
	}

	/// <summary>
	/// Ensure we got rid of the on click event.
	/// </summary>

	void OnDestroy () { UICamera.onClick -= GenericClick; }

	/// <summary>
	/// Used to turn off skill bar looking for a selection when the user clicks anywhere else.
	/// </summary>

	void GenericClick (GameObject go)
	{
		// Only a click on some other UI element cancels the skill. Clicks on this icon, on
		// nothing, or off the UI are ignored.
		if (this != null && go != gameObject && go != null && UICamera.isOverUI)
		{
			UICamera.onClick -= GenericClick;
			if (mSkill != null) mSkill.Deactivate();
			mActive = false;
		}
	}

	/// <summary>
	/// Display a tooltip describing the ability.
	/// </summary>

	void OnTooltip (bool show)
	{
		if (show && this != null && icon != null && mSkill != null)
		{
			UIGameTooltip.Show(icon.spriteName, Color.white,
				mSkill.skillName, skillCaption, mSkill.skillInfo, null, false);
		}
		else UIGameTooltip.Hide();
	}

	/// <summary>
	/// Text to show on the skill cooldown line.
	/// </summary>

	string skillCaption
	{
		get
		{
			if (mSkill != null && mSkill.cooldown > 1f)
			{
				string cd = Localization.Format("Cooldown", mSkill.cooldown);
				string cdr = mSkill.cooldownReductionSpecName;
				if (!string.IsNullOrEmpty(cdr)) return cd + " (" + Localization.Get(cdr) + ")";
				return cd;
			}
			else if (keyBinding != KeyCode.None)
			{
				return Localization.Format("KeyBinding", NGUITools.KeyToCaption(keyBinding));
			}
			return string.Empty;
		}
	}

	/// <summary>
	/// Ensure the "Selected" sprite is shown when this skill becomes active.
	/// </summary>

	protected override void Update ()
	{
		// Icons whose skill is unset or destroyed remove themselves.
		if (!mSkill)
		{
			NGUITools.Destroy(gameObject);
			return;
		}

		// If one of the other skills was activated
		if (mActive && GameSkill.activeSkill != mSkill)
		{
			UICamera.onClick -= GenericClick;
			mActive = false;
		}

		// Highlight the sprite if this skill is active
		if (selection != null)
		{
			float a = selection.alpha;

			if (mSkill != null && GameSkill.activeSkill == mSkill)
			{
				if (a < 1f)
				{
					// A rate of 5 per second fades fully in or out in 0.2 s.
					a += Time.deltaTime * 5f;
					if (a > 1f) a = 1f;
					selection.alpha = a;
				}
			}
			else if (a > 0f)
			{
				a -= Time.deltaTime * 5f;
				if (a < 0f) a = 0f;
				selection.alpha = a;
			}
		}

		// "Aim" skill sprite
		if (highlight != null)
		{
			float a = highlight.alpha;

			// The aim highlight shows only on the controller-selected icon, and not while that
			// skill is already active.
			if (mSkill != null && GameSkill.activeSkill != mSkill
				&& UISkillBar.selectedSkill == this
				&& UICamera.currentScheme == UICamera.ControlScheme.Controller)
			{
				if (a < 1f)
				{
					a += Time.deltaTime * 5f;
					if (a > 1f) a = 1f;
					highlight.alpha = a;
				}
			}
			else if (a > 0f)
			{
				a -= Time.deltaTime * 5f;
				if (a < 0f) a = 0f;
				highlight.alpha = a;
			}
		}

		// Skill cooldown
		if (mSkill && mSkill.unit)
		{
			bool usable = mSkill.isUsable;
			// The icon counts as ready only when it is usable and its own cooldown is exactly
			// zero.
			bool canBeActivated = (usable && mSkill.activeCooldown == 0f);

			if (mCanBeActivated != canBeActivated)
			{
				mCanBeActivated = canBeActivated;

				if (canBeActivated && readyTween != null)
				{
					// The counter is static, so icons becoming ready on the same frame play the
					// sound once.
					if (mLastRefreshSound != Time.frameCount)
					{
						mLastRefreshSound = Time.frameCount;
						NGUITools.PlaySound(GameAudio.instance.skillRefresh);
					}
					readyTween.ResetToBeginning();
					readyTween.PlayForward();
				}
			}

			if (timer != null)
			{
				if (GameSkill.activeSkill == mSkill)
				{
					timer.fillAmount = 1f;
				}
				else if (!usable)
				{
					timer.fillAmount = 1f;
				}
				else if (mSkill.unit != null)
				{
					// Shows the longer of the skill's cooldown and the unit's global cooldown,
					// e.g. 0.2 and 0.6 give 0.6.
					timer.fillAmount = Mathf.Max(mSkill.activeCooldown, mSkill.unit.globalCooldown);
				}
				else timer.fillAmount = mSkill.activeCooldown;
			}
		}

		// Run the drag and drop update
		base.Update();
	}

	/// <summary>
	/// Swap dragged items and save the profile on drop.
	/// </summary>

	protected override void OnDragDropRelease (GameObject surface)
	{
		// The new order is saved from the icon's world x before the base class finishes the drop.
		var bar = mParent.GetComponentInParent<UISkillBar>();
		if (bar != null) bar.Insert(mSkill, mTrans.position.x);
		base.OnDragDropRelease(surface);
	}
}
