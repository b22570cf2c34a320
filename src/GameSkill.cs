using UnityEngine;
using System.Text;

/// <summary>
/// Base for unit skills. At most one skill is active at a time, held in activeSkill; while active
/// it listens to UICamera press and key events.
/// </summary>
public abstract class GameSkill : Attachable
{
    public enum SkillType
    {
        Generic,
        Combat,
        Peace,
    }

    static public GameSkill activeSkill = null;
    /// <summary>
    /// Set to the frame on which the active skill last changed.
    /// </summary>
    internal static int clickFrame;

    [System.NonSerialized] NamedInt[] mFinalResources;

    protected float mCooldown;
    protected string mName;

    /// <summary>
    /// Name of the skill.
    /// </summary>

    public virtual string skillName { get { return Localization.Get(mName); } }

    /// <summary>
    /// Skill information to be displayed in the tool-tip.
    /// </summary>

	public virtual string skillInfo
	{
		get
		{
            StringBuilder sb = new StringBuilder(Localization.Get(mName + " Info"));

            // Goes through requiredResources, so the tooltip shows amounts after any BuffUtility
            // reduction.
            NamedInt[] res = requiredResources;

            if (res != null && res.Length > 0)
            {
                if (sb.Length > 0) sb.Append("\n\n");

                bool notFirst = false;

                for (int i = 0; i < res.Length; ++i)
                {
                    NamedInt v = res[i];
                    int requirement = v.value;

                    if (notFirst) sb.Append("  ");
                    notFirst = true;
                    sb.Append("[c] ");
                    sb.Append(GameTools.GetResourceSymbol(v.name));
                    // The first colour tag is used when the player holds less than the
                    // requirement, the second otherwise.
                    sb.Append(MyPlayer.GetResource(v.name) < requirement ? " [990000]" : " [006600]");
                    sb.Append(requirement);
                    sb.Append("[-][/c]");
                }
            }
            return sb.ToString();
		}
	}

    /// <summary>
    /// Name of the icon sprite to use for this skill.
    /// </summary>

    abstract public string skillIcon { get; }

    /// <summary>
    /// Type of skill. Defines whether this skill can be used in combat or not.
    /// </summary>

    virtual public SkillType type { get { return SkillType.Generic; } }

    /// <summary>
    /// What resources (if any) are required to be able to activate X skill.
    /// </summary>

    virtual public NamedInt[] baseResources { get { return null; } }

    /// <summary>
    /// Nearby skills that require a direction will present these options in the center of the screen.
    /// </summary>

    virtual public string[] options { get { return null; } }

    /// <summary>
    /// Whether this skill can be used or not.
    /// </summary>

    virtual public bool isUsable
    {
        get
        {
            if (mUnit == null || !mUnit.isActive) return false;
            SkillType st = type;
            // Combat skills work only in combat and Peace skills only outside it; Generic skills
            // work in both.
            if (st == SkillType.Combat && !mUnit.isInCombat) return false;
            if (st == SkillType.Peace && mUnit.isInCombat) return false;
            return hasRequiredResources;
        }
    }

    /// <summary>
    /// Whether this skill should be disabled if a player is targeting a ship or the ground.
    /// </summary>

    virtual public bool groundTargetOnly { get { return false; } }

    /// <summary>
    /// Initial cooldown time required on this skill.
    /// </summary>

    virtual public float baseCooldown { get { return 10f; } }

    /// <summary>
    /// Time it takes to cool down the skill.
    /// </summary>
    
    virtual public float cooldown { get { return cooldownMultiplier * mCooldown; } }

    /// <summary>
    /// Whether the cooldown is active.
    /// </summary>

    public bool isOnCooldown { get { return activeCooldown > 0f || mUnit.globalCooldown > 0f; } }

    virtual public string cooldownReductionSpecName { get { return null; } }

    /// <summary>
    /// Actual cooldown reduction based on the player's specs.
    /// </summary>

    public float cooldownMultiplier { get { return Mathf.Clamp(1f - 0.1f * mUnit.GetStat(cooldownReductionSpecName, true), 0.7f, 1.3f); } }

    /// <summary>
    /// Whether the unit has enough required resources to use this skill.
    /// </summary>

    public bool hasRequiredResources
    {
        get 
        {
            if (mUnit == null) return false;
            // Only the local player's ship pays resources; any other unit always passes.
            if (mUnit != MyPlayer.myShip) return true;
            return MyPlayer.HasRequiredResources(requiredResources);
        }
    }

    /// <summary>
    /// Required resource list modified by the ship.
    /// </summary>

    public NamedInt[] requiredResources
    {
        get
        {
            NamedInt[] baseRes = baseResources;

            if (baseRes != null)
            {
                BuffUtility bu = mUnit.GetBuff<BuffUtility>(false);

                if (bu != null)
                {
                    // Each point of buff strength takes 0.1 off every cost, with a floor of 1.
                    // Base 5 at strength 12 gives 3.8, which rounds to 4.
                    float reduction = bu.strength * 0.1f;

                    // The cached array is built once and rewritten on each call, so every caller
                    // gets the same instance.
                    if (mFinalResources == null)
                    {
                        mFinalResources = new NamedInt[baseRes.Length];
                        for (int i = 0, imax = baseRes.Length; i < imax; ++i) mFinalResources[i] = new NamedInt(baseRes[i].name, 1);
                    }

                    for (int i = 0, imax = baseRes.Length; i < imax; ++i)
                        mFinalResources[i].value = Mathf.RoundToInt(Mathf.Max(1, baseRes[i].value - reduction));

                    return mFinalResources;
                }
            }

            return baseRes;
        }
    }

    /// <summary>
    /// Time left on the cool-down, if active.
    /// </summary>

    public float activeCooldown
    {
        get
        {
            // With no unit, this reports 1 so the skill counts as on cooldown.
            if (mUnit == null) return 1f;
            return mUnit.GetSkillCooldown(mName);
        }
    }

    protected override void Awake()
    {
        base.Awake();
        // The type name is the key for localization, config cooldowns and the unit's per-skill
        // cooldown.
        mName = GetType().ToString();
    }

    /// <summary>
    /// If the skill was active when it got disabled, remove all listener bindings.
    /// </summary>

    protected virtual void OnDisable ()
    {
        UICamera.onPress -= GenericPress;
        UICamera.onKey -= GenericKey;
    }

    protected virtual void Start ()
    {
        // Runs after Awake so mName is set. Config can override baseCooldown.
        mCooldown = GameConfig.GetSkillCooldown(mName, baseCooldown);
    }

    /// <summary>
    /// Set this skill as active.
    /// </summary>

    public void Activate ()
    {
		if (mUnit.isMine && activeSkill != this)
		{
            // Only one skill may be active, so the current one is released before this one is
            // checked.
            if (activeSkill != null) activeSkill.Deactivate();

            if (isUsable && !isOnCooldown)
            {
                activeSkill = this;
                clickFrame = Time.frameCount;
                UICamera.onKey += GenericKey;
                UICamera.onPress += GenericPress;
                OnActivate();
            }
		}
    }

    void GenericPress (GameObject go, bool isPressed)
    {
        // Handlers can outlive a destroyed skill, so the Unity null check on this guards them.
        if (this && !isPressed)
        {
            // Touch ID -2 cancels the skill. Any other release away from UI counts as a click.
            if (UICamera.currentTouchID == -2)
            {
                Deactivate();
            }
            else if (activeSkill == this && !UICamera.isOverUI)
            {
                OnGenericClick(go);
            }
        }
    }

    protected virtual void OnGenericClick(GameObject go) { }

    void GenericKey (GameObject go, KeyCode key)
    {
        if (key == KeyCode.Escape) Deactivate();
    }

    /// <summary>
    /// Deactivate the skill and remove all listeners.
    /// </summary>

	public void Deactivate ()
	{
        if (this && activeSkill != null &&  activeSkill == this)
        {
            UICamera.onPress -= GenericPress;
            UICamera.onKey -= GenericKey;
            // OnDeactivate only runs for units this client owns, and by default it starts the
            // cooldown.
            if (this && mUnit && mUnit.isMine) activeSkill.OnDeactivate();
            activeSkill = null;
            clickFrame = Time.frameCount;
        }
	}

    void OnKey (KeyCode key)
    {
        if (key == KeyCode.Escape) Deactivate();
    }

    /// <summary>
    /// Whether the skill can be used at the specified position.
    /// The unit should be within dragging range for it to be used.
    /// </summary>

    public bool IsCloseEnough(Vector3 pos)
    {
        // Height is ignored, and the squared distance is compared to avoid a square root.
        pos.y = 0;
        Vector3 unitPos = mUnit.position;
        unitPos.y = 0f;
        return IsCloseEnoughSqr(Vector3.SqrMagnitude(pos - unitPos));
    }

    /// <summary>
    /// Whether the unit is close enough to the skill.
    /// The unit should be within dragging range for it to be used.
    /// </summary>

    virtual public bool IsCloseEnoughSqr (float distance) { return true; }

    /// <summary>
    /// What happens after the skill has been activated.
    /// </summary>

    virtual protected void OnActivate () { Deactivate(); }

    /// <summary>
    /// What happens when the skill gets deactivated.
    /// </summary>

    virtual protected void OnDeactivate () { ResetCooldown(); }

    /// <summary>
    /// Reset the cooldown on the skill.
    /// </summary>

    public void ResetCooldown()
    {
        if (mUnit && mUnit.isMine)
            mUnit.SetSkillCooldown(mName, cooldown);
    }

    /// <summary>
    /// Deactivate the skill if its unit is no longer active.
    /// </summary>

    protected virtual void Update()
    {
        // Same cleanup as Deactivate, but OnDeactivate runs without the ownership check.
        if (activeSkill == this && !mUnit.isActive)
        {
            UICamera.onPress -= GenericPress;
            UICamera.onKey -= GenericKey;
            OnDeactivate();
            activeSkill = null;
            clickFrame = Time.frameCount;
        }
    }

	/// <summary>
	/// Whether the skill can be used at the specified position.
	/// </summary>

	virtual public bool CanUse (Vector3 pos) { return IsCloseEnough(pos); }

	/// <summary>
	/// Helper function that calculates the 'ideal' aiming position when shooting at some other ship.
	/// </summary>

	virtual protected Vector3 GetAimTarget (GameUnit target) { return target.aimPosition; }

    /// <summary>
    /// Common used that's called when the skill is on and the mouse or touch input occurs.
    /// </summary>

    virtual public bool Use (Vector3 pos)
    {
        if (this && mUnit && mUnit.isMine && CanUse(pos))
        {
            // Resources are deducted only for the local player's ship. On failure the skill stays
            // active and a warning is shown.
            if (mUnit != MyPlayer.myShip || MyPlayer.SubtractResources(requiredResources))
            {
                OnUse(pos);
                Deactivate();
                // Deactivate does nothing if the skill was not active, so the cooldown is set here
                // as well.
                ResetCooldown();
                return true;
            }
            else
            {
                NGUITools.PlaySound(GameAudio.instance.error);
                if (mUnit.hudText != null) mUnit.hudText.AddLocalized("Missing resources", Color.yellow, 2f);
            }
        }
        return false;
    }

    /// <summary>
    /// Use skills that can be aimed at other ships, such as volleys.
    /// </summary>

    virtual public bool Use(GameUnit target)
	{
        if (this)
        {
            if (target == null) return false;
            // Ground-only skills refuse airship targets.
            if (target is GameAirShip && groundTargetOnly) return false;
            return Use(GetAimTarget(target));
        }
        return false;
	}

    /// <summary>
    /// Method called to actually use the skill.
    /// </summary>

    virtual protected void OnUse(Vector3 pos) { OnActivate(); }

	/// <summary>
	/// Possibility to use a skill without any mouse, although this requires that the game's target component is in place.
	/// </summary>

	virtual public bool Use ()
	{
		if (this && GameTarget.instance != null)
		{
			// A targeted unit takes precedence over the targeted position.
			if (GameTarget.instance.unit != null)
				 return Use(GameTarget.instance.unit);
			else return Use(GameTarget.instance.position);
		}
		return false;
	}
}
