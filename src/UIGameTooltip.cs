using UnityEngine;

/// <summary>
/// Tooltip window: an icon, a title in the given color, a caption, a description and an optional footer.
/// </summary>

public class UIGameTooltip : MonoBehaviour
{
	static UIGameTooltip mInst;

	public GameObject window;
	public UISprite icon;
	public UISprite frame;
	public UILabel title;
	public UILabel caption;
	public UILabel info;
	public UILabel footer;

	void Awake () { mInst = this; if (window != null) window.SetActive(false); }
	void OnDestroy () { if (mInst == this) mInst = null; }

	/// <summary>
	/// Show the tooltip. 'framed' puts the icon in an item frame tinted with the color.
	/// </summary>

	static public void Show (string iconName, Color color, string titleText, string captionText, string infoText,
		string footerText = null, bool framed = true)
	{
		if (mInst == null) return;
		if (mInst.icon != null) mInst.icon.spriteName = iconName;
		if (mInst.frame != null) { mInst.frame.enabled = framed; mInst.frame.color = color; }
		Set(mInst.title, titleText);
		if (mInst.title != null) mInst.title.color = color;
		Set(mInst.caption, captionText);
		Set(mInst.info, infoText);
		Set(mInst.footer, footerText);
		if (mInst.window != null) mInst.window.SetActive(true);
	}

	static void Set (UILabel lbl, string text)
	{
		if (lbl == null) return;
		lbl.text = text ?? string.Empty;
		lbl.enabled = !string.IsNullOrEmpty(text);
	}

	/// <summary>
	/// Hide the tooltip.
	/// </summary>

	static public void Hide () { if (mInst != null && mInst.window != null) mInst.window.SetActive(false); }
}
