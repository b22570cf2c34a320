using UnityEngine;

/// <summary>
/// World-space heads-up display of a game unit, placed under the unit: its floating text (damage, messages)
/// and its name tag in the color of its faction. It registers itself as the unit's 'hud'.
/// </summary>

public class UIGameUnitHud : MonoBehaviour
{
	public HUDText hudText;
	public UILabel nameTag;

	[System.NonSerialized] public GameUnit unit;

	void Awake ()
	{
		if (hudText == null) hudText = NGUITools.AddMissingComponent<HUDText>(gameObject);
	}

	void Start ()
	{
		if (unit == null) unit = NGUITools.FindInParents<GameUnit>(gameObject);
		if (unit != null) unit.hud = this;
		UpdateNameTag();
	}

	void OnDestroy () { if (unit != null && unit.hud == this) unit.hud = null; }

	/// <summary>
	/// Show the unit's current name.
	/// </summary>

	public void UpdateNameTag ()
	{
		if (nameTag == null || unit == null) return;
		nameTag.text = unit.name;
		nameTag.color = GameConfig.GetFactionColor(unit.factionID);
	}
}
