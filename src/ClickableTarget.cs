using UnityEngine;

/// <summary>
/// Clickable target scripts allow the player to right-click on them.
/// </summary>

public class ClickableTarget : MonoBehaviour
{
	public delegate void Notification (ClickableTarget target);
	public delegate void Notification2 (ClickableTarget target, bool show);
	public Notification onUpdate;
	public Notification onHover;
	public Notification onClick;
	public Notification2 onTooltip;

	[System.NonSerialized] public bool isOver = false;
	[System.NonSerialized] public bool isClose = false;
	[System.NonSerialized] public string icon = null;

	Transform mTrans;
	Material mMat;
	GameObject mIconInstance;
	GameObject mIconCollider;
	UIClickableTarget mCT;
	[System.NonSerialized] public Color color = Color.white;
	[System.NonSerialized] public float size = 1f;
	[System.NonSerialized] bool mActive = true;

	/// <summary>
	/// Cache the references and make the target transparent.
	/// </summary>

	void Awake ()
	{
		mTrans = transform;
		Renderer ren = GetComponentInChildren<Renderer>();
		mMat = ren.material;
		color = mMat.color;
		color.a = 0f;
		mMat.color = color;
		size = mTrans.localScale.x;
	}

	/// <summary>
	/// Prepare the target for fade-in animation.
	/// </summary>

	void Start ()
	{
		Color c = color;
		c.a = 0f;
		mMat.color = c;
		mTrans.localScale = new Vector3(size, mTrans.localScale.y, size);
	}

	/// <summary>
	/// Each frame fade-in.
	/// </summary>

	void Update ()
	{
		if (mActive && onUpdate != null) onUpdate(this);

		Color c = mMat.color;
		float lerpVal = Time.deltaTime * 5f;
		c.r = Mathf.Lerp(c.r, color.r, lerpVal);
		c.g = Mathf.Lerp(c.g, color.g, lerpVal);
		c.b = Mathf.Lerp(c.b, color.b, lerpVal);
		c.a = Mathf.Lerp(c.a, mActive ? 1f : 0f, lerpVal);
		mMat.color = c;

		Vector3 ls = mTrans.localScale;
		ls.x = Mathf.Lerp(ls.x, size, lerpVal);
		ls.z = Mathf.Lerp(ls.z, size, lerpVal);
		mTrans.localScale = ls;

		if (!mActive && c.a < 0.01f) Destroy(gameObject);

		if (mActive && isClose && isOver)
		{
			if (mIconInstance == null && !string.IsNullOrEmpty(icon))
			{
				GameObject prefab = UnityEngine.Resources.Load<GameObject>("Prefabs/Clickable UI Target");

				if (prefab != null)
				{
					mIconInstance = NGUITools.AddChild(UIHudRoot.root, prefab);
					mCT = mIconInstance.GetComponent<UIClickableTarget>();

					if (mCT != null)
					{
						GameObject go = mCT.GetComponentInChildren<Collider>().gameObject;
						mIconCollider = (go != null) ? go.gameObject : null;
						mCT.icon.spriteName = icon;
						mCT.onClick = OnClickIcon;
						mCT.onHover = OnHover;
						mCT.onTooltip = OnTooltipIcon;
					}

					NGUITools.AddMissingComponent<UIFollowTarget>(mIconInstance).target = mTrans;
				}
				else
				{
					Debug.LogWarning("Clickable UI Target prefab is missing", this);
					icon = null;
				}
			}
		}
		else DestroyIcon();
	}

	/// <summary>
	/// Update the hover state of the target.
	/// </summary>

	void OnHover (bool isOver)
	{
		isOver = (UICamera.hoveredObject == gameObject) || (mIconCollider != null && UICamera.hoveredObject == mIconCollider);
		if (this.isOver == isOver) return;
		this.isOver = isOver;
		if (onHover != null) onHover(this);
	}

	/// <summary>
	/// Remove the target's icon.
	/// </summary>

	void DestroyIcon ()
	{
		if (mIconInstance != null)
		{
			if (mCT != null)
			{
				mCT.DestroySelf();
				mCT = null;
				mIconInstance = null;
				mIconCollider = null;
			}
			else
			{
				Destroy(mIconInstance);
				mIconInstance = null;
				mIconCollider = null;
			}
		}
	}

	/// <summary>
	/// Gradually fade out and disappear.
	/// </summary>

	public void DestroySelf ()
	{
		DestroyIcon();
		collider.enabled = false;
		mActive = false;
	}

	/// <summary>
	/// React to a click.
	/// </summary>

	public void OnClick ()
	{
		if (onClick != null) onClick(this);
	}

	/// <summary>
	/// React to a left-click on the icon.
	/// </summary>

	public void OnClickIcon ()
	{
		OnClick();
		UIGameTooltip.Hide();
	}

	/// <summary>
	/// Show a tooltip.
	/// </summary>

	public void OnTooltipIcon (bool show)
	{
		if (onTooltip != null) onTooltip(this, show);
	}
}
