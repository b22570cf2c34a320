// Stand-in for NGUI's UIButtonColor (NGUI can't be had here): written from the game's calls.
using UnityEngine;

/// <summary>
/// Tints a target widget by the button's state: normal, hovered, pressed or disabled.
/// </summary>

public class UIButtonColor : MonoBehaviour
{
	public enum State
	{
		Normal,
		Hover,
		Pressed,
		Disabled,
	}

	/// <summary>
	/// Object whose widget is tinted (this object if not set).
	/// </summary>

	public GameObject tweenTarget;

	public Color hover = new Color(0.88f, 0.88f, 0.88f, 1f);
	public Color pressed = new Color(0.72f, 0.72f, 0.72f, 1f);
	public Color disabledColor = Color.grey;

	/// <summary>
	/// How long a color change takes.
	/// </summary>

	public float duration = 0.2f;

	protected State mState = State.Normal;
	protected Color mDefaultColor = Color.white;
	protected bool mInitDone = false;

	/// <summary>
	/// The current state.
	/// </summary>

	public State state { get { return mState; } set { SetState(value, false); } }

	/// <summary>
	/// Color of the normal state.
	/// </summary>

	public Color defaultColor { get { Init(); return mDefaultColor; } set { Init(); mDefaultColor = value; } }

	/// <summary>
	/// Whether the button reacts to the pointer.
	/// </summary>

	public virtual bool isEnabled { get { return enabled; } set { enabled = value; } }

	protected virtual void Awake () { UICamera.Install(); Init(); }

	protected void Init ()
	{
		if (mInitDone) return;
		mInitDone = true;
		if (tweenTarget == null) tweenTarget = gameObject;
		UIWidget w = tweenTarget.GetComponent<UIWidget>();
		if (w != null) mDefaultColor = w.color;
	}

	/// <summary>
	/// Change the state, tinting the target (at once, or tweened over the duration).
	/// </summary>

	public virtual void SetState (State state, bool instant)
	{
		Init();
		mState = state;
		Color c = mDefaultColor;
		if (state == State.Hover) c = hover;
		else if (state == State.Pressed) c = pressed;
		else if (state == State.Disabled) c = disabledColor;
		if (tweenTarget == null) return;

		if (instant || duration <= 0f)
		{
			UIWidget w = tweenTarget.GetComponent<UIWidget>();
			if (w != null) w.color = c;
		}
		else if (tweenTarget.GetComponent<UIWidget>() != null) TweenColor.Begin(tweenTarget, duration, c);
	}

	protected virtual void OnHover (bool isOver) { if (isEnabled) SetState(isOver ? State.Hover : State.Normal, false); }

	protected virtual void OnPress (bool isPressed)
	{
		if (!isEnabled) return;
		if (isPressed) SetState(State.Pressed, false);
		else SetState(UICamera.hoveredObject == gameObject ? State.Hover : State.Normal, false);
	}
}
