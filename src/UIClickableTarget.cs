using UnityEngine;

/// <summary>
/// Clickable icon shown on the heads-up display above something in the world (a town, a building, a skill's target).
/// It follows its target and can show a capture progress ring colored with the owner's and the contender's colors.
/// </summary>

public class UIClickableTarget : MonoBehaviour
{
	public delegate void Callback ();
	public delegate void BoolCallback (bool state);

	public UISprite icon;
	public UISprite progressBackground;
	public UISprite progress;

	[System.NonSerialized] public Transform target;
	[System.NonSerialized] public Callback onClick;
	[System.NonSerialized] public BoolCallback onHover;
	[System.NonSerialized] public BoolCallback onTooltip;
	[System.NonSerialized] public bool progressIsVisible = false;

	/// <summary>
	/// Create a clickable icon following the specified target.
	/// </summary>

	static public UIClickableTarget Create (Transform target, string iconName)
	{
		GameObject prefab = Resources.Load<GameObject>("Prefabs/Clickable UI Target");
		GameObject go = (prefab != null) ? NGUITools.AddChild(UIHudRoot.root, prefab) : NGUITools.AddChild(UIHudRoot.root);
		go.name = "Clickable UI Target";
		UIClickableTarget ct = NGUITools.AddMissingComponent<UIClickableTarget>(go);
		if (ct.icon == null) ct.icon = NGUITools.AddMissingComponent<UISprite>(go);
		ct.icon.spriteName = iconName;
		ct.target = target;
		NGUITools.AddMissingComponent<UIFollowTarget>(go).target = target;

		Collider col = go.GetComponentInChildren<Collider>();
		if (col == null) col = go.AddComponent<BoxCollider>();

		if (col.gameObject != go)
		{
			UIEventListener el = UIEventListener.Get(col.gameObject);
			el.onClick = delegate (GameObject g) { ct.OnClick(); };
			el.onHover = delegate (GameObject g, bool isOver) { ct.OnHover(isOver); };
			el.onTooltip = delegate (GameObject g, bool show) { ct.OnTooltip(show); };
		}
		ct.HideProgress(Color.white);
		return ct;
	}

	void OnClick () { if (onClick != null) onClick(); }
	void OnHover (bool isOver) { if (onHover != null) onHover(isOver); }
	void OnTooltip (bool show) { if (onTooltip != null) onTooltip(show); }

	/// <summary>
	/// Show the capture progress (0 to 1) of the contender over the owner.
	/// </summary>

	public void ShowProgress (float amount, Color ownerColor, Color contenderColor)
	{
		progressIsVisible = true;
		if (progressBackground != null) { progressBackground.enabled = true; progressBackground.color = ownerColor; }
		if (progress != null) { progress.enabled = true; progress.color = contenderColor; progress.fillAmount = amount; }
	}

	/// <summary>
	/// Hide the capture progress, leaving the owner's color.
	/// </summary>

	public void HideProgress (Color ownerColor)
	{
		progressIsVisible = false;
		if (progressBackground != null) { progressBackground.enabled = false; progressBackground.color = ownerColor; }
		if (progress != null) progress.enabled = false;
	}

	/// <summary>
	/// Make the icon a plain marker that can't be clicked.
	/// </summary>

	public void MakeNotInteractable ()
	{
		foreach (Collider c in GetComponentsInChildren<Collider>()) c.enabled = false;
	}

	/// <summary>
	/// Remove the icon.
	/// </summary>

	public void DestroySelf ()
	{
		onClick = null;
		onHover = null;
		onTooltip = null;
		MakeNotInteractable();
		NGUITools.Destroy(gameObject);
	}
}
